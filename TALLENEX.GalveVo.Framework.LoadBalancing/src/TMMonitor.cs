/*
 * Samples CPU and memory through Windows performance counters, both for one named process and for
 * the whole machine, and returns each sample as a PerformanceStatistics. The constructors choose a
 * machine name and a process name, and SetUpPerformanceCounters builds four counters against them.
 * The constructor overloads chain to each other, so the counters are built once and then rebuilt
 * by ResetPerformanceCounters after each name change. GetProcessStatistics and GetSystemStatistics
 * read the counters with NextValue and turn byte figures into megabytes by integer division.
 * Dispose releases all four counters, and any later call does nothing.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net;

namespace TALLENEX.GalveVo.Framework.LoadBalancing
{
    public class TMMonitor : IDisposable
    {
        #region Variables
        private const string PERFORMANCE_MONITOR_CATEGORY = "GalveVo";
        /// <summary>
        /// 1048576 is 1024 * 1024, so dividing bytes by it gives whole megabytes. For example,
        /// 3670016 bytes gives 3, because the remainder is dropped.
        /// </summary>
        private const int BytesPerMegaByte = 1048576; //prob could've used a right-shift bit-op, but this is easier to read
        /// <summary>
        /// These are machine-wide counters: total processor time across all CPUs, and available
        /// physical memory.
        /// </summary>
        private PerformanceCounter systemCPUStat;
        private PerformanceCounter systemAvailMemStat;
        private bool disposed = false;
        #endregion
        #region Properties
        /// <summary>
        /// Per-process counters, bound to ProcName on MachineName when they are built.
        /// </summary>
        private PerformanceCounter CPUPerformanceCounter { get; set; }
        private PerformanceCounter MemoryPerformanceCounter { get; set; }

        public string MachineName { get; set; }
        public string ProcName { get; set; }
        #endregion
        #region Constructors

        public TMMonitor()
        {
            MachineName = Dns.GetHostName();
            ProcName = Process.GetCurrentProcess().ProcessName;
            SetUpPerformanceCounters();
        }
        /// <summary>
        /// this() first builds counters for the local host and the current process. Setting
        /// ProcName alone does not retarget them, so they are rebuilt afterwards.
        /// </summary>
        public TMMonitor(string procName)
            : this()
        {
            this.ProcName = procName;
            ResetPerformanceCounters();
        }

        /// <summary>
        /// Counters end up being created three times along this chain; only the last rebuild uses
        /// the given machine name.
        /// </summary>
        public TMMonitor(string machineName, string procName)
            : this(procName)
        {
            this.MachineName = machineName;
            ResetPerformanceCounters();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Sets up the proper performance counters for the current process
        /// </summary>
        private void SetUpPerformanceCounters()
        {
            systemCPUStat = new PerformanceCounter("Processor", "% Processor Time", "_Total",MachineName.ToString());
            systemAvailMemStat = new PerformanceCounter("Memory", "Available Bytes", "", MachineName.ToString());

            CPUPerformanceCounter = new PerformanceCounter("Process", "% Processor Time", ProcName, MachineName);
            MemoryPerformanceCounter = new PerformanceCounter("Process", "Working Set Peak", ProcName, MachineName);
            
            }
        /// <summary>
        /// Recreates the performance counters for the configured machine and process
        /// </summary>
        private void ResetPerformanceCounters()
        {
            // When MachineName is null or empty, the method returns early, and the counters built
            // for the earlier names stay in use.
            if (string.IsNullOrEmpty(MachineName))
            {
                return;
            }

            // The old counters are released before SetUpPerformanceCounters overwrites the fields,
            // so their handles are not left open.
            systemCPUStat.Dispose();
            systemAvailMemStat.Dispose();
            CPUPerformanceCounter.Dispose();
            MemoryPerformanceCounter.Dispose();
            SetUpPerformanceCounters();
        }
        /// <summary>
        /// Get CPU and Memory statistics for the current process. Units in megabytes.
        /// </summary>
        /// <returns>Instance of PerformanceStatistics that stores the process's CPU (in percentage) and memory statistics (in megabytes)</returns>
        public PerformanceStatistics GetProcessStatistics()
        {
            if (CPUPerformanceCounter != null && MemoryPerformanceCounter != null)
            {
                var stats = new PerformanceStatistics();
                stats.MachineName = MachineName;
                stats.ProcessName = ProcName;
                stats.StatisticType = PerformanceStatistics.StatType.Process;
                // % Processor Time is computed from two reads, so the first NextValue on a new
                // counter returns 0; a meaningful value needs an earlier call.
                stats.CPUPercent = (decimal)CPUPerformanceCounter.NextValue();
                // The cast applies before the division, so the result is whole megabytes with the
                // remainder truncated.
                stats.Memory = (long)MemoryPerformanceCounter.NextValue() / BytesPerMegaByte;
                // SystemMemory holds the machine's available memory, not memory used by this
                // process.
                stats.SystemMemory = (long)systemAvailMemStat.NextValue() / BytesPerMegaByte;
                stats.SampleTime = DateTime.Now;
                return stats;
            }

            return null;
        }

        public PerformanceStatistics GetSystemStatistics()
        {
            if (CPUPerformanceCounter != null && MemoryPerformanceCounter != null)
            {
                PerformanceStatistics stats = new PerformanceStatistics();
                stats.MachineName = MachineName;
                stats.ProcessName = "";
                stats.StatisticType = PerformanceStatistics.StatType.System;
                stats.CPUPercent = (decimal)systemCPUStat.NextValue();
                // For system samples, Memory holds available memory rather than memory in use.
                stats.Memory = (long)systemAvailMemStat.NextValue() / BytesPerMegaByte;
                stats.SampleTime = DateTime.Now;
                return stats;
            }

            return null;
        }
        #endregion
        #region IDisposable Members
        /// <summary>
        /// Free the counter resources, etc.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the performance counters once
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (!disposed)
            {
                // When disposing is false, the counters are left alone and only the flag is set.
                if (disposing)
                {
                    // Dispose managed objects
                    if (systemCPUStat != null)
                    {
                        systemCPUStat.Dispose();
                    }

                    if (systemAvailMemStat != null)
                    {
                        systemAvailMemStat.Dispose();
                    }

                    if (CPUPerformanceCounter != null)
                    {
                        CPUPerformanceCounter.Dispose();
                    }

                    if (MemoryPerformanceCounter != null)
                    {
                        MemoryPerformanceCounter.Dispose();
                    }
                }
                disposed = true;
            }
        }
        #endregion
    }
}
