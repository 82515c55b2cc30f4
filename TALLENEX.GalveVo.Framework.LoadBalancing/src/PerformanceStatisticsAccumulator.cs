/*
 * Folds a stream of PerformanceStatistics samples into current, high, low and average CPU and
 * memory figures for one machine or process. A caller builds it with a StatType, then passes each
 * sample to AddDataPoint in order. DataPointCount drives both the first-sample seeding and the
 * running averages. ToString formats the result according to StatisticType.
 */
using System;

namespace TALLENEX.GalveVo.Framework.LoadBalancing
{
    /// <summary>
    /// Data Transfer Object instance containing both process and system performance statistics
    /// </summary>
    [Serializable]
    public class PerformanceStatisticsAccumulator
    {

        #region Public methods
        public enum StatType
        {
            Process = 1,
            System = 2,
            /// <summary>
            /// None is the enum's zero value, so the parameterless constructor leaves StatisticType
            /// at None, and ToString then returns its fallback message.
            /// </summary>
            None = 0
        }

        public string MachineName { get; set; }
        public string ProcessName { get; set; }

        public PerformanceStatisticsAccumulator.StatType StatisticType { get; set; }

        public decimal CPUPercentCurrent { get; set; }
        public decimal CPUPercentAverage { get; set; }
        public decimal CPUPercentHigh { get; set; }
        public decimal CPUPercentLow { get; set; }

        /// <summary>
        /// In MB
        /// </summary>
        public long MemoryCurrent { get; set; }
        public long MemoryAverage { get; set; }
        public long MemoryHigh { get; set; }
        public long MemoryLow { get; set; }

        /// <summary>
        /// Only AddDataPoint changes it, and it counts every sample, including samples whose values
        /// are zero.
        /// </summary>
        public int DataPointCount { get; private set; }

        public PerformanceStatisticsAccumulator()
        {
        }


        public PerformanceStatisticsAccumulator(PerformanceStatisticsAccumulator.StatType statisticsType)
        {

            this.MachineName = System.Net.Dns.GetHostName();
            // The process name is read only for Process statistics; System statistics get an empty
            // string.
            this.ProcessName = statisticsType == StatType.Process ? System.Diagnostics.Process.GetCurrentProcess().ProcessName : "";
            this.StatisticType = statisticsType;
            this.DataPointCount = 0;
        }

        public PerformanceStatisticsAccumulator(string machineName, string processName, PerformanceStatisticsAccumulator.StatType statisticsType)
        {
            this.MachineName = machineName;
            this.ProcessName = processName;
            this.StatisticType = statisticsType;
            this.DataPointCount = 0;
        }

        public void AddDataPoint(PerformanceStatistics perfStats)
        {
            this.DataPointCount++;

            // The first sample seeds every figure, which gives later comparisons and the averages
            // a starting point.
            if (this.DataPointCount == 1)
            {
                this.CPUPercentCurrent = perfStats.CPUPercent;
                this.CPUPercentHigh = perfStats.CPUPercent;
                this.CPUPercentLow = perfStats.CPUPercent;
                this.CPUPercentAverage = perfStats.CPUPercent;

                this.MemoryCurrent = perfStats.Memory;
                this.MemoryHigh = perfStats.Memory;
                this.MemoryLow = perfStats.Memory;
                this.MemoryAverage = perfStats.Memory;
            }
            else
            {
                this.CPUPercentCurrent = perfStats.CPUPercent;
                this.CPUPercentHigh = perfStats.CPUPercent > this.CPUPercentHigh ? perfStats.CPUPercent : this.CPUPercentHigh;
                // A zero reading never becomes the low unless the low is still zero, and while the
                // low is zero the next sample replaces it. For example, with a low of 5 a sample
                // of 0 keeps 5, but if the first sample was 0 a later 3 sets the low to 3.
                this.CPUPercentLow = ((perfStats.CPUPercent < this.CPUPercentLow) && (perfStats.CPUPercent > 0)) || this.CPUPercentLow == 0 ? perfStats.CPUPercent : this.CPUPercentLow;
                // This is a running mean in decimal: the old average weighted by (n-1)/n plus the
                // new value over n. For example, an average of 10 after 2 samples and a third
                // sample of 40 gives 10*2/3 + 40/3 = 20.
                this.CPUPercentAverage = (this.CPUPercentAverage * (this.DataPointCount - 1) / this.DataPointCount) + (perfStats.CPUPercent / this.DataPointCount);

                this.MemoryCurrent = perfStats.Memory;
                this.MemoryHigh = perfStats.Memory > this.MemoryHigh ? perfStats.Memory : this.MemoryHigh;
                // The memory low follows the same zero-skipping rule as CPUPercentLow.
                this.MemoryLow = ((perfStats.Memory < this.MemoryLow) && (perfStats.Memory > 0)) || this.MemoryLow == 0 ? perfStats.Memory : this.MemoryLow;
                // Integer division truncates once, so the average can sit below the true mean by
                // less than 1. Average 3 after 1 sample plus 4 gives (3*1 + 4)/2 = 3, not 3.5.
                this.MemoryAverage = (this.MemoryAverage * (this.DataPointCount - 1) + perfStats.Memory) / this.DataPointCount;
            }
        }

        public override string ToString()
        {
            switch (this.StatisticType)
            {
                case PerformanceStatisticsAccumulator.StatType.System:
                    // ToString("F2") on the long memory values prints two zero decimals, so 512
                    // becomes 512.00.
                    return "Machine Name=" + this.MachineName +
                        "\nCPU% (Curr,Hi,Lo,Avg)=" + this.CPUPercentCurrent.ToString("F2") + "," + this.CPUPercentHigh.ToString("F2") + "," + this.CPUPercentLow.ToString("F2") + "," + this.CPUPercentAverage.ToString("F2") +
                        "\nAvailable Memory (Curr,Hi,Lo,Avg)=" + this.MemoryCurrent.ToString("F2") + "," + this.MemoryHigh.ToString("F2") + "," + this.MemoryLow.ToString("F2") + "," + this.MemoryAverage.ToString("F2");
                case PerformanceStatisticsAccumulator.StatType.Process:
                    return "Machine Name=" + this.MachineName +
                        ", Process=" + this.ProcessName +
                        "\nCPU% (Curr,Hi,Lo,Avg)=" + this.CPUPercentCurrent.ToString("F2") + "," + this.CPUPercentHigh.ToString("F2") + "," + this.CPUPercentLow.ToString("F2") + "," + this.CPUPercentAverage.ToString("F2") +
                        "\nMemory (Curr,Hi,Lo,Avg)=" + this.MemoryCurrent.ToString("F2") + "," + this.MemoryHigh.ToString("F2") + "," + this.MemoryLow.ToString("F2") + "," + this.MemoryAverage.ToString("F2");
                // This is reached for None and for any integer cast to StatType outside the named
                // values.
                default:
                    return "Statistic Type not set - no results returned";
            }

        }
        #endregion
    }


}
