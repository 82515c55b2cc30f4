/*
 * Code-behind for a control that maps vendor lookup values to system lookup values. The master
 * grid Gv lists the lookups of the schema chosen in SchCbo. Each expanded detail row holds a
 * callback panel ValCbPnl with a combo SysLupCbo of system lookups (SysLupObjDs) and a grid ValGv
 * of vendor values and their mappings (LupValObjDs), whose system values come from SysLupValObjDs.
 * Session keys carry state between requests: the visible index of the expanded master row, the
 * chosen system lookup id, and the vendor value being edited. PrepareDetailGrid reapplies the
 * detail grid's binding on every load, and ValCbPnl_Callback handles the choose, assign and
 * delete-mapping commands. Once a vendor lookup already has a system lookup, the combo shows it as
 * read-only on a gray background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Web.Core;
using DevExpress.Web.ASPxCallback;
using TALLENEX.GalveVo.Distribution.Helpers;
using System.Web.UI.WebControls;
using TALLENEX.TM.Framework.DDL;
using System.Drawing;
using TALLENEX.TM.Framework.Metadata.Repository;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxUploadControl;
using System.Data.Linq;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlLookupMapping : BaseControl
    {
        private long? CurrentVisibleIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Set by LoadSystemLUList to the most recently bound system lookup combo.
        /// </summary>
        private ASPxComboBox SystemAttributeLookupComboBox
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the id parsed from a SysLookupSelected callback, or null when that text is not a
        /// number.
        /// </summary>
        private long? SelectedSystemAttributeLookupId
        {
            get;
            set;
        }

        /// <summary>
        /// Binding in Page_Init fills the combo before Page_Load tries to select a default item.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            if (SchCbo.Items.Count == 0)
            {
                SchCbo.DataBind();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SchCbo.SelectedItem == null)
            {
                // With nothing selected, the first schema becomes the default.
                SchCbo.SelectedIndex = 0;
            }

            // Runs on every request so the expanded detail grid gets its data source and key field
            // again before any callback or grid event uses it.
            PrepareDetailGrid(Gv);
        }

        protected void CbPnl_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (!String.IsNullOrEmpty(e.Parameter))
            {
                Dictionary<string, string> callbackParams = CallbackHelper.GetParameters(e.Parameter);

                if (callbackParams.ContainsKey("SchemaSelected"))
                {
                    // The value is used only if the combo has such an item, and only then is it
                    // stored in Session. The grid is rebound and collapsed either way.
                    if (SchCbo.Items.FindByValue(callbackParams["SchemaSelected"]) != null)
                    {
                        SchCbo.SelectedItem = SchCbo.Items.FindByValue(callbackParams["SchemaSelected"]);
                        Session["LookupMapping.SelectedSchema"] = SchCbo.SelectedItem.Value;
                    }

                    Gv.DataBind();
                    Gv.CollapseAll();

                    PrepareDetailGrid(Gv);
                }
            }
        }

        /// <summary>
        /// The system combo is rebound on every callback before any FindByValue call, so its items
        /// are present when an item is selected or locked.
        /// </summary>
        protected void ValCbPnl_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            ASPxCallbackPanel valCallbackPanel = sender as ASPxCallbackPanel;
            ASPxComboBox valSysCbo = valCallbackPanel.FindControl("SysLupCbo") as ASPxComboBox;
            ASPxGridView detailGrid = null;

            // The detail grid is found by its ID inside this panel; the grid PrepareDetailGrid
            // stored in the request items is used only when the panel holds none.
            if (HttpContext.Current.Items.Contains("detailGrid") && valCallbackPanel.FindControl("ValGv") == null)
            {
                detailGrid = HttpContext.Current.Items["detailGrid"] as ASPxGridView;
            }
            else
            {
                detailGrid = valCallbackPanel.FindControl("ValGv") as ASPxGridView;
            }

            valSysCbo.DataSourceID = SysLupObjDs.ID;
            valSysCbo.DataBind();

            if (!String.IsNullOrEmpty(e.Parameter))
            {
                Dictionary<string, string> callbackParams = CallbackHelper.GetParameters(e.Parameter);

                if (callbackParams.ContainsKey("SysLookupSelected"))
                {
                    bool idTryParseResult;
                    long id;
                    // This takes the first value in the dictionary, not the value looked up under
                    // the SysLookupSelected key. For example, "12" gives 12, and "abc" gives null,
                    // after which nothing more happens.
                    idTryParseResult = long.TryParse(callbackParams.Values.FirstOrDefault(), out id);
                    SelectedSystemAttributeLookupId = idTryParseResult ? (long?)id : null;

                    if (SelectedSystemAttributeLookupId != null)
                    {
                        AttributeLookup vendorCode = null;

                        long vendorId;

                        // When the grid cannot report its master key, the cpMasterRowKey value
                        // that LoadDetailRow stored is used instead.
                        object masterKey = detailGrid.GetMasterRowKeyValue() ?? (detailGrid.JSProperties.ContainsKey("cpMasterRowKey") ? detailGrid.JSProperties["cpMasterRowKey"] : null);
                        bool vendTryParseResult = long.TryParse(Convert.ToString(masterKey), out vendorId);

                        if (vendTryParseResult)
                        {
                            vendorCode = GuiLookupMapping.GetAttributeLookup(vendorId);
                        }

                        // If the vendor lookup is already tied to a system lookup, that lookup is
                        // selected and locked. Otherwise the chosen id is remembered, and the
                        // system values are filtered by it.
                        if (vendorCode != null)
                        {
                            valSysCbo.SelectedItem = valSysCbo.Items.FindByValue(vendorCode.AttributeLookupId);
                            valSysCbo.ReadOnly = true;
                            Session["LookupMapping.attributeLookupId"] = vendorCode.AttributeLookupId.ToString();
                            valSysCbo.ReadOnlyStyle.BackColor = Color.Gainsboro;
                        }
                        else
                        {
                            Session["LookupMapping.attributeLookupId"] = SelectedSystemAttributeLookupId.ToString();
                            SysLupValObjDs.SelectParameters["attributeLookupId"].DefaultValue = SelectedSystemAttributeLookupId.ToString();
                        }
                    }
                }
                else if (callbackParams.ContainsKey("LookupValueAssigned"))
                {
                    // Session stores this id as a string (see the ToString calls), so it is cast
                    // to string and parsed back to long.
                    object attributeLookupId = Session["LookupMapping.attributeLookupId"];

                    if (attributeLookupId != null)
                    {
                        valSysCbo.SelectedItem = valSysCbo.Items.FindByValue(long.Parse(attributeLookupId as string));
                        valSysCbo.ReadOnly = true;
                        valSysCbo.ReadOnlyStyle.BackColor = Color.Gainsboro;
                    }
                }
                else if (callbackParams.ContainsKey("DeleteMappings"))
                {
                    // Deletes every mapping of the master vendor lookup and unlocks the combo so
                    // that another system lookup can be chosen.
                    long id;
                    if (long.TryParse(detailGrid.GetMasterRowKeyValue().ToString(), out id))
                    {
                        GuiLookupMapping.DeleteAllVendorDomains(id);
                        valSysCbo.ReadOnly = false;
                    }
                }
            }
        }

        protected void LupObjDs_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // Without a selected schema, schemaId is left as it is.
            if (SchCbo.SelectedItem != null)
            {
                e.InputParameters["schemaId"] = SchCbo.SelectedItem.Value;
            }
        }

        /// <summary>
        /// The visible index of the expanded row comes from Session because
        /// Gv_DetailRowExpandedChanged stored it. The grid found there goes into HttpContext.Items
        /// for ValCbPnl_Callback. With a master key, the grid is bound to LupValObjDs; without one,
        /// its data source and key field are cleared.
        /// </summary>
        private void PrepareDetailGrid(ASPxGridView masterGrid)
        {
            int? CurrentVisibleIndex = Session["LookupMapping.CurrentGridVisibleIndex"] as int?;

            if (CurrentVisibleIndex != null)
            {
                ASPxCallbackPanel masterCbPnl = masterGrid.FindDetailRowTemplateControl(CurrentVisibleIndex.Value, "ValCbPnl") as ASPxCallbackPanel;

                if (masterCbPnl != null)
                {
                    ASPxGridView detailRowGrid = masterCbPnl != null ? masterCbPnl.FindControl("ValGv") as ASPxGridView : null;
                    // The stored grid is replaced when this runs more than once per request.
                    HttpContext.Current.Items["detailGrid"] = detailRowGrid;

                    if (detailRowGrid != null)
                    {
                        // The key comes from the grid itself, then from the cpMasterRowKey client
                        // property, and is otherwise null.
                        string masterRowKey = detailRowGrid.GetMasterRowKeyValue() != null ? detailRowGrid.GetMasterRowKeyValue().ToString() :
                            detailRowGrid.JSProperties.ContainsKey("cpMasterRowKey") ? detailRowGrid.JSProperties["cpMasterRowKey"].ToString() : null;

                        if (!string.IsNullOrEmpty(masterRowKey))
                        {
                            ASPxComboBox sysCombo = masterGrid.FindDetailRowTemplateControl(CurrentVisibleIndex.Value, "ValCbPnl").FindControl("SysLupCbo") as ASPxComboBox;
                            LoadSystemLUList(sysCombo);
                            LupValObjDs.SelectParameters["vendorAttributeLookupId"].DefaultValue = masterRowKey;
                            detailRowGrid.DataSourceID = LupValObjDs.ID;
                            detailRowGrid.KeyFieldName = "VendorLookupValueId";
                        }
                        else
                        {
                            detailRowGrid.DataSourceID = null;
                            detailRowGrid.KeyFieldName = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The combo is pointed at SysLupObjDs before binding, and is remembered in
        /// SystemAttributeLookupComboBox.
        /// </summary>
        private void LoadSystemLUList(ASPxComboBox cbo)
        {
            cbo.DataSourceID = SysLupObjDs.ID;
            SystemAttributeLookupComboBox = cbo;
            cbo.DataBind();
        }

        protected void Gv_DetailRowExpandedChanged(object sender, ASPxGridViewDetailRowEventArgs e)
        {
            ASPxGridView masterGrid = sender as ASPxGridView;

            // The index is recorded on both expand and collapse, and the chosen system lookup is
            // reset so that a choice made under another row is not carried over.
            Session["LookupMapping.CurrentGridVisibleIndex"] = e.VisibleIndex;
            Session["LookupMapping.attributeLookupId"] = null;

            if (e.Expanded)
            {
                LoadDetailRow(masterGrid, e.VisibleIndex);
            }
            else
            {
                Session["LookupMapping.attributeLookupId"] = null;
            }
        }

        /// <summary>
        /// Stores the master key in the cpMasterRowKey client property, overwriting it if present
        /// and adding it otherwise, so later callbacks can recover the key. Then it binds the grid
        /// and the system combo, and locks the combo if a mapping already exists.
        /// </summary>
        protected void LoadDetailRow(ASPxGridView masterGrid, int CurrentVisibleIndex)
        {
            ASPxGridView detailRowGrid = masterGrid.FindDetailRowTemplateControl(CurrentVisibleIndex, "ValCbPnl").FindControl("ValGv") as ASPxGridView;

            if (detailRowGrid.JSProperties.ContainsKey("cpMasterRowKey"))
            {
                detailRowGrid.JSProperties["cpMasterRowKey"] = detailRowGrid.GetMasterRowKeyValue();
            }
            else
            {
                detailRowGrid.JSProperties.Add("cpMasterRowKey", detailRowGrid.GetMasterRowKeyValue());
            }

            ASPxComboBox sysCombo = masterGrid.FindDetailRowTemplateControl(CurrentVisibleIndex, "ValCbPnl").FindControl("SysLupCbo") as ASPxComboBox;
            LoadSystemLUList(sysCombo);
            LupValObjDs.SelectParameters["vendorAttributeLookupId"].DefaultValue = detailRowGrid.JSProperties["cpMasterRowKey"] != null ? detailRowGrid.JSProperties["cpMasterRowKey"].ToString() : null;
            detailRowGrid.DataSourceID = LupValObjDs.ID;
            detailRowGrid.KeyFieldName = "VendorLookupValueId";
            detailRowGrid.DataBind();

            long vendorId;
            AttributeLookup vendorCode = null;

            bool vendTryParseResult = long.TryParse(detailRowGrid.JSProperties["cpMasterRowKey"].ToString(), out vendorId);

            if (vendTryParseResult)
            {
                vendorCode = GuiLookupMapping.GetAttributeLookup(vendorId);
            }

            if (vendorCode != null)
            {
                sysCombo.SelectedItem = sysCombo.Items.FindByValue(vendorCode.AttributeLookupId);
                sysCombo.ReadOnly = true;
                Session["LookupMapping.attributeLookupId"] = vendorCode.AttributeLookupId.ToString();
                sysCombo.ReadOnlyStyle.BackColor = Color.Gainsboro;
            }
        }

        /// <summary>
        /// The edited key is saved in Session because ValGv_OnRowUpdating needs it as
        /// vendorLookupValueId.
        /// </summary>
        protected void ValGv_StartRowEditing(object sender, ASPxStartRowEditingEventArgs e)
        {
            ASPxGridView detailRowGrid = sender as ASPxGridView;

            LupValObjDs.SelectParameters["vendorAttributeLookupId"].DefaultValue = detailRowGrid.GetMasterRowKeyValue().ToString();
            detailRowGrid.DataSourceID = LupValObjDs.ID;
            detailRowGrid.KeyFieldName = "VendorLookupValueId";

            Session["LookupMapping.vendorLookupValueId"] = e.EditingKeyValue;

            // The system values are filtered by the stored system lookup only after some master
            // row has been expanded or collapsed.
            if ((Session["LookupMapping.CurrentGridVisibleIndex"] as int?) != null)
            {
                object vendorCode = Session["LookupMapping.attributeLookupId"];

                if (vendorCode != null)
                {
                    SysLupValObjDs.SelectParameters["attributeLookupId"].DefaultValue = vendorCode.ToString();
                }
            }
        }

        protected void CustomErrorText(object sender, ASPxGridViewCustomErrorTextEventArgs e)
        {
            e.ErrorText = e.Exception.InnerException == null ? e.Exception.Message : e.Exception.InnerException.Message;
        }

        /// <summary>
        /// Only checks whether the file is valid; an invalid file is reported through ErrorText
        /// with IsValid false.
        /// </summary>
        protected void Upload_FileUploadComplete(object sender, FileUploadCompleteEventArgs e)
        {
            try
            {
                if (!e.UploadedFile.IsValid)
                    throw new ApplicationException("The file selected is not valid for this operation.");
            }
            catch (Exception ex)
            {
                e.ErrorText = ex.Message;
                e.IsValid = false;
            }
        }

        /// <summary>
        /// NewValues[1], the second new value by position, must parse as the system lookup value
        /// id. For example, "57" sets systemLookupValueId to "57". A missing or non-numeric value
        /// cancels the update and throws an ArgumentException.
        /// </summary>
        protected void ValGv_OnRowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            long systemId = -1;
            if ((e.NewValues[1] != null) && (long.TryParse(e.NewValues[1].ToString(), out systemId)))
            {
                LupValObjDs.UpdateParameters["vendorLookupValueId"].DefaultValue = Session["LookupMapping.vendorLookupValueId"].ToString();
                LupValObjDs.UpdateParameters["systemLookupValueId"].DefaultValue = systemId.ToString();

                return;
            }

            e.Cancel = true;
            throw new ArgumentException("Please select a system domain and value first.");
        }

        /// <summary>
        /// Filters the system values offered in the detail grid by the system lookup stored in
        /// Session, when there is one.
        /// </summary>
        protected void ValGv_BeforePerformDataSelect(object sender, EventArgs e)
        {
            object vendorCode = Session["LookupMapping.attributeLookupId"];

            if (vendorCode != null)
            {
                SysLupValObjDs.SelectParameters["attributeLookupId"].DefaultValue = vendorCode.ToString();
            }
        }

        protected void ValGv_RowValidating(object sender, ASPxDataValidationEventArgs e)
        {
        }

        /// <summary>
        /// The key must parse as a long, or the delete is cancelled and an ArgumentException is
        /// thrown.
        /// </summary>
        protected void ValGv_RowDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            long vendorId = -1;
            if ((e.Keys[0] != null) && (long.TryParse(e.Keys[0].ToString(), out vendorId)))
            {
                LupValObjDs.DeleteParameters["vendorLookupValueId"].DefaultValue = vendorId.ToString();

                return;
            }

            e.Cancel = true;
            throw new ArgumentException("Please select a system domain and value first.");
        }
    }
}
