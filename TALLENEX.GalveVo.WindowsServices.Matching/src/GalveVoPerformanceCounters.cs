/*
 * Installs two counters for the Matching service in the shared "GalveVo" category, and later
 * removes only those counters. Install hands both definitions to PerformanceMonitor, then calls
 * CreateCounters. Uninstall cannot drop single counters. Instead it reads the category's help,
 * type and counters, deletes the whole category, and creates it again with every counter not
 * prefixed "GalveVo.Matching - ".
 */
using TALLENEX.GalveVo.Utilities.WindowsServices;
using System.Diagnostics;

namespace TALLENEX.GalveVo.WindowsServices
{
    public class GalveVoPerformanceCounters
    {
        private const string PERFORMANCE_COUNTERS_CATEGORY = "GalveVo";

        public static void Install()
        {
            var performanceMonitor = new PerformanceMonitor(PERFORMANCE_COUNTERS_CATEGORY);

            performanceMonitor.AddCounter(
                "GalveVo.Matching - Available Memory",
                "GalveVo.Matching - Available Memory",
                PerformanceCounterType.NumberOfItems64);

            performanceMonitor.AddCounter(
                "GalveVo.Matching - CPU Usage",
                "GalveVo.Matching - CPU Usage",
                PerformanceCounterType.NumberOfItems64);

            performanceMonitor.CreateCounters();
        }

        public static void Uninstall()
        {
            // Delete throws if the category does not exist, so the check lets uninstall run after
            // counters were never created. It removes the Matching counters and keeps any other
            // counters in the GalveVo category.
            if (PerformanceCounterCategory.Exists(PERFORMANCE_COUNTERS_CATEGORY))
            {
                var category = new PerformanceCounterCategory(PERFORMANCE_COUNTERS_CATEGORY);
                // These are read before Delete so the category is created again with the same help
                // text and type.
                var categoryHelp = category.CategoryHelp;
                var categoryType = category.CategoryType;
                var instances = categoryType == PerformanceCounterCategoryType.MultiInstance ? category.GetInstanceNames() : null;
                // A multi-instance category needs an instance name to list counters, so the first
                // instance is used. With no instances the list is empty and the category is not
                // created again.
                var counters = instances == null ? category.GetCounters() : instances.Length > 0 ? category.GetCounters(instances[0]) : new PerformanceCounter[0];
                var remaining = new CounterCreationDataCollection();
                foreach (var counter in counters)
                {
                    if (!counter.CounterName.StartsWith("GalveVo.Matching - "))
                    {
                        remaining.Add(new CounterCreationData(counter.CounterName, counter.CounterHelp, counter.CounterType));
                    }
                    // Only the name, help and type are kept, so each counter object is released
                    // here.
                    counter.Dispose();
                }
                PerformanceCounterCategory.Delete(PERFORMANCE_COUNTERS_CATEGORY);
                if (remaining.Count > 0)
                {
                    PerformanceCounterCategory.Create(PERFORMANCE_COUNTERS_CATEGORY, categoryHelp, categoryType, remaining);
                }
            }
        }
    }
}
