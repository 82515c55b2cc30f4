/*
 * Feeds PerformanceStatisticsAccumulator CPU and memory samples and checks the count, highs, lows
 * and averages it keeps.
 */
using TALLENEX.GalveVo.Framework.LoadBalancing;
using Xunit;

namespace TALLENEX.GalveVo.Framework.LoadBalancing.Tests
{
    public class PerformanceStatisticsAccumulatorTests
    {
        private static PerformanceStatistics Sample(decimal cpu, long memory)
        {
            return new PerformanceStatistics { CPUPercent = cpu, Memory = memory };
        }

        [Fact]
        public void AccumulatesHighLowAndRunningAverage()
        {
            var accumulator = new PerformanceStatisticsAccumulator("host", "proc", PerformanceStatisticsAccumulator.StatType.Process);
            accumulator.AddDataPoint(Sample(10m, 3));
            accumulator.AddDataPoint(Sample(10m, 4));
            // CPU samples 10, 10 and 40 give high 40, low 10 and average 60 / 3 = 20, compared
            // after rounding to six places. Memory samples 3, 4 and 0 give high 4 but low 3, so
            // the zero sample never becomes the low.
            accumulator.AddDataPoint(Sample(40m, 0));

            Assert.Equal(3, accumulator.DataPointCount);
            Assert.Equal(40m, accumulator.CPUPercentHigh);
            Assert.Equal(10m, accumulator.CPUPercentLow);
            Assert.Equal(20m, decimal.Round(accumulator.CPUPercentAverage, 6));
            Assert.Equal(4, accumulator.MemoryHigh);
            Assert.Equal(3, accumulator.MemoryLow);
        }

        [Fact]
        public void MemoryAverageOfEqualSamplesIsThatSample()
        {
            var accumulator = new PerformanceStatisticsAccumulator("host", "proc", PerformanceStatisticsAccumulator.StatType.Process);
            accumulator.AddDataPoint(Sample(10m, 1));
            accumulator.AddDataPoint(Sample(10m, 1));

            // Two samples of 1 must average exactly 1.
            Assert.Equal(1, accumulator.MemoryAverage);
        }
    }
}
