/*
 * Carries one performance sample for either a process or the whole machine, as a serializable
 * object that PerformanceStatisticsAccumulator folds into running figures through AddDataPoint.
 */
using System;

namespace TALLENEX.GalveVo.Framework.LoadBalancing
{
    /// <summary>
    /// Data Transfer Object instance containing both process and system performance statistics
    /// </summary>
    [Serializable]
    public class PerformanceStatistics
    {
        public enum StatType
        {
            Process = 1,
            System = 2
        }


        public string MachineName { get; set; }
        public string ProcessName { get; set; }

        public PerformanceStatistics.StatType StatisticType { get; set; }

        public decimal CPUPercent { get; set; }

        /// <summary>
        /// In MB
        /// </summary>
        public long Memory { get; set; }

        public long SystemMemory { get; set; }

        public DateTime SampleTime { get; set; }

        public PerformanceStatistics()
        {

        }

        public override string ToString()
        {
            // Only the machine, process, CPU and memory fields appear; StatisticType, SystemMemory
            // and SampleTime are left out of the text.
            return "Machine=" + this.MachineName + "Process Name=" + this.ProcessName + ", CPU %=" + this.CPUPercent.ToString("F2") + ", Memory (MB)=" + this.Memory;
        }

    }
}
