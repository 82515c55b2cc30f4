/*
 * Drives the security request tab for two vendors by sending the same posts and callbacks a
 * browser would. Each test signs in and saves an FTP connection through the connections popup,
 * keeping its id. It then chooses the vendor and starts a new template with Vendor, whose returned
 * field set must travel with every later callback on that page. Callbacks that add the vendor's
 * lists create rows named after the test's unique name, and Id reads their ids back from the
 * database so the save can post them as combo box values. SaveItems then selects the saved
 * template, enters items row by row into the request grid, saves, reloads and returns the page
 * whose body the test matches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// Security data requests (tab 810, cltSecurityRequestForm): a vendor's request template is designed and saved, then
    /// its request items are entered and saved through the dreq data model (26_dreq.sql), and listed again.
    /// </summary>
    [Collection("UI site")]
    public class SecurityRequestTests
    {
        /// <summary>
        /// Every callback in these tests is posted to this path, and Browser.FieldName resolves
        /// field names from the page answer read from it.
        /// </summary>
        private const string Tab = "pagACInvest.aspx?tabid=810";

        /// <summary>
        /// Shared by the UI site collection; each test gets its own signed-in Browser from it.
        /// </summary>
        private readonly UiSiteFixture _site;

        public SecurityRequestTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void BloombergRequestIsSavedAndListedWithItsSecurities()
        {
            var browser = _site.SignIn();
            // The prefix plus the first 8 hex digits of a new Guid gives an 11-character name that
            // rows from other runs cannot match; Id takes MAX(id) by this name.
            var name = "bbg" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string connection = Connection(browser, name);
            Answer page, designed;
            // page is the tab as first loaded and designed is the new-template answer; the
            // returned vendor dictionary holds the vendor box field, which every callback below
            // repeats.
            var vendor = Vendor(browser, "Bloomberg", out page, out designed);

            // The reply file this callback adds is only checked for success; its id is read later
            // from the database, not from this answer.
            Assert.Null(browser.Callback(Tab, page, Browser.FieldName(designed, "cbpReplyFile"), "addreplyfile~" + name, designed, vendor).Failure);
            // The program callback's answer carries the options for program, reply file and
            // connection, so Save posts after it and Option reads the option values from it.
            var design = browser.Callback(Tab, page, Browser.FieldName(designed, "cbpProgram"), "addprogram~" + name, designed, vendor);
            // Each combo box is posted twice: once with its displayed option value, and once under
            // the $VI suffix with the row id.
            var template = Save(browser, page, design, new Dictionary<string, string>(vendor)
            {
                { Browser.FieldName(page, "txtName"), name }, { "txtBloombergSecId", "Sec id" }, { "txtBloombergSecurity", "Security" }, { "txtBloombergYellowKey", "Yellow key" },
                { "cboProgram", Browser.Option(design, "cboProgram", name) }, { "cboProgram$VI", Id("adm.security_request_form_program", "name", name) },
                { "cboReplyFile", Browser.Option(design, "cboReplyFile", name) }, { "cboReplyFile$VI", Id("adm.security_request_form_replyfile", "name", name) },
                { "cboConnection", Browser.Option(design, "cboConnection", name) }, { "cboConnection$VI", connection },
            });

            // Each item array is matched to columns by position: for the first item, DXEditor1
            // gets ISIN, DXEditor2 the code and DXEditor3 Equity.
            var listed = SaveItems(browser, page, vendor, template, new[] { "1", "2", "3" },
                new[] { "ISIN", "US0378331005", "Equity" }, new[] { "ISIN", "GB0002634946", "Equity" });

            // [\s\S]* lets the match span lines, so the pattern only asks that the column heading
            // and then both entered codes appear in this order in the reloaded request.
            Assert.Matches(">\\s*Sec id\\s*<[\\s\\S]*>\\s*US0378331005\\s*<[\\s\\S]*>\\s*GB0002634946\\s*<", listed.Body);
        }

        [Fact]
        public void ReutersRequestIsSavedAndListedWithItsInstruments()
        {
            var browser = _site.SignIn();
            var name = "rtr" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string connection = Connection(browser, name);
            Answer page, designed;
            var vendor = Vendor(browser, "Reuters", out page, out designed);

            // Save posts after the input-list answer, so the input list action, input list and
            // connection options are read from it; report template and schedule options come from
            // the report answer.
            var lists = browser.Callback(Tab, page, Browser.FieldName(designed, "cbpInputItemsList"), "addinputitem~" + name, designed, vendor);
            // The schedule callback is only checked for success; the schedule option is read later
            // from the report template answer.
            Assert.Null(browser.Callback(Tab, page, Browser.FieldName(designed, "cbpScheduleList"), "addSchedule~" + name, designed, vendor).Failure);
            var reports = browser.Callback(Tab, page, Browser.FieldName(designed, "cbpReportTemplate"), "addreport~" + name, designed, vendor);
            var template = Save(browser, page, lists, new Dictionary<string, string>(vendor)
            {
                { Browser.FieldName(page, "txtName"), name }, { "txtReutersIdType", "Id type" }, { "txtReutersIdentifier", "Identifier" }, { "txtReutersExchange", "Exchange" },
                { "txtReutersDescription", "Description" }, { "txtReutersUDI", "User id" },
                { "chkReutersShowId", "on" }, { "chkReutersShowSecurity", "on" }, { "chkReutersShowExchange", "on" }, { "chkReutersShowDescription", "on" }, { "chkReutersUDI", "on" },
                { "cboInputListAction", Browser.Option(lists, "cboInputListAction", "Append") },
                { "cboInputItemsList", Browser.Option(lists, "cboInputItemsList", name) }, { "cboInputItemsList$VI", Id("adm.security_request_reuters_input_list", "description", name) },
                { "cboReutersConnection", Browser.Option(lists, "cboReutersConnection", name) }, { "cboReutersConnection$VI", connection },
                { "cboReportTemplates", Browser.Option(reports, "cboReportTemplates", name) }, { "cboReportTemplates$VI", Id("adm.security_request_reuters_report_template", "description", name) },
                { "cboScheduleList", Browser.Option(reports, "cboScheduleList", name) }, { "cboScheduleList$VI", Id("adm.security_request_reuters_schedule", "description", name) },
            });

            // Column 3 is skipped, so the five values of each item go to editors 1, 2, 4, 5 and 6
            // in order; for example, the third value of each item lands in DXEditor4.
            var listed = SaveItems(browser, page, vendor, template, new[] { "1", "2", "4", "5", "6" },
                new[] { "RIC", "VOD.L", "LSE", "Vodafone", "u1" }, new[] { "RIC", "IBM.N", "NYSE", "IBM", "u2" });

            // The exchange must sit in the cell right after the first code's cell, which checks
            // that values land in adjacent cells despite the skipped column.
            Assert.Matches(">\\s*Exchange\\s*<[\\s\\S]*>\\s*VOD.L\\s*<\\s*/td>\\s*<td[^>]*>\\s*LSE\\s*<[\\s\\S]*>\\s*IBM.N\\s*<", listed.Body);
        }

        // An active FTP connection saved in the connections popup, as the user adds one: its id.
        private static string Connection(Browser browser, string name)
        {
            // The save callback below posts against this loaded popup page as its base answer.
            var page = browser.Get("popMaintainConnections.aspx");
            var saved = browser.Callback("popMaintainConnections.aspx", page, "cbkSave", "save", new Dictionary<string, string>
            {
                { "txtPopConnName", name }, { "txtPopAccount", "feed" }, { "txtPopPwd", "secret" }, { "txtPopHost", "ftp.example.org" },
                { "txtPopHostPort", "21" }, { "txtPopDir", "/outgoing" }, { "chkPopActive", "on" },
            });
            // The save answers with two numbers joined by a bar, such as 0|42, where the second is
            // the new id; any other body leaves the group empty, and the assert fails and shows
            // the body.
            var id = Regex.Match(saved.Body, "^\\d+\\|(\\d+)$").Groups[1].Value;
            Assert.True(id.Length > 0, saved.Body);
            return id;
        }

        // Opens the tab, chooses the vendor (its box calls back the template list) and starts a new template: the answer
        // that shows the vendor's design panel.
        private static Dictionary<string, string> Vendor(Browser browser, string vendor, out Answer page, out Answer designed)
        {
            page = browser.Get(Tab);
            // named in full, so that callbacks continuing from an answer without the box post it too
            var fields = new Dictionary<string, string> { { Browser.FieldName(page, "cbxSchema"), Browser.Option(page, "cbxSchema", vendor) } };
            // Only success is checked here, and the answer is not kept.
            Assert.Null(browser.Callback(Tab, page, "cbpReloadFormTemplates", "clear~1", fields).Failure);
            // The new-template answer is passed out as designed; it carries the design panel whose
            // field names the add callbacks resolve.
            designed = browser.Callback(Tab, page, "cbpContent", "newtemplate~1", fields);
            Assert.Null(designed.Failure);
            return fields;
        }

        // Saves the template as designed in the vendor panel's last answer: its id.
        private static string Save(Browser browser, Answer page, Answer panel, Dictionary<string, string> design)
        {
            // Posting after the panel answer, with design merged in, lets the save see the combo
            // options the add callbacks created; the body has the same number|id form as a
            // connection save.
            var saved = browser.Callback(Tab, page, "cbkSave", "save~1", panel, design);
            var id = Regex.Match(saved.Body, "^\\d+\\|(\\d+)$").Groups[1].Value;
            Assert.True(id.Length > 0, saved.Body);
            return id;
        }

        // Selects the template, opens its request, enters the items in the request grid's editors (by column) and saves
        // the request; then opens it again: that answer.
        private static Answer SaveItems(Browser browser, Answer page, Dictionary<string, string> vendor, string template, string[] columns, params string[][] items)
        {
            // the template list keeps the template selected, as the page does after the selecting callback
            vendor = new Dictionary<string, string>(vendor) { { Browser.FieldName(page, "grdFormTemplates"), "{\"s\":[\"" + template + "\"],\"f\":-1}" } };
            // Select then load mirrors a row click: the template is selected in the main panel,
            // and that answer is the base for loading the request form.
            var selected = browser.Callback(Tab, page, "cbpMain", "select~" + template + "|load~1", vendor);
            var request = browser.Callback(Tab, page, "cbpContent", "loadtemplateAndrequestform~1", selected, vendor);
            // The grid's full field name is taken from the request answer, because every grid
            // callback below is addressed to it.
            var grid = Browser.FieldName(request, "grdRequestedItems");
            foreach (var item in items)
            {
                // ADDNEW opens an empty edit row, and UPDATE is posted after this editing answer.
                var editing = browser.Callback(Tab, page, grid, "ADDNEW", request, vendor);
                // A fresh copy for each item keeps one item's editor values out of the next post.
                var values = new Dictionary<string, string>(vendor);
                for (var i = 0; i < columns.Length; i++)
                {
                    // Editor names are DXEditor plus the column index; for example, column 4 gives
                    // DXEditor4.
                    values["DXEditor" + columns[i]] = item[i];
                }
                // The answer after UPDATE becomes the base for the next ADDNEW and for the final
                // save, so rows accumulate in one request.
                request = browser.Callback(Tab, page, grid, "UPDATE", editing, values);
                Assert.Null(request.Failure);
            }
            // A successful save ends its body with a bar followed by the template's own id.
            Assert.EndsWith("|" + template, browser.Callback(Tab, page, "cbkSave", "save~1", request, vendor).Body);

            // The request is reloaded with a fresh select and load pair, so the returned body
            // shows what was stored rather than the grid's edit state.
            selected = browser.Callback(Tab, page, "cbpMain", "select~" + template + "|load~1", vendor);
            return browser.Callback(Tab, page, "cbpContent", "loadtemplateAndrequestform~1", selected, vendor);
        }

        /// <summary>
        /// Returns, as a string (the form the $VI fields post), the id of the newest row in table
        /// whose column equals name.
        /// </summary>
        private static string Id(string table, string column, string name)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                return Convert.ToString(UiSiteFixture.Scalar(connection, "SELECT MAX(id) FROM " + table + " WHERE " + column + " = @name", "@name", name));
            }
        }
    }
}
