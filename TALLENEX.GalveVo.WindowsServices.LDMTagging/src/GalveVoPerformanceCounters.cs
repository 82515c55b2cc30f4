using TALLENEX.GalveVo.Utilities.WindowsServices;
using System;
using System.Diagnostics;
using System.Linq;

namespace TALLENEX.GalveVo.WindowsServices
{
    public class GalveVoPerformanceCounters
    {
        /// <summary>
        /// Shared by the services; Uninstall removes only this service's counters from it.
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
            // after a failed or repeated install. Counters of the other services are created again.
            if (PerformanceCounterCategory.Exists(PERFORMANCE_COUNTERS_CATEGORY))
            {
                var remaining = new PerformanceCounterCategory(PERFORMANCE_COUNTERS_CATEGORY).GetCounters()
                    .Where(c => !c.CounterName.StartsWith("GalveVo.LDMTagging - "))
                    .Select(c => new CounterCreationData(c.CounterName, c.CounterHelp, c.CounterType)).ToArray();
                PerformanceCounterCategory.Delete(PERFORMANCE_COUNTERS_CATEGORY);
                if (remaining.Length > 0)
                {
                    PerformanceCounterCategory.Create(PERFORMANCE_COUNTERS_CATEGORY, PERFORMANCE_COUNTERS_CATEGORY, PerformanceCounterCategoryType.Unknown, new CounterCreationDataCollection(remaining));
                }
            }
        }
    }
}
