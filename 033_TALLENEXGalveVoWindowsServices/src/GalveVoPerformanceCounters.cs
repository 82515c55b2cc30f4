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
            // counters were never created. It removes the whole GalveVo category and every counter
            // in it.
            if (PerformanceCounterCategory.Exists(PERFORMANCE_COUNTERS_CATEGORY))
            {
                PerformanceCounterCategory.Delete(PERFORMANCE_COUNTERS_CATEGORY);
            }
        }
    }
}
