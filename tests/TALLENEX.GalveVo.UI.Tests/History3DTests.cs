/*
 * Tests the history search tab against an ldm entity that each test makes through the site under a
 * unique label. Rows are written with DDLService and their history is saved with HistoryManager,
 * so the tab has saved versions to find. The first test drives the tab with server callbacks: it
 * chooses the schema, then the entity and a date range covering today, and reads option values
 * from the rendered HTML with OptionIndex. The second test does the same in headless Chromium,
 * then checks paging.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.History;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The history search (977, ctlViewHistory) over an ldm entity made through the site, with a row written through
    /// the entity's insert procedure and its history saved as the program saves it.
    /// </summary>
    [Collection("UI site")]
    public class History3DTests
    {
        private const string HistoryTab = "pagACInvest.aspx?tabid=977";

        private readonly UiSiteFixture _site;

        public History3DTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Choosing the ldm schema lists the entity; searching today's range shows the saved version of its row.
        /// </summary>
        [Fact]
        public void HistorySearchShowsTheSavedVersionOfAnEntityRow()
        {
            var browser = _site.SignIn();
            string label = "History entity " + Guid.NewGuid().ToString("N").Substring(0, 8);
            long entityId = TestModel.CreateLdmEntity(browser, label, "Issuer note");
            string value = "issued " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The entity and its field are looked up by their labels with spaces turned into
            // underscores, for example "Issuer note" becomes "Issuer_note".
            WriteRowWithHistory(label.Replace(' ', '_'), "Issuer_note", value);

            var page = browser.Get(HistoryTab);
            Assert.Null(page.Failure);
            // The combo posts an option's index, not its text, so the index of "ldm" is read from
            // the page and keyed by the combo's posted field name.
            var schema = new Dictionary<string, string> { { Browser.FieldName(page, "cboSchema"), OptionIndex(page.Body, "cboSchema", "ldm") } };
            var search = browser.Callback(HistoryTab, page, "SrchCbPnl", "schema", schema);
            Assert.Contains(label, search.Body);

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // The schema choice is copied in and posted again with the entity and dates. The times
            // 00:00 to 23:59 cover all of today, when the row was written.
            var fields = new Dictionary<string, string>(schema)
            {
                { Browser.FieldName(search, "EntCbo"), OptionIndex(search.Body, "EntCbo", label) },
                { Browser.FieldName(search, "FromDtEdit"), today }, { Browser.FieldName(search, "ToDtEdit"), today },
                { Browser.FieldName(search, "FromDtTime"), "00:00" }, { Browser.FieldName(search, "ToDtTime"), "23:59" },
            };
            var grid = browser.Callback(HistoryTab, page, "GvCbPnl", "cmd~select", search, fields);
            Assert.Null(grid.Failure);
            Assert.Contains(value, grid.Body);
            // The history log record is stamped with this user, so the name shows in the grid.
            Assert.Contains(_site.UserName, grid.Body);
        }

        /// <summary>
        /// In the browser: the search of an entity with eleven saved rows shows ten, and 20 in the page size list all.
        /// </summary>
        [Fact]
        public void PageSizeListShowsMoreHistoryRowsInTheBrowser()
        {
            string label = "Paged entity " + Guid.NewGuid().ToString("N").Substring(0, 8);
            TestModel.CreateLdmEntity(_site.SignIn(), label, "Issuer note");
            string value = "paged " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Eleven rows with one shared value: ten fill the first page and the eleventh appears
            // only with a larger page size.
            for (int i = 0; i < 11; i++)
            {
                WriteRowWithHistory(label.Replace(' ', '_'), "Issuer_note", value);
            }
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go(HistoryTab);
                // Scans the options from last to first, so the lowest matching index is chosen
                // last and wins. The change event then lets the page react as it would to a user.
                const string Choose = "var choose=function(s,t){s=document.querySelector('[id$=_'+s+'_I]');for(var i=s.options.length-1;i>=0;i--)if(s.options[i].text.trim()==t)s.selectedIndex=i;s.dispatchEvent(new Event('change'));};";
                chromium.Run(Choose + "choose('cboSchema','ldm');");
                // Choosing the schema fills the entity list asynchronously, so this waits until
                // the label is among its options.
                chromium.WaitFor(() => (bool)chromium.Run("var t=arguments[0];return Array.prototype.some.call(document.querySelector('[id$=_EntCbo_I]').options,function(o){return o.text.trim()==t;});", label));
                chromium.Run(Choose + "choose('EntCbo',arguments[0]);", label);
                // Waits for the search panel's callback to end before the dates are set and Apply
                // is clicked.
                chromium.WaitFor(() => !(bool)chromium.Run("return !!SrchCbPnl.inCallback;"));
                chromium.Run("document.querySelector('[id$=_FromDtEdit_I]').value=document.querySelector('[id$=_ToDtEdit_I]').value=arguments[0];document.querySelector('input[value=Apply]').click();",
                    DateTime.Today.ToString("yyyy-MM-dd"));
                // Counts the grid rows whose text contains the shared value.
                string rows = "var t=arguments[0];return Array.prototype.filter.call(document.getElementById(Gv.id).querySelectorAll('tr'),function(r){return r.innerText.indexOf(t)>=0;}).length;";
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run(rows, value)) == 10);

                // Picks 20 in the grid panel's page size list. With eleven rows, every one then
                // fits on a single page.
                chromium.Run("var s=document.getElementById(GvCbPnl.id).querySelector('select');s.value='20';s.dispatchEvent(new Event('change'));");
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run(rows, value)) == 11);
            }
        }

        /// <summary>
        /// Writes one row through the entity's insert procedure and saves its history as the program does (a history
        /// log record, then the history entity's save procedure).
        /// </summary>
        private void WriteRowWithHistory(string entityName, string field, string value)
        {
            var ddl = new DDLService(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString);
            var entity = ddl.Schemas["ldm"].Entities[entityName];
            var row = entity.ToDataTable().NewRow();
            // The primary key takes the next identifier, and only the given field is filled.
            row[entity.PrimaryKeyAttributes[0].Name] = entity.DDLObjectManager.GetNextIdentifier();
            row[field] = value;
            entity.Schema.Repository.ExecuteStatement(new InsertStatementExpression(entity, row));
            // The log record must exist first, because its id ties the saved history version to
            // this user and time.
            long logId = HistoryManager.CreateHistoryLogRecord(entity.HistoryEntity.Schema, DateTime.Now, _site.UserName);
            new HistoryManager(entity).SaveHistory(logId, false);
        }

        /// <summary>The index of the first option of a rendered combo box whose text is the given one.</summary>
        private static string OptionIndex(string body, string id, string text)
        {
            // Singleline lets the lazy group span lines and stop at the first closing select tag
            // after the combo's name.
            var select = Regex.Match(body, "<select[^>]*name=\"[^\"]*" + Regex.Escape(id) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            Assert.True(select.Success, id + " is not on the page");
            // Option values may be negative integers. The surrounding whitespace is kept out of
            // the captured text.
            var options = Regex.Matches(select.Groups[1].Value, "<option value=\"(-?\\d+)\"[^>]*>\\s*([^<]*?)\\s*</option>");
            foreach (Match option in options)
            {
                // Decodes entities so that, for example, &amp; in the markup compares equal to &
                // in the given text.
                if (System.Net.WebUtility.HtmlDecode(option.Groups[2].Value) == text)
                    return option.Groups[1].Value;
            }
            throw new Xunit.Sdk.XunitException(text + " is not an option of " + id + ": " + select.Groups[1].Value);
        }
    }
}
