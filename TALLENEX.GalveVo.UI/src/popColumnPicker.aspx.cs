/*
 * Lets the user pick columns of one entity for the composition rule held in session. The first GET
 * copies the query string into hdnControl and binds grdColumnPicker to the entity's columns. It
 * then preselects the rows that match the rule's calculated or expression columns, loading and
 * caching the rule when the session has none. cbkUseColumns writes the selection into the rule and
 * returns "0", or returns "-1" and restores the previous columns when a column would appear twice.
 * cbpMain handles select-all and clear-all, and changing the grid page drops the selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxEditors;

using System.Data.SqlClient;


using TALLENEX.GalveVo.Distribution.Helpers;

namespace TALLENEX.GalveVo.UI
{
    public partial class popColumnPicker : BasePage
    {




        /// <summary>
        /// Used only when no rule is cached in session, to load the rule by its alternate id.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();


        #region Events

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Setup runs only when focusid is given; cvid is optional, and without it
                // CompViewId stays unset, so the later Convert.ToInt32 reads it as 0.
                if (Request.QueryString["focusid"] != null)
                {
                    if (Request.QueryString["cvid"] != null)
                    {
                        hdnControl.Set("CompViewId", Request.QueryString["cvid"]);
                    }

                    hdnControl.Set("focusid", Request.QueryString["focusid"]);
                    hdnControl.Set("focustext", Request.QueryString["focustext"]);
                    hdnControl.Set("defaultdatasource", Request.QueryString["defaultdatasource"]);
                    hdnControl.Set("objecttype", Convert.ToInt32(ObjectViewType.Entity));
                    // The data source's select parameter is the entity id, so the grid binds to
                    // that entity's columns.
                    dsColumns.SelectParameters["selEntityId"].DefaultValue = Request.QueryString["focusid"];
                    grdColumnPicker.DataBind();

                    CompositionRule cr = null;
                    if (SessionCommon.CompositionRule != null)
                    {
                        cr = SessionCommon.CompositionRule;
                    }
                    else
                    {
                        LogicEngineAdmin leAdmin = new LogicEngineAdmin(ConnectionString);



                        int compViewId = Convert.ToInt32(hdnControl.Get("CompViewId"));

                        cr = new CompositionRule(leAdmin.GetRuleByAlternateId(compViewId));
                        SessionCommon.CompositionRule = cr;
                    }


                    // Preselect pass: for each visible row, every calculated or expression column
                    // of the rule is compared with the row's ObjectFullName, ignoring case.
                    for (int i = 0; i < grdColumnPicker.VisibleRowCount; i++)
                    {
                        List<CompositionRuleColumn> calcFullColumnList =
                        (from a in cr.Columns
                         where a.ColumnRuleEntry.Type == ParameterType.Calculated || a.ColumnRuleEntry.Type == ParameterType.Expression
                         select a).ToList();
                        foreach (CompositionRuleColumn crc in calcFullColumnList)
                        {
                            if (grdColumnPicker.GetRowValues(i, "ObjectFullName") != null)
                            {
                                string[] splittedColumnName = crc.ColumnRuleEntry.Text.ToString().Split('.');
                                // Drops the second dot-separated part of the entry text, so
                                // "A.B.C.D" becomes "A.C.D"; the text needs at least four parts,
                                // or the indexing throws.
                                string objectFullName = splittedColumnName[0] + "." + splittedColumnName[2] + "." + splittedColumnName[3];

                                if (grdColumnPicker.GetRowValues(i, "ObjectFullName").ToString().ToLower() == objectFullName.ToLower())
                                {
                                    grdColumnPicker.Selection.SelectRow(i);
                                }
                            }
                        }

                    }
                }
            }
        }

        protected void cbkUseColumns_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            // "0" is the success result unless duplicates are found below.
            e.Result = "0";
            lblMessage.Text = "";

            CompositionRule cr = null;
            CompositionRuleManager CompRuleManager = new CompositionRuleManager();

            if (SessionCommon.CompositionRule != null)
            {
                cr = SessionCommon.CompositionRule;
            }
            else
            {
                int compViewId = Convert.ToInt32(hdnControl.Get("CompViewId"));


                cr = CompRuleManager.GetCompositionRule(compViewId);
                SessionCommon.CompositionRule = cr;
            }

            // focusid was stored on the first load; the entity is read by that id from the
            // session's DDL manager.
            var ddlEntity = SessionCommon.DdlManagerInstance.Get<Entity>(Convert.ToInt64(hdnControl.Get("focusid")));

            // Only an entity with a Source schema type sets the rule's Store to its schema name,
            // and that name is added to DataSources no more than once.
            if (ddlEntity.SchemaTypes.FirstOrDefault(st => st.SchemaTypeID == SchemaTypeEnum.Source) != null)
            {
                cr.Store = ddlEntity.Schema.SchemaName;
                if (!cr.DataSources.Contains(ddlEntity.Schema.SchemaName))
                {
                    cr.DataSources.Add(ddlEntity.Schema.SchemaName);
                }
            }

            // Convert.ToInt32 throws OverflowException for an EntityID outside the Int32 range.
            cr.Focus = Convert.ToInt32(ddlEntity.EntityID);
            cr.FocusAttributeGroup = 0;

            grdColumnPicker.DataBind();

            // The field order fixes the array indexes read below: 0 id, 1 name, 2 label, 3 full
            // name, 4 full label.
            List<object> selectedFieldValues = grdColumnPicker.GetSelectedFieldValues(new string[] { "ObjectId", "ObjectName", "ObjectLabel", "ObjectFullName", "ObjectFullLabel" });

            List<MetadataObjectView> selectedObjects = (from object g in selectedFieldValues
                                                        select new MetadataObjectView
                                                        {
                                                            ObjectId = Convert.ToInt32(((object[])g)[0]),
                                                            ObjectName = ((object[])g)[1].ToString(),
                                                            ObjectLabel = ((object[])g)[2].ToString(),
                                                            ObjectFullName = ((object[])g)[3].ToString(),
                                                            ObjectFullLabel = ((object[])g)[4].ToString(),
                                                            ObjectType = ObjectViewType.Column
                                                        }).ToList();


            // ToList takes a separate list of the current columns, so they can be put back if
            // GetRuleEntry introduces duplicates.
            List<CompositionRuleColumn> previousColumns = cr.Columns.ToList();

            CompositionHelper.GetRuleEntry(cr, selectedObjects, hdnControl.Get("defaultdatasource").ToString(), CompRuleManager);

            // Groups the columns by ColumnRuleEntry equality; a group with two or more members
            // means the same entry is in the rule twice, for example when a column the rule
            // already held is chosen again.
            var grouplist = cr.Columns.GroupBy(col => col.ColumnRuleEntry).Select(g => new { Key = g.Key, Count = g.Count() }).OrderByDescending(x => x.Count);

            if (grouplist.Any(c => c.Count > 1))
            {
                cr.Columns.Clear();
                foreach (CompositionRuleColumn previousColumn in previousColumns)
                {
                    cr.Columns.Add(previousColumn);
                }
                e.Result = "-1";
                return;
            }


            // The rule is stored back only when no duplicate was found.
            SessionCommon.CompositionRule = cr;

        }

        protected void cbpMain_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            // Only the presence of the selectall or clearall key matters; their values are
            // ignored.
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);
            if (parameters.ContainsKey("selectall"))
            {



                grdColumnPicker.Selection.SelectAll();




            }
            else if (parameters.ContainsKey("clearall"))
            {
                CompositionRule compositionRule = null;

                compositionRule = SessionCommon.CompositionRule;
                if (compositionRule != null)
                {
                    // Clear-all also empties the session rule's columns, not only the grid
                    // selection.
                    compositionRule.Columns.Clear();
                }

                grdColumnPicker.Selection.UnselectAll();
            }
        }

        /// <summary>
        /// Moving to another page discards every selected row, so only rows selected on the current
        /// page reach cbkUseColumns.
        /// </summary>
        protected void grdColumnPicker_PageIndexChanged(object sender, EventArgs e)
        {
            grdColumnPicker.Selection.UnselectAll();
        }

        #endregion
    }
}
