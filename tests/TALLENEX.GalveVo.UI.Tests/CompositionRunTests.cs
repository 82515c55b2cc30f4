using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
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
    /// A composition over an ldm entity with three rows (each in a bucket of a matching rule, mapped from a row of the
    /// default data source), defined on the composition tab and Run there twice; the Composition activity (036) takes
    /// each worker the site queued. The visualisation tab then works on the second run.
    /// </summary>
    [Collection("UI site")]
    public class CompositionRunTests
    {
        private const string CompositionTab = "pagACInvest.aspx?tabid=700";
        private const string VisualisationTab = "pagACInvest.aspx?tabid=860";
        // The cell of the table (arguments[0]) that shows the text arguments[1].
        private const string Cell = "var c=Array.prototype.filter.call(document.querySelectorAll(arguments[0]+' td'),function(t){return t.textContent.trim()==this;},arguments[1])[0];";

        private static Runs runs;

        private readonly UiSiteFixture _site;

        public CompositionRunTests(UiSiteFixture site)
        {
            _site = site;
        }

        private class Runs
        {
            public string Id, Name, Entity;
            public readonly List<bool> Composed = new List<bool>();
            public readonly List<long> Views = new List<long>();
            public readonly List<long> Buckets = new List<long>();
        }

        // The composition and its two runs, made once for the tests of this class.
        private Runs Composition()
        {
            if (runs != null)
            {
                return runs;
            }
            var made = new Runs();
            var browser = _site.SignIn();
            Answer page;
            var composition = CompositionResultsTests.Define(browser, out page);
            Assert.Null(browser.Callback(CompositionTab, page, "cbpRuleDetail", "save~1", composition.Item3).Failure);
            made.Id = composition.Item1;
            made.Name = composition.Item2;
            made.Entity = "cr_entity_" + composition.Item4;
            made.Buckets.AddRange(CompositionResultsTests.AddRows(composition, 3));
            for (int run = 1; run <= 2; run++)
            {
                made.Composed.Add(CompositionResultsTests.Run(browser, page, composition, "run " + run));
                made.Views.Add(Convert.ToInt64(Scalar("SELECT MAX(composition_view_id) FROM adm.composition_view WHERE composition_id = @id", "@id", made.Id)));
            }
            return runs = made;
        }

        /// <summary>
        /// Run queues a worker that the Composition activity composes: each run writes a row per bucket, and the second
        /// removes the first run's rows from the composition's table (its history keeps them).
        /// </summary>
        [Fact]
        public void RunQueuesAWorkerThatTheCompositionActivityComposes()
        {
            var run = Composition();

            Assert.Equal(new[] { true, true }, run.Composed);
            Assert.Equal(run.Buckets.Select(b => b + "/" + run.Views[1]), Values("SELECT CAST(source_row_id AS nvarchar(20)) + '/' + CAST(composition_view_id AS nvarchar(20)) FROM cdm.[" + run.Name + "] ORDER BY source_row_id"));
            Assert.Equal(6, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM cdm_hdm.[" + run.Name + "]")));
        }

        /// <summary>The visualisation tab shows the rows of the chosen run.</summary>
        [Fact]
        public void VisualisationShowsTheRowsOfTheRun()
        {
            var run = Composition();
            var rows = Rows(Results(_site.SignIn(), run).Item3, "gvwVisualisation");

            int row = Array.IndexOf(rows[0], "source_row_id"), view = Array.IndexOf(rows[0], "composition_view_id");
            Assert.Equal(run.Buckets.Select(b => b + "/" + run.Views[1]), rows.Skip(1).Select(r => r[row] + "/" + r[view]).OrderBy(r => r));
        }

        /// <summary>Each result row holds the values of the picked columns of its focus entity row.</summary>
        [Fact]
        public void ResultRowsHoldTheFocusEntityValuesOfThePickedColumns()
        {
            var run = Composition();
            var rows = Rows(Results(_site.SignIn(), run).Item3, "gvwVisualisation");

            int row = Array.IndexOf(rows[0], "source_row_id"), isin = Array.IndexOf(rows[0], "isin");
            Assert.Equal(run.Buckets.Select((b, i) => b + "/XS000000000" + (i + 1)), rows.Skip(1).Select(r => r[row] + "/" + r[isin]).OrderBy(r => r));
        }

        /// <summary>The history of a result row lists the row of the earlier run.</summary>
        [Fact]
        public void HistoryOfAResultRowShowsItsEarlierRun()
        {
            var run = Composition();
            var browser = _site.SignIn();
            var results = Results(browser, run);
            var fields = new Dictionary<string, string>(results.Item2) { { Browser.FieldName(results.Item3, "gvwVisualisation"), "{\"s\":[],\"f\":0}" } };

            Assert.Null(browser.Callback(VisualisationTab, results.Item1, "cbpVizHistoryLoad", "load", fields).Failure);
            var history = browser.Callback(VisualisationTab, results.Item1, "gvwVizHistItemGridView", "CUSTOM|refresh", fields);

            var rows = Rows(history, "gvwVizHistItemGridView");
            Assert.Equal(new[] { "source_row_id" }, rows[0].Take(1));
            Assert.Equal(new[] { run.Buckets[0].ToString() }, rows.Skip(1).Select(r => r[0]));
        }

        /// <summary>
        /// In the browser: the composition is chosen in its lookup and its run ticked; a right click on a result cell opens
        /// the cell menu, whose Row history shows the earlier run of that cell's row.
        /// </summary>
        [Fact]
        public void CellMenuOpensTheHistoryOfTheClickedRowInTheBrowser()
        {
            var run = Composition();
            using (var chromium = new Chromium(_site))
            {
                TickTheSecondRun(chromium, run);
                if (!(bool)chromium.Run("return !!document.querySelector('[id$=_gvwVisualisation_DXMainTable]');"))
                {
                    chromium.Run("document.querySelector('input[value=\">>\"]').click();");
                    chromium.WaitFor(() => (bool)chromium.Run("return !contentCBP.InCallback();"));
                    chromium.Run("document.querySelector('input[value=\"View Results\"]').click();");
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('[id$=_gvwVisualisation_DXMainTable]');"));
                }

                chromium.Run(Cell + "var r=c.getBoundingClientRect();c.dispatchEvent(new MouseEvent('mousedown',{bubbles:true,button:2,clientX:r.left+2,clientY:r.top+2}));",
                    "[id$=_gvwVisualisation_DXMainTable]", "XS0000000002");
                Assert.Equal("", chromium.Run("return document.getElementById(popVizCellMenu.id).style.display;"));
                chromium.Run("Array.prototype.filter.call(document.getElementById(popVizCellMenu.id).querySelectorAll('a'),function(a){return a.textContent=='Row history';})[0].click();");

                const string History = "return Array.prototype.filter.call(document.querySelectorAll('[id$=_gvwVizHistItemGridView_DXMainTable] tr'),function(r){return r.cells.length>0;}).map(function(r){return r.cells[0].textContent.trim();}).join(',');";
                chromium.WaitFor(() => ((string)chromium.Run(History)).Contains(","));
                Assert.Equal("source_row_id," + run.Buckets[1], chromium.Run(History));
                Assert.Equal("", chromium.Run("return document.getElementById(popupVizHistory.id).style.display;"));
            }
        }

        /// <summary>
        /// In the browser: the ticked run's Label button opens the label popup, whose Save gives the run the label typed;
        /// the versions grid then shows it.
        /// </summary>
        [Fact]
        public void LabelGivesTheTickedRunItsLabelInTheBrowser()
        {
            var run = Composition();
            var label = "month end " + run.Id;
            using (var chromium = new Chromium(_site))
            {
                TickTheSecondRun(chromium, run);
                chromium.Run("Array.prototype.filter.call(document.querySelectorAll('input'),function(b){return b.value=='Label';})[0].click();");
                chromium.WaitFor(() => (bool)chromium.Run("return !cbpCompViewLoadLabel.InCallback();"));
                chromium.Run("document.getElementById(txtCompViewLabel.id+'_I').value=arguments[0];"
                             + "document.getElementById(popupLabelCompView.id).querySelector('input[value=Save]').click();", label);

                chromium.WaitFor(() => ((string)chromium.Run("return document.querySelector('[id$=_grdCompositionVersions_DXMainTable]').textContent;")).Contains(label));
                Assert.Equal(label, Scalar("SELECT label FROM adm.composition_view WHERE composition_view_id = @id", "@id", run.Views[1]));
            }
        }

        // The visualisation tab in Chromium with the composition chosen in its lookup and its second run ticked.
        private static void TickTheSecondRun(Chromium chromium, Runs run)
        {
            chromium.SignIn();
            chromium.Go(VisualisationTab);
            // The composition's row in the lookup, on whichever of its pages it is.
            chromium.WaitFor(() => (bool)chromium.Run(Cell + "if(c){c.click();return true;}var g=document.querySelector(arguments[0]),b=g.querySelector('b'),n=b?parseInt(b.textContent.replace(/\\D/g,''),10):1;"
                + "if(window.page!==n){window.page=n;var a=Array.prototype.filter.call(g.querySelectorAll('a'),function(l){return l.textContent==String(n+1);})[0];if(a)a.click();}return false;",
                "[id$=_glComposition_DDD_gv_DXMainTable]", run.Name));
            chromium.WaitFor(() => (bool)chromium.Run(Cell + "return !!c;", "[id$=_grdCompositionVersions]", run.Views[1].ToString()));
            chromium.Run(Cell + "c.parentNode.querySelector('input[type=checkbox]').click();", "[id$=_grdCompositionVersions]", run.Views[1].ToString());
            chromium.WaitFor(() => (bool)chromium.Run("return !contentCBP.InCallback();"));
        }

        /// <summary>
        /// A filter and a sort of the results are kept for the user: the next visit (a new session) shows the results
        /// filtered and sorted again.
        /// </summary>
        [Fact]
        public void LayoutAndFilterOfTheResultsComeBack()
        {
            var run = Composition();
            var browser = _site.SignIn();
            var results = Results(browser, run);
            var grid = Browser.FieldName(results.Item3, "gvwVisualisation");
            try
            {
                var filtered = browser.Callback(VisualisationTab, results.Item1, grid, "FILTER|0|4.25", results.Item3, results.Item2);
                Assert.Contains("No data to display", filtered.Body);
                browser.Callback(VisualisationTab, results.Item1, grid, "SORT|" + Array.IndexOf(Rows(results.Item3, "gvwVisualisation")[0], "isin"), filtered, results.Item2);

                var again = Results(_site.SignIn(), run).Item3;

                Assert.Contains("No data to display", again.Body);
                Assert.Matches(new Regex(">isin<input(?:(?!</th>).)*&#9650;</a></th>", RegexOptions.Singleline), again.Body);
            }
            finally
            {
                Execute("DELETE FROM adm.ui_setting WHERE UserName = @user AND (Name LIKE @layout OR Name LIKE @filter)", "@user", _site.UserName,
                    "@layout", "%/layout|" + run.Id + "|%", "@filter", "%/filter/identifier|" + run.Id + "|%");
            }
        }

        /// <summary>
        /// A file distribution of the composition (made on the distribution tab, to a folder that exists) is started from
        /// the results with Distribute now while another distribution waits: its Distribution worker waits, on the chosen
        /// run, and a second Distribute now of it is refused.
        /// </summary>
        [Fact]
        public void DistributeNowQueuesTheDistributionWorkerOfTheRun()
        {
            var run = Composition();
            var name = "uitest distribution " + run.Id;
            var folder = Path.Combine(Path.GetTempPath(), "galvevo-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            var format = Convert.ToInt64(Scalar("INSERT INTO adm.File_format (description, file_type_Id, file_format_visibility, body_delimiter) VALUES (@name, 5, 2, ',') SELECT CAST(SCOPE_IDENTITY() AS bigint)", "@name", name));
            var location = Convert.ToInt64(Scalar("INSERT INTO adm.File_location (location_name, enabled) VALUES (@name, 1) SELECT CAST(SCOPE_IDENTITY() AS bigint)", "@name", folder));
            var other = "uitest waiting " + run.Id;
            try
            {
                Workflow.CreateWorkflow(DDLService.GetDefaultConnectionString(), null).AddNewWorker(new Worker(other, "Distribution"));
                var browser = _site.SignIn();
                const string DistributionTab = "pagACInvest.aspx?tabid=400";
                var page = browser.Get(DistributionTab);
                var started = browser.Callback(DistributionTab, page, "cbpDistribution", "newfdd~1");
                // The folder grid of the file system storage (its view shows once the storage type is chosen).
                var storage = browser.Callback(DistributionTab, page, Browser.FieldName(started, "cbxStorageType").Replace("cbxStorageType", "cbpFileLocation"), "loadStorage~1", started,
                    new Dictionary<string, string> { { "cbxStorageType", "0" } });
                var saved = browser.Callback(DistributionTab, page, "cbpDistribution", "save~1", started, new Dictionary<string, string>
                {
                    { "txtDefinitionName", name }, { "cbxStorageType", "0" }, { "grdCompositions", "{\"s\":[\"" + run.Id + "\"],\"f\":-1}" },
                    { "cboDFDFileFormats", Browser.Option(started, "cboDFDFileFormats", name) },
                    { Browser.FieldName(storage, "grdFileLocs"), "{\"s\":[\"" + location + "\"],\"f\":-1}" },
                });
                Assert.Contains("File distribution definition saved successfully.", saved.Body);
                var definition = Scalar("SELECT file_distribution_id FROM adm.File_distribution_definition WHERE file_distribution_name = @name", "@name", name).ToString();

                var results = Results(browser, run);
                var fids = browser.Callback(VisualisationTab, results.Item1, "cbpDistributionFids", "load", results.Item2);
                // The chosen definition as the browser posts it: its item, value and text.
                var chosen = new Dictionary<string, string>
                {
                    { "cboDistributionFids", Browser.Option(fids, "cboDistributionFids", name) }, { "cboDistributionFids$VI", definition }, { "cboDistributionFids$TI", name }
                };
                var distribute = browser.Callback(VisualisationTab, results.Item1, "cbkDistributeNow", "distribute", fids, chosen);

                Assert.Equal("0", RulesCompositionTests.Result(distribute));
                var worker = Workflow.CreateWorkflow(DDLService.GetDefaultConnectionString(), null).GetWorkers("Distribution", WorkState.Waiting).Single(w => w.Name == name);
                Assert.Equal(run.Views[1].ToString(), worker.GetMetadata("distribution_information", null).Attributes.Single(a => a.Name == "composition_view_id").Value.ToString());
                Assert.Equal("-2", RulesCompositionTests.Result(browser.Callback(VisualisationTab, results.Item1, "cbkDistributeNow", "distribute", fids, chosen)));
            }
            finally
            {
                Execute("DELETE FROM adm.workers WHERE worker_name IN (@name, @other) DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @name "
                    + "DELETE FROM adm.File_format WHERE file_format_id = @format DELETE FROM adm.File_location WHERE location_id = @location",
                    "@name", name, "@other", other, "@format", format, "@location", location);
                Directory.Delete(folder);
            }
        }

        /// <summary>Create on the manual exception popup of two result rows raises an exception and a work item for each.</summary>
        [Fact]
        public void ManualExceptionCreateMakesTheExceptionsAndTheirWorkItems()
        {
            var run = Composition();
            var description = "check isin " + run.Id;
            Execute("INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
            try
            {
                var browser = _site.SignIn();
                string popup = string.Format("popManualException.aspx?cvid={0}&rowIds={1}|{2}&colName=isin&val=&defPopupName=c_popManualException", run.Views[1], run.Buckets[0], run.Buckets[1]);
                var page = browser.Get(popup);

                var created = browser.Callback(popup, page, "cbHelper", "Create~1|descr~" + description + "|sev~3|ovw~");

                Assert.Equal("Exception created successfully.", RulesCompositionTests.Result(created));
                Assert.Equal(run.Buckets.Take(2).Select(b => b.ToString()), Values("SELECT CAST(e.source_row_id AS nvarchar(20)) FROM adm.exception_entry e "
                    + "JOIN adm.workitem w ON w.object_id = e.exception_entry_id AND w.context_id = 1 WHERE e.exception_message = @text AND e.composition_view_id = @view ORDER BY e.source_row_id",
                    "@text", description, "@view", run.Views[1]));
            }
            finally
            {
                Execute("DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
            }
        }

        /// <summary>
        /// In the browser: Override on the manual exception popup of a result row raises the row's exception and shows its
        /// override view, with the message that the exception was created.
        /// </summary>
        [Fact]
        public void OverrideOnTheManualExceptionPopupShowsTheOverrideOfTheRaisedExceptionInTheBrowser()
        {
            var run = Composition();
            var description = "override isin " + run.Id;
            Execute("INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
            try
            {
                using (var chromium = new Chromium(_site))
                {
                    chromium.SignIn();
                    chromium.Go(string.Format("popManualException.aspx?cvid={0}&rowIds={1}&colName=isin&val=&defPopupName=c_popManualException", run.Views[1], run.Buckets[2]));
                    chromium.Run("var s=document.querySelector('select');for(var i=0;i<s.options.length;i++)if(s.options[i].text=='Action Required')s.selectedIndex=i;"
                                 + "txtDescription.SetText(arguments[0]);document.querySelector('input[value=Override]').click();", description);
                    chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(errpopup.id).style.display=='';"));

                    Assert.StartsWith("Exception was created successfully.", (string)chromium.Run("return errmessage.GetText();"));
                    Assert.Equal(run.Name + "|" + description, chromium.Run("return document.querySelector('[id$=_txtCompName_I]').value+'|'+document.querySelector('[id$=_txtOvdInfoDescr_I]').value;"));
                }
            }
            finally
            {
                Execute("DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                Execute("DELETE FROM adm.workitem WHERE context_id = 1 AND object_id IN (SELECT exception_entry_id FROM adm.exception_entry WHERE exception_message = @text) "
                    + "DELETE FROM adm.exception_entry WHERE exception_message = @text", "@text", description);
            }
        }

        // The visualisation tab with the composition and its second run chosen, its columns all shown: the tab, the
        // fields that name the composition and the run, and the results.
        private static Tuple<Answer, Dictionary<string, string>, Answer> Results(Browser browser, Runs run)
        {
            var tab = browser.Get(VisualisationTab);
            var lookup = "{\"s\":[\"" + run.Id + "\"],\"f\":-1}";
            browser.Callback(VisualisationTab, tab, "cbpReloadVersions", "clear~1", new Dictionary<string, string> { { "glComposition$DDD_gv", lookup } });
            // Full names, which later callbacks post whatever their previous answer holds.
            var fields = new Dictionary<string, string>
            {
                { Browser.FieldName(tab, "glComposition$DDD_gv"), lookup }, { Browser.FieldName(tab, "grdCompositionVersions"), "{\"s\":[\"" + run.Views[1] + "\"],\"f\":-1}" }
            };
            var results = browser.Callback(VisualisationTab, tab, "contentCBP", "load~1", fields);
            if (!results.Body.Contains("gvwVisualisation_DXMainTable"))
            {
                // The first visit: the user moves every column to the chosen ones and shows the results.
                browser.Callback(VisualisationTab, tab, "contentCBP", "moveall~available", fields);
                results = browser.Callback(VisualisationTab, tab, "contentCBP", "view~View Results", fields);
            }
            Assert.Null(results.Failure);
            return Tuple.Create(tab, fields, results);
        }

        // The texts of the cells of each row of the grid, headers first.
        private static List<string[]> Rows(Answer answer, string grid)
        {
            var table = Regex.Match(answer.Body, "_" + grid + "_DXMainTable\".*?</table>", RegexOptions.Singleline).Value;
            table = Regex.Replace(table, "<script.*?</script>", string.Empty, RegexOptions.Singleline);
            return Regex.Matches(table, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => Regex.Matches(r.Groups[1].Value, "<t[dh][^>]*>(.*?)</t[dh]>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]+>", string.Empty)).Trim()).ToArray())
                .ToList();
        }

        private static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                return UiSiteFixture.Scalar(connection, sql, parameters);
            }
        }

        private static List<string> Values(string sql, params object[] parameters)
        {
            var values = new List<string>();
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = UiSiteFixture.Command(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    values.Add(reader.GetString(0));
                }
            }
            return values;
        }

        private static void Execute(string sql, params object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                UiSiteFixture.Execute(connection, sql, parameters);
            }
        }
    }
}
