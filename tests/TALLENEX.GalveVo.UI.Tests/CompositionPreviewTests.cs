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

            var isin = "XS" + new Random().Next(100000000, 999999999);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var entity = Convert.ToInt64(UiSiteFixture.Scalar(connection, "SELECT e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = 'ldm' AND e.entity_name = @name",
                    "@name", "cr_entity_" + composition.Item4));
                // the matching rule is made in another session, so that this one stays on the composition tab
                var manager = _site.SignIn();
                var matching = manager.Get("pagACInvest.aspx?tabid=782");
                var created = manager.Callback("pagACInvest.aspx?tabid=782", matching, "cbkAddMatchingRule", "sch~" + UiSiteFixture.Scalar(connection,
                    "SELECT schema_id FROM mdm.[_entity] WHERE entity_id = @id", "@id", entity) + "|ent~" + entity + "|scope~-1|name~Preview " + composition.Item4);
                var rule = long.Parse(Regex.Match(created.Body, "New Rule Id:\\|(\\d+)").Groups[1].Value);
                var version = UiSiteFixture.Scalar(connection, "SELECT rule_id FROM adm.rules WHERE master_rule_id = @id AND enabled = 1", "@id", rule);
                var row = Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT SELECT @id"));
                UiSiteFixture.Execute(connection, "EXEC ldm.cr_entity_" + composition.Item4 + "_insert @row, NULL, @isin", "@row", row, "@isin", isin);
                UiSiteFixture.Execute(connection, "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (@source, 1, @entity, @row); "
                    + "INSERT INTO adm.bucket_no_hash (bucket_id, entity_id, matching_rule_id, garbage_bucket) VALUES (@row, @entity, @rule, 0); "
                    + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@row, @row, @version, @version, 1, 0, 1)",
                    "@source", TestModel.SourceEntity(), "@entity", entity, "@row", row, "@rule", rule, "@version", version);
            }

            var preview = browser.Callback(CompositionTab, page, "cbpLoadPreview", "load~1", composition.Item3);

            // The record, under the composition's columns, with the focus entity row's values of the picked ones.
            Assert.Null(preview.Failure);
            Assert.DoesNotContain("No data to display", preview.Body);
            Assert.Matches(">isin</a></th>\\s*</tr><tr>\\s*<td>", preview.Body);
            Assert.Contains(">" + isin + "<", preview.Body);
        }
    }
}
