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
            WriteRowWithHistory(label.Replace(' ', '_'), "Issuer_note", value);

            var page = browser.Get(HistoryTab);
            Assert.Null(page.Failure);
            var schema = new Dictionary<string, string> { { Browser.FieldName(page, "cboSchema"), OptionIndex(page.Body, "cboSchema", "ldm") } };
            var search = browser.Callback(HistoryTab, page, "SrchCbPnl", "schema", schema);
            Assert.Contains(label, search.Body);

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            var fields = new Dictionary<string, string>(schema)
            {
                { Browser.FieldName(search, "EntCbo"), OptionIndex(search.Body, "EntCbo", label) },
                { Browser.FieldName(search, "FromDtEdit"), today }, { Browser.FieldName(search, "ToDtEdit"), today },
                { Browser.FieldName(search, "FromDtTime"), "00:00" }, { Browser.FieldName(search, "ToDtTime"), "23:59" },
            };
            var grid = browser.Callback(HistoryTab, page, "GvCbPnl", "cmd~select", search, fields);
            Assert.Null(grid.Failure);
            Assert.Contains(value, grid.Body);
            Assert.Contains(_site.UserName, grid.Body);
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
            row[entity.PrimaryKeyAttributes[0].Name] = entity.DDLObjectManager.GetNextIdentifier();
            row[field] = value;
            entity.Schema.Repository.ExecuteStatement(new InsertStatementExpression(entity, row));
            long logId = HistoryManager.CreateHistoryLogRecord(entity.HistoryEntity.Schema, DateTime.Now, _site.UserName);
            new HistoryManager(entity).SaveHistory(logId, false);
        }

        /// <summary>The index of the first option of a rendered combo box whose text is the given one.</summary>
        private static string OptionIndex(string body, string id, string text)
        {
            var select = Regex.Match(body, "<select[^>]*name=\"[^\"]*" + Regex.Escape(id) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            Assert.True(select.Success, id + " is not on the page");
            var options = Regex.Matches(select.Groups[1].Value, "<option value=\"(-?\\d+)\"[^>]*>\\s*([^<]*?)\\s*</option>");
            foreach (Match option in options)
            {
                if (System.Net.WebUtility.HtmlDecode(option.Groups[2].Value) == text)
                    return option.Groups[1].Value;
            }
            throw new Xunit.Sdk.XunitException(text + " is not an option of " + id + ": " + select.Groups[1].Value);
        }
    }
}
