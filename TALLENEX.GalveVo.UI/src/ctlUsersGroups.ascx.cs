/*
 * An ASP.NET user control that shows users' group memberships and keeps a tree of groups. Choosing
 * a user in the combo box runs FillGrid, which queries the join of users, memberships and groups
 * and binds the result to the grid. Inserting a tree node gives the new group an ID one above the
 * current maximum. The tree is expanded on pre-render and when the third tab becomes active. Both
 * queries use the connection string read once in the constructor.
 */
using System;using System.Data;using System.Configuration;using System.Web;using System.Web.Security;using System.Web.UI;using System.Web.UI.WebControls;using System.Web.UI.WebControls.WebParts;using System.Web.UI.HtmlControls;using System.Data.SqlClient;using System.Diagnostics;using System.IO;using System.Collections;using System.Xml;namespace TALLENEX.GalveVo.UI{public partial class ctlUsersGroups : BaseControl{
#region db queries



#endregion
    /// <summary>
    /// Set once per instance and shared by FillGrid and the node-insert handler.
    /// </summary>
    readonly string ConnectionString;
    public ctlUsersGroups()
    {
        ConnectionString = TM.Framework.DDL.DDLService.GetDefaultConnectionString();
    }
    #region overwrites
    #region events
    #endregion
    protected void pagCtrlUsersAndGroups_ActiveTabChanged(object source, DevExpress.Web.ASPxTabControl.TabControlEventArgs e)
    {
        // Tab indexes are zero-based, so 2 is the third tab.
        if (this.pagCtrlUsersAndGroups.ActiveTabIndex == 2)
        {
            this.treeGroups.ExpandAll();
        }
    }
    protected void comUserId_SelectedIndexChanged(object sender, EventArgs e)
    {
        FillGrid();
    }
    private void FillGrid()
    {
        using (SqlConnection cn = new SqlConnection(ConnectionString)) {
            cn.Open();
            string query = "SELECT	UserGroupId, inGroup, [Group], Users.userId, fullName ";
            query += " FROM [UserGroup], Users, [Groups] ";
            query += "where	Users.userId = UserGroup.userId ";
            query += "and		UserGroup.GroupId = Groups.GroupId ";

            // Only the exact text "(All)" skips the filter; any other text, empty included, adds
            // the user condition.
            bool filterByUser = this.comUserId111.Text != "(All)";
            if (filterByUser)
            {
                query += "and Users.userId=@userId ";
            }
            query += "ORDER BY Users.userId ";

            SqlCommand cmd = new SqlCommand(query, cn);
            if (filterByUser)
            {
                // The value is sent as a parameter rather than joined into the SQL text.
                cmd.Parameters.AddWithValue("@userId", (object)this.comUserId111.Text ?? DBNull.Value);
            }

            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(ds, "UsersGroups");
            DataTable dTable = new DataTable();
            dTable = ds.Tables["UsersGroups"];
            // A data-bound control throws if both DataSourceID and DataSource are set, so the ID
            // is cleared first.
            grdUserGroup.DataSourceID = null;
            grdUserGroup.DataSource = null;
            grdUserGroup.DataSource = dTable;
            grdUserGroup.DataBind();
        }
    }
    protected void comUserId_TextChanged(object sender, EventArgs e)
    {

    }
    protected void comUserId_Unload(object sender, EventArgs e)
    {
    }
    protected void treeGroups_NodeInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
    {
        int intMax;
        using (SqlConnection cn = new SqlConnection(ConnectionString))
        {
            cn.Open();
            SqlCommand cmd = new SqlCommand("SELECT max(groupID) as maxVal from groups", cn);
            object maxVal = cmd.ExecuteScalar();
            // With no groups, MAX returns DBNull, so the count starts from 0 and the first ID is
            // 1; a maximum of 7 gives 8.
            intMax = maxVal is int ? (int)maxVal : 0;
            intMax++;
        }
        e.NewValues["GroupID"] = intMax;
    }
    #endregion
    #region main events
    protected void pagCtrlUsersAndGroups_TabClick(object source, DevExpress.Web.ASPxTabControl.TabControlCancelEventArgs e)
    {
    }
    protected void pagCtrlUsersAndGroups_ActiveTabChanging(
        object source, DevExpress.Web.ASPxTabControl.TabControlCancelEventArgs e)
    {
    }
    protected void pnlMain_PreRender(object sender, EventArgs e)
    {
        this.treeGroups.ExpandAll();
    }
    #endregion
    #region methods
    #endregion
}}
