/*
 * Tests CompositionCore.GetPreviousCompositionValueFromCache on a cache keyed by source row id, in
 * which each row maps column names to values.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.Composition;
using Xunit;

namespace TALLENEX.GalveVo.Framework.Composition.Tests
{
    public class CompositionCoreTests
    {
        /// <summary>
        /// A new list on every call means no test sees another test's changes. Rows 7 and 9 hold
        /// prices 1.5 and 2.5.
        /// </summary>
        private static SortedList<long, Dictionary<string, object>> Preloaded()
        {
            return new SortedList<long, Dictionary<string, object>>
            {
                { 7, new Dictionary<string, object> { { "price", 1.5m } } },
                { 9, new Dictionary<string, object> { { "price", 2.5m } } }
            };
        }

        [Fact]
        public void PreviousValueFromCacheIsTheColumnOfTheSourceRowOrNull()
        {
            var core = new CompositionCore();

            // Row 9 gives its price, 2.5. Row 8 is absent and gives null, while an absent column
            // on a present row throws, as the next test shows.
            Assert.Equal(2.5m, core.GetPreviousCompositionValueFromCache(Preloaded(), "price", 9));
            Assert.Null(core.GetPreviousCompositionValueFromCache(Preloaded(), "price", 8));
        }

        [Fact]
        public void PreviousValueFromCacheThrowsForAnUnknownColumn()
        {
            var core = new CompositionCore();

            Assert.Throws<KeyNotFoundException>(() => core.GetPreviousCompositionValueFromCache(Preloaded(), "volume", 7));
        }
    }
}
