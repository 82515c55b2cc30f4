using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.WorkflowActivities;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// A composition over an ldm entity made through the site: its full save (the composition's cdm entity, tables and
    /// latest view).
    /// </summary>
    [Collection("UI site")]
    public class CompositionResultsTests
    {
        private const string CompositionTab = "pagACInvest.aspx?tabid=700";

        private readonly UiSiteFixture _site;

        public CompositionResultsTests(UiSiteFixture site)
        {
            _site = site;
        }

        // A composition as the user defines it: an ldm entity with the field isin, a new composition
        // over it with its external reference and isin as columns, the first its primary column, focus and data sources chosen. Its id, name and
        // the form as the user leaves it.
        // The tab is opened after the entity is made, so that its focus list (kept in the page's view state) offers it.
        internal static Tuple<string, string, Dictionary<string, string>, string> Define(Browser browser, out Answer page)
        {
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var label = "cr entity " + suffix;
            var entity = TestModel.CreateLdmEntity(browser, label, "isin");
            TestModel.SourceEntity();
            page = browser.Get(CompositionTab);
            var name = "uitestcomp" + suffix;
            var id = RulesCompositionTests.Result(browser.Callback(CompositionTab, page, "cbkNewComposition", "new~1",
                new Dictionary<string, string> { { "txtNewName", name } }));
            var opened = browser.Callback(CompositionTab, page, "cbpRuleDetail", "selectnewrule~" + id);
            Assert.Null(opened.Failure);

            var picker = "popColumnPicker.aspx?cvid=" + id + "&focusid=" + entity + "&focustext=LDM&defaultdatasource=mm_src";
            var attributes = browser.Get(picker);
            var keys = Regex.Matches(attributes.Body, "var k=&#39;(\\d+)&#39;");
            Assert.True(keys.Count >= 2, "the entity offers fewer than two attributes");
            Assert.Equal("0", RulesCompositionTests.Result(browser.Callback(picker, attributes, "cbkUseColumns", "use~1", new Dictionary<string, string>
            {
                { "grdColumnPicker", "{\"s\":[\"" + keys[0].Groups[1].Value + "\",\"" + keys[1].Groups[1].Value + "\"],\"f\":-1}" },
            })));

            var form = new Dictionary<string, string>
            {
                { "lblRuleId", id }, { "txtName", name }, { "cboFocus", Option(opened, "cboFocus", "LDM." + label) },
                { "cboDefaultDS", Option(opened, "cboDefaultDS", "mm_src") }, { "cboDataSource", "mm_src" },
                { "cboDefaultSourceQuality", "1" }, { "cboOtherSourcesQuality", "2" },
            };
            Assert.Null(browser.Callback(CompositionTab, page, "cbkComposition", "cvID~" + id + "|cvdetailID~1|defaultcol~1", form).Failure);
            return Tuple.Create(id, name, form, suffix);
        }

        // Rows XS0000000001.. of the composition's ldm entity, as a mapping run writes them (each mapped from a row of the
        // default data source), each in a bucket of its own of a matching rule of the entity, as a matching run leaves it;
        // the buckets.
        internal static List<long> AddRows(Tuple<string, string, Dictionary<string, string>, string> composition, int count)
        {
            var entity = "cr_entity_" + composition.Item4;
            int matching = new LogicEngineAdmin(DDLService.GetDefaultConnectionString()).AddRule(new LogicRule("match " + entity, ResultType.String, RuleType.Literal, "Matching"), "uitest");
            var buckets = new List<long>();
            for (int i = 1; i <= count; i++)
            {
                buckets.Add(Convert.ToInt64(Scalar("DECLARE @ac bigint, @bucket bigint, @version int, @id bigint EXEC mdm.get_next_identifier NULL, @ac OUTPUT "
                    + "EXEC ldm.[" + entity + "_insert] @ac, NULL, @isin "
                    + "SELECT @id = e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = 'ldm' AND e.entity_name = @entity "
                    + "SELECT @version = rule_id FROM adm.rules WHERE master_rule_id = @rule AND enabled = 1 "
                    + "SELECT @bucket = COALESCE(MAX(bucket_id), 0) + 1 FROM adm.bucket_no_hash "
                    + "INSERT INTO adm.bucket_no_hash (bucket_id, entity_id, matching_rule_id, garbage_bucket) VALUES (@bucket, @id, @rule, 0) "
                    + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@bucket, @ac, @version, @version, 1, 0, 1) "
                    + "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (@source, @i, @id, @ac) "
                    + "SELECT @bucket", "@isin", "XS000000000" + i, "@rule", matching, "@entity", entity, "@source", TestModel.SourceEntity(), "@i", i)));
            }
            return buckets;
        }

        // Run on the composition tab with the given note, and the worker the site queued taken as the Composition program's
        // host takes it: whether the Composition activity composed it.
        internal static bool Run(Browser browser, Answer page, Tuple<string, string, Dictionary<string, string>, string> composition, string note)
        {
            var form = new Dictionary<string, string>(composition.Item3) { { "txtRunNote", note } };
            Assert.Equal("0", RulesCompositionTests.Result(browser.Callback(CompositionTab, page, "cbkRunComposition", "runcomp~" + composition.Item1, form)));
            var workflow = Workflow.CreateWorkflow(DDLService.GetDefaultConnectionString(), null);
            var worker = workflow.GetWorkers("Composition", WorkState.Waiting).Single(w => w.Name == composition.Item2);
            bool composed = CompositionActivity.Instance.ProcessWorker(worker);
            worker.Status = composed ? WorkState.ProcessingSucceeded : WorkState.ProcessingFailed;
            workflow.UpdateWorkerStatus(worker, 0);
            return composed;
        }

        /// <summary>Saving a composition with its columns makes its entity in cdm with a table and its latest view.</summary>
        [Fact]
        public void SavingACompositionMakesItsTableAndLatestView()
        {
            var browser = _site.SignIn();
            Answer page;
            var composition = Define(browser, out page);

            var saved = browser.Callback(CompositionTab, page, "cbpRuleDetail", "save~1", composition.Item3);

            Assert.Null(saved.Failure);
            Assert.DoesNotContain("Mandatory fields need completing", saved.Body);
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = 'cdm' AND e.entity_label = @name", "@name", composition.Item2)));
            Assert.Equal("cr_entity_" + composition.Item4, Scalar("SELECT entity_name FROM mdm.[_entity] WHERE entity_id = @id", "@id",
                new TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRuleManager().GetCompositionRule(int.Parse(composition.Item1)).Focus));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_SCHEMA = 'cdm' AND TABLE_NAME = @name", "@name", composition.Item2 + "_latest")));
        }

        /// <summary>The value the select box with the given id gives the option with the given text.</summary>
        private static string Option(Answer answer, string id, string text)
        {
            var select = Regex.Match(answer.Body, "<select name=\"[^\"]*\\$" + id + "\".*?</select>", RegexOptions.Singleline).Value;
            var option = Regex.Match(select, "<option value=\"(\\d+)\"[^>]*>\\s*" + Regex.Escape(text) + "\\s*<", RegexOptions.IgnoreCase);
            Assert.True(option.Success, id + " offers no " + text);
            return option.Groups[1].Value;
        }

        private static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = UiSiteFixture.Command(connection, sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }
    }
}
