/*
 * Permission matrix for processes and roles. A tree list of processes gets one checkbox column per
 * role, built at Page_Init from the role model. Each checkbox change posts
 * "ChkChg|process|role|state" to a callback panel, which checks the caller's right and toggles the
 * permission in the database. It then records history, rebinds and refocuses the changed process.
 * A role grid beside the tree raises a client refresh flag and records history after each edit,
 * and turns SQL key errors into readable messages.
 */
using System;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxClasses;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Framework.Membership;
using System.Linq;
using TALLENEX.GalveVo.UI.App_Classes.UiDataSetTableAdapters;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.History;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Checkbox state is rendered per request from each process row's GrantedRoles value.
    /// </summary>
    public class ctlProcessAdmin : BaseControl
    {
        protected ObjectDataSource ProcessObjDs;
        protected ObjectDataSource RoleObjDs;
        protected ASPxRoundPanel Rpnl;
        protected ASPxCallbackPanel CbPnl;
        protected ASPxTreeList Tl;
        protected ASPxGridView RoleGv;

        #region Private Attributes
        /// <summary>
        /// Set in Page_Load and used as the author of history records. It stays empty when the
        /// session has no user.
        /// </summary>
        private string _userName = "";

        #endregion

        #region Private Utilities
        /// <summary>
        /// grantedRoles is a comma-separated id list. For example, "1,3,7" with roleID 3 gives
        /// true, and with 13 gives false, because whole items are compared. grantedRoles must not
        /// be null, since ToString is called on it.
        /// </summary>
        private static bool IsRoleGranted(object grantedRoles, int roleID)
        {
            return Array.Exists(grantedRoles.ToString().Split(','), r => r == roleID.ToString());
        }

        /// <summary>
        /// Keeps the same process focused across a rebind.
        /// </summary>
        private void RefreshTree()
        {
            var parentKey = Tl.FocusedNode == null ? null : Tl.FocusedNode.Key;
            Tl.DataBind();
            if (parentKey != null)
                Tl.FindNodeByKeyValue(parentKey).Focus();
        }


        #endregion Private Utilities

        #region Events

        /// <summary>
        /// Role columns must exist before view state and data binding, so they are added at Init on
        /// every request.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            using (var context = new RoleModelContainer(SecurityHelper.GetRoleConnectionString()))
            {
                // All is used as a loop. The lambda always returns true, so every role gets a
                // column.
                context.Roles.AsEnumerable().All(r =>
                {
                    // The field name is the role id, which Tl_HtmlDataCellPrepared parses to
                    // recognise role columns. The caption is the role description.
                    Tl.Columns.Add(
                        new TreeListDataColumn(r.roleid.ToString(), r.rolesdesc)
                        {
                            Name = "R" + r.roleid,
                            AllowSort = DevExpress.Utils.DefaultBoolean.True
                        });
                    return true;
                });
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionCommon.UserName != null)
            {
                _userName = SessionCommon.UserName.ToString();
            }
        }


        /// <summary>
        /// The flag travels to the client as cpRefresh.
        /// </summary>
        private void SetRefreshFlag(ref ASPxGridView grid, bool flag)
        {
            if (grid.JSProperties.ContainsKey("cpRefresh"))
            {
                grid.JSProperties["cpRefresh"] = flag;
            }
            else
            {
                grid.JSProperties.Add("cpRefresh", flag);
            }
        }

        /// <summary>
        /// Replaces each role cell's content with a checkbox. Cells whose column has no name or a
        /// non-numeric field name are left alone.
        /// </summary>
        protected void Tl_HtmlDataCellPrepared(object sender, TreeListHtmlDataCellEventArgs e)
        {
            int roleID;
            if (string.IsNullOrEmpty(e.Column.Name) || !int.TryParse(e.Column.FieldName, out roleID))
                return;
            // Node keys must be integer process ids, or int.Parse throws.
            var processID = int.Parse(e.NodeKey);
            // The client script polls every 50 ms until the panel is free, so rapid clicks are
            // queued, not lost. It then sends, for example, "ChkChg|12|3|true".
            var chk = new ASPxCheckBox
                {
                    ClientSideEvents =
                        {
                            CheckedChanged =
                                string.Format(
                                    @"function(s,e) {{var v = s.GetChecked(); var f = function() {{ if (CbPnl.InCallback()) setTimeout(f, 50); else CbPnl.PerformCallback('ChkChg|{0}|{1}|' + v); }}; f();}}",
                                    processID, roleID)
                        },
                    Checked = IsRoleGranted(e.GetValue("GrantedRoles"), roleID)
                };
            e.Cell.HorizontalAlign = HorizontalAlign.Center;
            e.Cell.Controls.Add(chk);

        }

        /// <summary>
        /// Handles callbacks from the panel. Only "ChkChg" commands change anything; any other
        /// command returns before the tree is rebound.
        /// </summary>
        protected void Callback(object sender, CallbackEventArgsBase e)
        {
            var parentKey = Tl.FocusedNode == null ? null : Tl.FocusedNode.Key;
            var args = e.Parameter.Split('|');
            if (args[0] == "ChkChg")
            {
                // The right is checked before the arguments are parsed, so a user without it gets
                // an exception even for malformed input.
                ProcessPermission.ThrowIfNotAllowed("User.Create");

                int processID, roleId;
                bool isGranted;
                // A missing or non-numeric part ends the callback without a change or a rebind.
                // Fewer than four parts throws instead, because of the array indexing.
                if (!int.TryParse(args[1], out processID) || !int.TryParse(args[2], out roleId) || !bool.TryParse(args[3], out isGranted))
                    return;
                // Grants the role on the process when isGranted is true, and otherwise revokes it.
                new QueriesTableAdapter().TogglePermission(roleId, processID, isGranted);
                // Focus moves to the process just changed, replacing the previously focused node.
                parentKey = processID.ToString();

                this.UpdateHistory("ui_permission");
            }
            else
                return;

            // Rebinding reloads GrantedRoles, so the checkboxes show the stored state.
            Tl.DataBind();
            if (parentKey != null)
                Tl.FindNodeByKeyValue(parentKey).Focus();
        }

        /// <summary>
        /// A client-requested refresh rebinds while keeping focus.
        /// </summary>
        protected void Tl_CustomCallback(object sender, TreeListCustomCallbackEventArgs e)
        {
            RefreshTree();
        }

        /// <summary>
        /// Blocks editing by throwing when the user lacks the "User.Create" right.
        /// </summary>
        protected void RoleGv_StartRowEditing(object sender, ASPxStartRowEditingEventArgs e)
        {
            ProcessPermission.ThrowIfNotAllowed("User.Create");
        }

        /// <summary>
        /// The insert, update and delete handlers all set the refresh flag and record history for
        /// "ui_role".
        /// </summary>
        protected void RoleGv_RowUpdated(object sender, ASPxDataUpdatedEventArgs e)
        {
            var grid = sender as ASPxGridView;
            SetRefreshFlag(ref grid, true);
            this.UpdateHistory("ui_role");
        }

        protected void RoleGv_RowInserted(object sender, ASPxDataInsertedEventArgs e)
        {
            var grid = sender as ASPxGridView;
            SetRefreshFlag(ref grid, true);
            this.UpdateHistory("ui_role");
        }

        protected void RoleGv_RowDeleted(object sender, ASPxDataDeletedEventArgs e)
        {
            var grid = sender as ASPxGridView;
            SetRefreshFlag(ref grid, true);
            this.UpdateHistory("ui_role");
        }

        /// <summary>
        /// Translates two SQL Server errors from the role grid. Error 2627 is a unique-key
        /// violation and 547 is a constraint conflict. Any other error keeps its default text.
        /// </summary>
        protected void RoleGv_CustomErrorText(object sender, ASPxGridViewCustomErrorTextEventArgs e)
        {
            var sqlErr = e.Exception.InnerException as SqlException;
            if (sqlErr != null)
            {
                if (sqlErr.Number == 2627)
                    e.ErrorText = @"Another role with the same description already exists.";
                else if (sqlErr.Number == 547)
                    e.ErrorText = @"Some users are still assigned to this role.";
            }
        }

        #endregion Events

        /// <summary>
        /// Writes a history log record for the named adm table, with the current user as author,
        /// and saves that table's history under it.
        /// </summary>
        private void UpdateHistory(string tableName)
        {
            // Runs only when the adm schema contains the "ui_permission" entity, whichever
            // tableName was passed.
            if (SessionCommon.DdlManagerInstance.Schemas["adm"].Entities.Contains("ui_permission"))
            {
                var tableEntity = SessionCommon.DdlManagerInstance.Schemas["adm"].Entities[tableName];
                var historyEntity = tableEntity.HistoryEntity;

                long logRecordId = 0;
                if (historyEntity != null)
                {
                    // No history is written when the table has no history entity.
                    logRecordId = HistoryManager.CreateHistoryLogRecord(historyEntity.Schema, DateTime.Now, _userName);

                    var hs = new HistoryManager(tableEntity);
                    hs.SaveHistory(logRecordId, false);
                }
            }
        }
    }
}
