using TALLENEX.GalveVo.Utilities.WindowsServices;
using System;
using System.Diagnostics;

namespace TALLENEX.GalveVo.WindowsServices
{
    public class GalveVoPerformanceCounters
    {
        /// <summary>
        /// Uninstall deletes this whole category, so any other counters registered under the same
        /// name go with it.
        /// </summary>
        private const String PERFORMANCE_COUNTERS_CATEGORY = "GalveVo";

        /// <summary>
        /// Method that installs the performance counters.
        /// </summary>
        public static void Install()
        {
            PerformanceMonitor performanceMonitor = new PerformanceMonitor(PERFORMANCE_COUNTERS_CATEGORY);
            performanceMonitor.AddCounter("GalveVo.LDMTagging - Available Memory", "GalveVo.LDMTagging - Available Memory", PerformanceCounterType.NumberOfItems64);
            performanceMonitor.AddCounter("GalveVo.LDMTagging - CPU Usage", "GalveVo.LDMTagging - CPU Usage", PerformanceCounterType.NumberOfItems64);
            performanceMonitor.CreateCounters();
        }

        /// <summary>
        /// Method that unistalls the performance counters.
        /// </summary>
        public static void Uninstall()
        {
            // Delete throws when the category does not exist, so this check lets uninstall run
            // after a failed or repeated install.
            if (PerformanceCounterCategory.Exists(PERFORMANCE_COUNTERS_CATEGORY))
            {
                PerformanceCounterCategory.Delete(PERFORMANCE_COUNTERS_CATEGORY);
            }
        }
    }
}
