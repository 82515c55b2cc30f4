using System;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// A composition's preview (ctlComposition, Preview tab, Load preview): the previewer composes the records of the
    /// composition's focus entity, and the preview grid shows them under the composition's columns.
    /// </summary>
    [Collection("UI site")]
    public class CompositionPreviewTests
    {
        private const string CompositionTab = "pagACInvest.aspx?tabid=700";

        private readonly UiSiteFixture _site;

        public CompositionPreviewTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// A saved composition over an ldm entity with one row, in a bucket of a matching rule of the entity and mapped
        /// from a row of the default data source, as a mapping and a matching run leave it: Load preview shows its record.
        /// </summary>
        [Fact]
        public void LoadPreviewShowsTheComposedRecordOfABucket()
        {
            var browser = _site.SignIn();
            Answer page;
            var composition = CompositionResultsTests.Define(browser, out page);
            Assert.Null(browser.Callback(CompositionTab, page, "cbpRuleDetail", "save~1", composition.Item3).Failure);

            CompositionResultsTests.AddRows(composition, 1);

            var preview = browser.Callback(CompositionTab, page, "cbpLoadPreview", "load~1", composition.Item3);

            // The record, under the composition's columns, with the focus entity row's values of the picked ones.
            Assert.Null(preview.Failure);
            Assert.DoesNotContain("No data to display", preview.Body);
            Assert.Matches(">isin</a></th>\\s*</tr><tr>\\s*<td>", preview.Body);
            Assert.Contains(">XS0000000001<", preview.Body);
        }
    }
}
