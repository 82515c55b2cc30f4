/*
 * Collects performance counter definitions through AddCounter, then registers them under one
 * category with CreateCounters. If the category already exists, its current counters are merged
 * into the queued set, the category is deleted, and it is recreated with the combined set.
 * Counters must be added before CreateCounters is called to be included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace TALLENEX.GalveVo.Utilities.WindowsServices
{
    public class PerformanceMonitor
    {
        private CounterCreationDataCollection _counters = new CounterCreationDataCollection();
        private string _category = string.Empty;

        /// <summary>
        /// categoryName is used both as the category name and as its help text.
        /// </summary>
        public PerformanceMonitor(string categoryName)
        {
            _category = categoryName;
        }

        public void CreateCounters()
        {

            if (PerformanceCounterCategory.Exists(_category))
            {
                //Já existe o category. Recuperar os counters:
                PerformanceCounterCategory category = PerformanceCounterCategory.GetCategories().Where(c => c.CategoryName == _category).FirstOrDefault();

                if (category != null)
                {
                    // Queued counters take precedence over existing ones: an existing counter
                    // named "Hits" is skipped when "hits" was already added.
                    CounterCreationData[] counters = (from c in category.GetCounters()
                                                      where !_counters.Cast<CounterCreationData>().Any(n => string.Equals(n.CounterName, c.CounterName, StringComparison.OrdinalIgnoreCase))
                                                      select new CounterCreationData() { CounterName = c.CounterName, CounterHelp = c.CounterHelp, CounterType = c.CounterType }).ToArray();
                    _counters.AddRange(counters);
                }

                //Um novo counter foi definido. Os counters tem de ser recreated.
                //O Counter para de funcionar e tem de ser deletado
                PerformanceCounterCategory.Delete(_category);
            }

            //cria a categoria
            PerformanceCounterCategory.Create(_category, _category, PerformanceCounterCategoryType.Unknown, _counters);
        }

        public void AddCounter(string name, string helpText, PerformanceCounterType type)
        {
            CounterCreationData counter = new CounterCreationData();
            counter.CounterName = name;
            counter.CounterHelp = helpText;
            counter.CounterType = type;
            // The counter is only queued in memory and exists in Windows once CreateCounters
            // recreates the category.
            _counters.Add(counter);
        }
    }
}
