using System;
using System.Diagnostics;
using TALLENEX.GalveVo.Utilities.WindowsServices;
using Xunit;

namespace TALLENEX.GalveVo.Utilities.WindowsServices.Tests
{
    public class PerformanceMonitorTests
    {
        [Fact]
        public void CreateCountersRegistersTheAddedCountersInANewCategory()
        {
            // Mono keeps custom categories in its own shared memory, so this runs without Windows.
            // Re-creating a category that already exists (the merge branch) fails under Mono, whose
            // Delete refuses a category once it has been read, so only a new category is tested.
            string category = "GalveVoTest" + Guid.NewGuid().ToString("N");
            var monitor = new PerformanceMonitor(category);
            monitor.AddCounter("Rows", "rows read", PerformanceCounterType.NumberOfItems32);
            monitor.AddCounter("Errors", "errors raised", PerformanceCounterType.NumberOfItems32);

            monitor.CreateCounters();
            try
            {
                Assert.True(PerformanceCounterCategory.CounterExists("Rows", category));
                Assert.True(PerformanceCounterCategory.CounterExists("Errors", category));
            }
            finally
            {
                PerformanceCounterCategory.Delete(category);
            }
        }
    }
}
