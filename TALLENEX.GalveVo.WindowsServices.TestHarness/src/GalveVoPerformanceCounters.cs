/*
 * Empty static Install and Uninstall hooks that the project installer calls after installing and
 * uninstalling.
 */
using System.Diagnostics.CodeAnalysis;

namespace TALLENEX.GalveVo.WindowsServices
{
    public class GalveVoPerformanceCounters
    {
        private const string PERFORMANCE_COUNTERS_CATEGORY = "GalveVo";

        public static void Install()
        {
        }

        public static void Uninstall()
        {
        }
    }
}
