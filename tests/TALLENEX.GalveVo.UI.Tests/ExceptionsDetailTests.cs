using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The override detail of a work item with its state toolbar, and the manual exceptions raised for rows of a
    /// composition's results. The composition is saved with its data model (the cdm entity, its history and latest
    /// view) as the composition manager saves it, and a run's view and row are written as a run writes them.
    /// </summary>
    [Collection("UI site")]
    public class ExceptionsDetailTests
    {
        private readonly UiSiteFixture _site;

        public ExceptionsDetailTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The manual exception popup for one selected row of a composition run shows the row's composition (its entity)
        /// and source row id.
        /// </summary>
        [Fact]
        public void ManualExceptionPopupShowsTheSelectedRow()
        {
            using (var composition = new Composition())
            {
                string path = string.Format("popManualException.aspx?cvid={0}&rowIds=7&colName=Price&val=12.5&defPopupName=c_popManualException", composition.ViewId);
                var browser = _site.SignIn();
                var page = browser.Get(path);

                Assert.Null(page.Failure);
                Assert.Contains("value=\"" + composition.Name + "\"", page.Body);

                Assert.Contains("value=\"7\"", page.Body);
            }
        }

        /// <summary>A composition saved with its data model, with an active view and one row (source row 7, price 12.5).</summary>
        private sealed class Composition : IDisposable
        {
            private readonly CompositionRuleManager _manager = new CompositionRuleManager();

            public Composition()
            {
                Name = "Exc" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Rule = new CompositionRule(Name) { Focus = 1, Store = "vendorA" };
                Rule.DataSources.Add("vendorA");
                Rule.Columns.Add(new CompositionRuleColumn { Name = "Price", CompositionAttributeName = "price", AttributeLabel = "price", ColumnOrder = 1, IsPartOfRecordName = true, ColumnRuleEntry = new RuleEntry(ParameterType.Attribute, "ldm.vendorA.bond.price") });
                Id = _manager.SaveComposition(Rule, "uitest", false);
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    ViewId = Convert.ToInt64(Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                        + "INSERT INTO adm.composition_view (composition_view_id, composition_id, create_date, active, note, composition_version_id) VALUES (@id, @composition, getdate(), 1, 'run', @version) "
                        + "INSERT INTO adm.composition_view_description (composition_view_description_id, composition_view_id, column_name, composition_attribute_name, column_order) VALUES (@id, @id, 'Price', 'price', 1) "
                        + "SELECT @id", "@composition", Id, "@version", Rule.RuleVersionId));
                    Execute(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                        + "INSERT INTO [cdm].[" + Name + "] ([TALLENEX ID], source_row_id, composition_view_id, row_hash, price) VALUES (@id, 7, @view, '', '12.5')", "@view", ViewId);
                }
            }

            public string Name { get; }

            public CompositionRule Rule { get; }

            public int Id { get; }

            public long ViewId { get; }

            public void Dispose()
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    Execute(connection, "DELETE FROM adm.composition_view_description WHERE composition_view_id = @id DELETE FROM adm.composition_view WHERE composition_view_id = @id", "@id", ViewId);
                }
                _manager.DeleteComposition(Id);
            }
        }

        private static void Execute(SqlConnection connection, string sql, params object[] parameters)
        {
            using (var command = UiSiteFixture.Command(connection, sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        private static object Scalar(SqlConnection connection, string sql, params object[] parameters)
        {
            using (var command = UiSiteFixture.Command(connection, sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }
    }
}
