/*
 * Code-behind for a control that edits the lookups of one schema in a master grid (Gv, fed by
 * LupObjDs) and each lookup's code/text values in a detail grid (the ValGv handlers, fed by
 * LupValObjDs). Grid row events copy keys and edited values into the data sources' parameter
 * DefaultValues before the data source runs. The schema chosen in SchCbo supplies schemaId for
 * selects and inserts, and a CbPnl callback switches schemas and rebinds. Every insert, update or
 * delete through LupObjDs refreshes the session's DDL manager cache. An upload replaces all values
 * of the focused lookup with the contents of a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TALLENEX.TM.Framework.DDL;

using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxGridView;
using TALLENEX.TM.Framework.Metadata.Repository;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxUploadControl;
using TALLENEX.GalveVo.Web.Core;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlLookupAdmin : BaseControl
    {
        /// <summary>
        /// Needs SchCbo to have a selected item, or reading SelectedItem.Value throws
        /// NullReferenceException; Page_Load and CbPnl_Callback are what set it.
        /// </summary>
        private void SetSchemaIdParameterFromSelection(ObjectDataSourceMethodEventArgs e)
        {
            // Dropping AttributesCsv means the data source method is called with schemaId and the
            // other parameters, but without this one.
            if (e.InputParameters.Contains("AttributesCsv"))
            {
                e.InputParameters.Remove("AttributesCsv");
            }

            e.InputParameters["schemaId"] = SchCbo.SelectedItem.Value;
        }

        /// <summary>
        /// Attaching the handlers in Page_Init puts them in place before any grid operation later
        /// in the request can run the data source.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            LupObjDs.Deleted += LupObjDs_Changed;
            LupObjDs.Updated += LupObjDs_Changed;
            LupObjDs.Inserted += LupObjDs_Changed;
        }

        private void LupObjDs_Changed(object sender, ObjectDataSourceStatusEventArgs e)
        {
            //refresh the cached lookup collection once the change is written
            SessionCommon.DdlManagerInstance.Refresh();
        }

        protected void ValGv_RowValidating(object sender, ASPxDataValidationEventArgs e)
        {
        }

        /// <summary>
        /// The master key is the ID of the lookup row that this detail grid sits under. A value
        /// that is null or not a string, such as a number, becomes an empty string because of the
        /// "as string" cast.
        /// </summary>
        protected void ValGv_RowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            ASPxGridView valGrid = sender as ASPxGridView;

            LupValObjDs.InsertParameters["attributeLookupId"].DefaultValue = valGrid.GetMasterRowKeyValue().ToString();
            LupValObjDs.InsertParameters["code"].DefaultValue = e.NewValues["Code"] as string ?? String.Empty;
            LupValObjDs.InsertParameters["text"].DefaultValue = e.NewValues["Text"] as string ?? String.Empty;
        }

        /// <summary>
        /// The values grid has a single key field, so Keys[0] is the id that the delete method
        /// expects.
        /// </summary>
        protected void ValGv_RowDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            LupValObjDs.DeleteParameters["id"].DefaultValue = e.Keys[0].ToString();
        }

        /// <summary>
        /// Several detail grids share LupValObjDs, so each one sets attributeLookupId just before
        /// its own select. That way it lists only the values of its own master lookup.
        /// </summary>
        protected void ValGv_BeforePerformDataSelect(object sender, EventArgs e)
        {
            ASPxGridView valGrid = sender as ASPxGridView;
            LupValObjDs.SelectParameters["attributeLookupId"].DefaultValue = valGrid.GetMasterRowKeyValue().ToString();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The combo is bound only when it has no items, so a binding from an earlier pass is
            // not repeated.
            if (SchCbo.Items.Count == 0)
            {
                SchCbo.DataBind();
            }

            // The default schema is the item whose text is "ldm". If no such item exists,
            // FindByText returns null and nothing stays selected.
            if (SchCbo.SelectedItem == null)
            {
                SchCbo.SelectedItem = SchCbo.Items.FindByText("ldm");
            }
        }

        /// <summary>
        /// Any non-empty parameter set cancels an open edit in Gv. Only a SchemaSelected key goes
        /// on to rebind, and other keys return after the cancel. An empty SchemaSelected value
        /// keeps the current schema but still rebinds.
        /// </summary>
        protected void CbPnl_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            Dictionary<string, string> callbackParams = CallbackHelper.GetParameters(e.Parameter);

            if (callbackParams != null && callbackParams.Count > 0)
            {
                Gv.CancelEdit();
                if (callbackParams.ContainsKey("SchemaSelected"))
                {
                    string selectedSchemaValue = null;
                    callbackParams.TryGetValue("SchemaSelected", out selectedSchemaValue);
                    if (!String.IsNullOrEmpty(selectedSchemaValue))
                    {
                        SchCbo.SelectedItem = SchCbo.Items.FindByValue(selectedSchemaValue);
                    }
                }
                else
                {
                    return;
                }

                Gv.DataBind();
            }
        }

        /// <summary>
        /// Selects and inserts both take schemaId from the combo; updates and deletes do not.
        /// </summary>
        protected void LupObjDs_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            SetSchemaIdParameterFromSelection(e);
        }

        protected void LupObjDs_Inserting(object sender, ObjectDataSourceMethodEventArgs e)
        {
            SetSchemaIdParameterFromSelection(e);
        }

        protected void LupObjDs_Deleting(object sender, ObjectDataSourceMethodEventArgs e)
        {
            // The shared lookup cache is refreshed after the delete, in LupObjDs_Changed.
        }

        /// <summary>
        /// Data source failures can arrive wrapped in another exception. In that case the grid
        /// shows the inner exception's message instead of the wrapper's.
        /// </summary>
        protected void CustomErrorText(object sender, ASPxGridViewCustomErrorTextEventArgs e)
        {
            e.ErrorText = e.Exception.InnerException == null ? e.Exception.Message : e.Exception.InnerException.Message;
        }

        #region Grid events

        /// <summary>
        /// Sets the key of the row being edited when editing starts. Gv_RowUpdating later adds only
        /// the new name.
        /// </summary>
        protected void Gv_StartRowEditing(object sender, ASPxStartRowEditingEventArgs e)
        {
            LupObjDs.UpdateParameters["id"].DefaultValue = e.EditingKeyValue.ToString();
        }

        protected void Gv_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
        {
            // Runs before the new-row form opens. Without the Lookup.Create permission the call
            // throws, and the form does not open.
            ProcessPermission.ThrowIfNotAllowed("Lookup.Create");
        }

        protected void Gv_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            LupObjDs.UpdateParameters["name"].DefaultValue = e.NewValues["Name"] as string ?? String.Empty;
        }

        protected void Gv_RowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            LupObjDs.InsertParameters["name"].DefaultValue = e.NewValues["Name"] as string ?? String.Empty;
        }

        protected void ValGv_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            LupValObjDs.UpdateParameters["id"].DefaultValue = e.Keys[0].ToString();
            LupValObjDs.UpdateParameters["code"].DefaultValue = e.NewValues["Code"] as string ?? String.Empty;
            LupValObjDs.UpdateParameters["text"].DefaultValue = e.NewValues["Text"] as string ?? String.Empty;
        }

        /// <summary>
        /// A client call with a "refresh" parameter rebinds this detail grid for its own master
        /// lookup. A missing grid or empty parameters do nothing.
        /// </summary>
        protected void ValGv_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            ASPxGridView valGrid = sender as ASPxGridView;

            if (valGrid == null || string.IsNullOrEmpty(e.Parameters))
            {
                return;
            }

            Dictionary<string, string> callbackParams = CallbackHelper.GetParameters(e.Parameters);

            if (callbackParams.ContainsKey("refresh"))
            {
                LupValObjDs.SelectParameters["attributeLookupId"].DefaultValue = valGrid.GetMasterRowKeyValue().ToString();
                valGrid.DataBind();
            }
        }

        /// <summary>
        /// The flow is: validate the file, read the focused lookup, delete its values and commit,
        /// clear the shared service, import the CSV bytes, and refresh the cache. Any exception
        /// ends up in ErrorText with IsValid false.
        /// </summary>
        protected void Upload_FileUploadComplete(object sender, FileUploadCompleteEventArgs e)
        {
            try
            {
                if (!e.UploadedFile.IsValid)
                {
                    throw new ApplicationException("The file selected is not valid for this operation.");
                }

                // The lookup is the focused row of Gv, and its "ID" column is parsed as an int.
                int idLookup = int.Parse(Gv.GetRowValues(Gv.FocusedRowIndex, new string[] { "ID" }).ToString());
                var ddl = SessionCommon.DdlManagerInstance;
                var selLup = ddl.Get<AttributeLookup>(idLookup);

                try
                {
                    foreach (var lkpVal in selLup.LookupValues)
                    {
                        //remove all current values of the selected lookup
                        lkpVal.Delete();

                    }

                    ddl.Commit();
                    // The import adds through the shared service, whose lookups still hold the deleted values.
                    SessionCommon.DdlService = null;
                }
                catch (Exception)
                {
                    // A failure during deletion or commit is reported with this fixed message, and
                    // the original exception text is dropped.
                    throw new Exception("One or more lookup codes cannot be removed because they have been used in a vendor - system lookup value pair");
                }

                GuiLookupValue.ImportCsv(idLookup, e.UploadedFile.FileBytes);

                // The cache is refreshed so that later reads see the newly imported values.
                ddl.Refresh();
            }
            catch (Exception ex)
            {
                e.ErrorText = ex.Message;
                e.IsValid = false;
            }
        }

        #endregion
    }
}
