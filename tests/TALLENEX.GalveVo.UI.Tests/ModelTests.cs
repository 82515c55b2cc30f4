using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The model screens: the data model (ldm schema), lookups and tags.</summary>
    [Collection("UI site")]
    public class ModelTests
    {
        private readonly UiSiteFixture _site;

        public ModelTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void AttributeFinderShowsTheLdmSchemaAsItsRoot()
        {
            const int tab = 99140;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    Execute(connection, "INSERT INTO adm.ui_tab_control (tabid, control, tab_pos, control_order) VALUES (@tab, '~/UserControls/ctlAttributeFinder.ascx', 'Main', 0)", "@tab", tab);
                    var page = _site.SignIn().Get("pagACInvest.aspx?tabid=" + tab);

                    Assert.Null(page.Failure);
                    Assert.Matches(new Regex("treLDM_DXMainTable.*</a> ldm</td>", RegexOptions.Singleline), page.Body);
                }
                finally
                {
                    Execute(connection, "DELETE FROM adm.ui_tab_control WHERE tabid = @tab", "@tab", tab);
                }
            }
        }

        [Fact]
        public void LookupAdminAddsALookupToTheLdmSchema()
        {
            const string path = "pagACInvest.aspx?tabid=1100";
            var name = "Lookup " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    // "Lookup.Create" is granted to the administrators (role 1).
                    Execute(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    Assert.Null(page.Failure);

                    var form = browser.Callback(path, page, "Gv", "ADDNEW");
                    var saved = browser.Callback(path, page, "Gv", "UPDATE", form, new Dictionary<string, string> { { "DXEditor1", name } });

                    Assert.Contains(name, saved.Body);
                    Assert.Equal(1, Scalar(connection, "SELECT COUNT(*) FROM mdm.[_attribute_lookup] l INNER JOIN mdm.[_schema] s ON s.schema_id = l.schema_Id "
                                                     + "WHERE l.lookupName = @name AND s.schema_name = 'ldm'", "@name", name));
                }
                finally
                {
                    Execute(connection, "DELETE FROM mdm.[_object] WHERE object_id IN (SELECT attributeLookupId FROM mdm.[_attribute_lookup] WHERE lookupName = @name)", "@name", name);
                    Execute(connection, "DELETE FROM mdm.[_attribute_lookup] WHERE lookupName = @name", "@name", name);
                    Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                }
            }
        }

        private static void Execute(SqlConnection connection, string sql, string parameter, object value)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue(parameter, value);
                command.ExecuteNonQuery();
            }
        }

        private static int Scalar(SqlConnection connection, string sql, string parameter, object value)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue(parameter, value);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
