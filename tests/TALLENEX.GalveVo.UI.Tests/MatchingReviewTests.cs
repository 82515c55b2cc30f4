using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Service.Matching;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// A matching run (020 MatchingManager.GenerateMatches, the job of the Matching program 033) over an ldm entity made
    /// on the Extensibility tab, and its buckets in the matching manager (tab 782): the detail of a bucket, make/break,
    /// and the detail of the override a make/break saves (Overrides, tab 610). The ldm rows are mapped from the rows of
    /// a source entity of a data source made on the Acquisition tab; rows and mapping links are written as the mapping
    /// writes them. In the UI site collection: a matching run takes every enabled matching rule, so it does not run
    /// beside the other tests that make matching rules.
    /// </summary>
    [Collection("UI site")]
    public class MatchingReviewTests
    {
        private const string Manager = "pagACInvest.aspx?tabid=782";
        private const string Overrides = "pagACInvest.aspx?tabid=610";

        private readonly UiSiteFixture _site;

        public MatchingReviewTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void MatchingRunWithoutMatchingRulesSucceedsWithNothingMatched()
        {
            var feed = "feed." + Guid.NewGuid().ToString("N").Substring(0, 8);

            Assert.True(MatchingManager.GenerateMatches(feed, _site.UserName));
            Assert.Equal("Completed", Scalar("SELECT TOP 1 Status FROM adm.process_log WHERE process_name = 'Matching' AND data_source_name = @name ORDER BY log_id DESC", "@name", feed));
        }

        /// <summary>Rows with one key value share a bucket of the rule, a row with another key has a bucket of its own.</summary>
        [Fact]
        public void MatchingRunOfAFeedPutsTheRowsOfItsRuleInBucketsByTheirKey()
        {
            using (var feed = new Feed(_site.SignIn(), false))
            {
                Assert.True(MatchingManager.GenerateMatches(feed.Name, _site.UserName));

                Assert.Equal(feed.Bucket(0), feed.Bucket(1));
                Assert.NotEqual(feed.Bucket(0), feed.Bucket(2));
                Assert.Equal("XS1", Scalar("SELECT attribute_value FROM adm.bucket_attribute_value WHERE bucket_id = @bucket", "@bucket", feed.Bucket(0)));
                Assert.Equal("XS2", Scalar("SELECT attribute_value FROM adm.bucket_attribute_value WHERE bucket_id = @bucket", "@bucket", feed.Bucket(2)));
            }
        }

        /// <summary>
        /// The summary lists the bucket of the two XS1 rows; its detail shows both, with their source entity; make/break of
        /// the first shows its source row, and Make with the XS2 row chosen puts it into that row's bucket. The override
        /// that Make saved shows, in its detail, the source rows of both.
        /// </summary>
        [Fact]
        public void MatchingReviewMakesARowMatchAnotherAndTheOverrideDetailShowsBothSourceRows()
        {
            var browser = _site.SignIn();
            using (var feed = new Feed(browser, true))
            {
                Assert.True(MatchingManager.GenerateMatches(feed.Name, _site.UserName));
                long bucket = feed.Bucket(0), target = feed.Bucket(2);

                var page = browser.Get(Manager);
                Assert.Null(page.Failure);
                var node = Regex.Match(page.Body, "EXPAND\\|(\\d+)&#39;(?:(?!EXPAND\\|).)*>" + feed.Name + "<", RegexOptions.Singleline).Groups[1].Value;
                var opened = browser.Callback(Manager, page, "ruleTree", "EXPAND|" + node);
                var key = Regex.Match(opened.Body, "o\\.f=&#39;(\\d+)&#39;(?:(?!o\\.f=).)*>" + Regex.Escape(feed.Rule.Item2) + "<", RegexOptions.Singleline).Groups[1].Value;
                var summary = browser.Callback(Manager, page, "contentCBP", "load~" + key, new Dictionary<string, string> { { "ruleTree", "{\"s\":[],\"f\":\"" + key + "\"}" } });
                Assert.Null(summary.Failure);
                Assert.Matches(">\\s*" + bucket + "\\s*<[\\s\\S]*>\\s*XS1\\s*<", summary.Body);

                var detail = browser.Callback(Manager, page, "contentCBP", "view~detail", summary, new Dictionary<string, string> { { "summaryGrid", "{\"s\":[\"" + bucket + "\"],\"f\":-1}" } });
                Assert.Null(detail.Failure);
                Assert.Matches(">\\s*" + feed.Name + "_src\\s*<[\\s\\S]*>\\s*" + feed.Rows[0] + "\\s*<", detail.Body);
                Assert.Matches(">\\s*" + feed.Rows[1] + "\\s*<", detail.Body);

                var makeBreak = browser.Callback(Manager, page, "contentCBP", "view~makebreak|arg01~" + feed.Match(0), detail, new Dictionary<string, string>());
                Assert.Null(makeBreak.Failure);
                Assert.Matches(">\\s*" + feed.SourceRows[0] + "\\s*<[\\s\\S]*>\\s*Alpha One\\s*<", makeBreak.Body);

                var made = browser.Callback(Manager, page, "contentCBP", "makeBreakAction~1", makeBreak, new Dictionary<string, string>
                {
                    { "cbxMakeBreakAction", Browser.Option(makeBreak, "cbxMakeBreakAction", "Make") },
                    { Browser.FieldName(makeBreak, "gvwSrcEntityOptionRows"), "{\"s\":[\"" + feed.Match(2) + "\"],\"f\":-1}" }
                });
                Assert.Null(made.Failure);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM adm.match_no_hash WHERE ac_id = @row AND bucket_id = @bucket AND actioned = 1", "@row", feed.Rows[0], "@bucket", target)));

                var overrides = browser.Get(Overrides);
                var overrideId = Scalar("SELECT override_id FROM adm.override WHERE process_id = @rule", "@rule", feed.Rule.Item1);
                Assert.Null(browser.Callback(Overrides, overrides, "compExcDetailsCBP", "d~" + overrideId).Failure);
                var shown = browser.Get(Overrides);
                Assert.Null(shown.Failure);
                Assert.Matches(">\\s*Alpha One\\s*<[\\s\\S]*>\\s*Beta One\\s*<", shown.Body);
            }
        }

        /// <summary>
        /// The Matching tab (780) in headless Chromium: the rule ticked in its list, Review chosen in the view list shows
        /// its buckets, and a click on the XS1 bucket's row shows that bucket's two rows in the detail.
        /// </summary>
        [Fact]
        public void MatchingTabReviewShowsTheRowsOfTheBucketClickedInItsSummary()
        {
            using (var feed = new Feed(_site.SignIn(), true))
            using (var chromium = new Chromium(_site))
            {
                Assert.True(MatchingManager.GenerateMatches(feed.Name, _site.UserName));
                const string Row = "var row=function(sel,t){return Array.prototype.filter.call(document.querySelectorAll(sel+' tr'),function(r){return !r.querySelector('tr')&&r.innerText.indexOf(t)>=0;})[0];};";
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=780");
                chromium.Run(Row + "row('[id$=_grdRuleList]',arguments[0]).querySelector('input[type=checkbox]').click();", feed.Rule.Item2);
                chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('[id$=_contentCBP]').innerText.indexOf('Name: '+arguments[0])>=0;", feed.Rule.Item2));
                chromium.Run("var v=document.querySelector('select[id$=_ddeSwitchViews_I]');v.selectedIndex=1;v.dispatchEvent(new Event('change'));");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_summaryGrid]','XS1');"));
                chromium.Run(Row + "row('[id$=_summaryGrid]','XS1').click();");
                chromium.WaitFor(() => (bool)chromium.Run("var t=document.querySelector('[id$=_detailViewCBP]').innerText;return t.indexOf(arguments[0])>=0&&t.indexOf(arguments[1])>=0;", feed.Rows[0].ToString(), feed.Rows[1].ToString()));
            }
        }

        private static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                return UiSiteFixture.Scalar(connection, sql, parameters);
            }
        }

        /// <summary>
        /// An ldm entity (isin the last field, the rule's key) with the rows XS1, XS1, XS2 and a matching rule with a key on
        /// isin, made on the site's tabs; with a source, also a data source of the entity's name with the entity
        /// "&lt;name&gt;_src" and a source row of each (Alpha One, Alpha Two, Beta One), to which the mapping links the rows.
        /// </summary>
        internal sealed class Feed : IDisposable
        {
            private static readonly string[][] Values = { new[] { "XS1", "Alpha One" }, new[] { "XS1", "Alpha Two" }, new[] { "XS2", "Beta One" } };

            public Feed(Browser browser, bool withSource)
            {
                Name = "mq" + Guid.NewGuid().ToString("N").Substring(0, 8);
                long sourceId = 0;
                if (withSource)
                {
                    var acquisition = browser.Get("pagACInvest.aspx?tabid=800");
                    Assert.Null(browser.Callback("pagACInvest.aspx?tabid=800", acquisition, "cbpCreateNewSchema", "create~1", new Dictionary<string, string> { { "txtNewSchemaName", Name } }).Failure);
                    sourceId = TestModel.CreateEntity(browser, Name, Name + "_src", "sec_name", "isin");
                }
                EntityId = TestModel.CreateEntity(browser, "ldm", Name, "sec_name", "isin");
                for (var i = 0; i < Values.Length; i++)
                {
                    Rows.Add(Convert.ToInt64(Scalar("DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT EXEC [ldm].[" + Name + "_insert] @id, NULL, @name, @isin SELECT @id", "@name", Values[i][1], "@isin", Values[i][0])));
                    if (withSource)
                    {
                        SourceRows.Add(Convert.ToInt64(Scalar("DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT EXEC [" + Name + "].[" + Name + "_src_insert] @id, NULL, @name, @isin "
                            + "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (@source, @id, @entity, @row) SELECT @id",
                            "@name", Values[i][1], "@isin", Values[i][0], "@source", sourceId, "@entity", EntityId, "@row", Rows[i])));
                    }
                }
                Rule = MappingMatchingTests.CreateMatchingRuleWithKey(browser, Tuple.Create(EntityId, Name, Name));
            }

            public string Name { get; }

            public long EntityId { get; }

            public List<long> Rows { get; } = new List<long>();

            public List<long> SourceRows { get; } = new List<long>();

            public Tuple<long, string, Answer> Rule { get; }

            public long Bucket(int row)
            {
                return Convert.ToInt64(Scalar("SELECT m.bucket_id FROM adm.match_no_hash m JOIN adm.bucket_no_hash b ON b.bucket_id = m.bucket_id WHERE m.ac_id = @row AND b.matching_rule_id = @rule", "@row", Rows[row], "@rule", Rule.Item1));
            }

            public long Match(int row)
            {
                return Convert.ToInt64(Scalar("SELECT match_id FROM adm.match_no_hash WHERE ac_id = @row", "@row", Rows[row]));
            }

            public void Dispose()
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.override_row WHERE override_id IN (SELECT override_id FROM adm.override WHERE process_id = @rule) "
                        + "DELETE FROM adm.match_action WHERE match_action_id IN (SELECT match_action_id FROM adm.override WHERE process_id = @rule) "
                        + "DELETE FROM adm.override WHERE process_id = @rule "
                        + "DELETE FROM adm.match_no_hash WHERE bucket_id IN (SELECT bucket_id FROM adm.bucket_no_hash WHERE matching_rule_id = @rule) "
                        + "DELETE FROM adm.bucket_attribute_value WHERE bucket_id IN (SELECT bucket_id FROM adm.bucket_no_hash WHERE matching_rule_id = @rule) "
                        + "DELETE FROM adm.bucket_no_hash WHERE matching_rule_id = @rule "
                        + "DELETE FROM adm.mapping_link WHERE destination_entity_id = @entity", "@rule", Rule.Item1, "@entity", EntityId);
                }
                MappingMatchingTests.DeleteRule(Rule.Item1);
            }
        }
    }
}
