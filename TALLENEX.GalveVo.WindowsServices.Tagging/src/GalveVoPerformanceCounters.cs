/*
 * Registers two 64-bit item-count performance counters for the Tagging service under a shared
 * category, and removes them again while keeping counters that other services put in that
 * category. Install builds them through PerformanceMonitor. Uninstall takes a copy of the
 * remaining counters, deletes the category, and then recreates it.
 */
using System;
using System.Linq;
using TALLENEX.GalveVo.Utilities.WindowsServices;

namespace TALLENEX.GalveVo.WindowsServices
{
    public class GalveVoPerformanceCounters
    {
        private const string PERFORMANCE_COUNTERS_CATEGORY = "GalveVo";

        public static void Install()
        {
            PerformanceMonitor performanceMonitor = new PerformanceMonitor(PERFORMANCE_COUNTERS_CATEGORY);
            // The counter name doubles as its help text, and the "GalveVo.Tagging - " prefix is
            // what Uninstall matches on, so a renamed counter must keep that prefix.
            performanceMonitor.AddCounter("GalveVo.Tagging - Available Memory", "GalveVo.Tagging - Available Memory", System.Diagnostics.PerformanceCounterType.NumberOfItems64);
            performanceMonitor.AddCounter("GalveVo.Tagging - CPU Usage", "GalveVo.Tagging - CPU Usage", System.Diagnostics.PerformanceCounterType.NumberOfItems64);
            performanceMonitor.CreateCounters();
        }

        public static void Uninstall()
        {
            // Checking first lets uninstall finish when the counters were never created, instead
            // of failing on Delete. Only the Tagging counters go; the category is created again
            // with any other service's counters.
            if (System.Diagnostics.PerformanceCounterCategory.Exists(PERFORMANCE_COUNTERS_CATEGORY))
            {
                // The copy must be taken before Delete, because the counter definitions are gone
                // once the category is deleted.
                var remaining = new System.Diagnostics.PerformanceCounterCategory(PERFORMANCE_COUNTERS_CATEGORY).GetCounters()
                    .Where(c => !c.CounterName.StartsWith("GalveVo.Tagging - "))
                    .Select(c => new System.Diagnostics.CounterCreationData(c.CounterName, c.CounterHelp, c.CounterType)).ToArray();
                System.Diagnostics.PerformanceCounterCategory.Delete(PERFORMANCE_COUNTERS_CATEGORY);
                // If only Tagging counters existed, remaining is empty and the category stays
                // deleted.
                if (remaining.Length > 0)
                {
                    // The recreated category uses its name as its help text and has type Unknown,
                    // whatever it had before.
                    System.Diagnostics.PerformanceCounterCategory.Create(PERFORMANCE_COUNTERS_CATEGORY, PERFORMANCE_COUNTERS_CATEGORY, System.Diagnostics.PerformanceCounterCategoryType.Unknown, new System.Diagnostics.CounterCreationDataCollection(remaining));
                }
            }
        }
    }
}
