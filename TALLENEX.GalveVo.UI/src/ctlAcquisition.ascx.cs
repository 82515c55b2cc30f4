/*
 * Runs the acquisition tab of a DevExpress web form, where users create, edit and delete file
 * import definitions, the file formats they use, fixed-length field layouts and the file, FTP or
 * database locations that imports read from. Callback handlers carry the work: each reads a key
 * from the parameter string parsed by CallbackHelper, then either fills controls through an admin
 * class built on the shared DDLService or copies control values into a model and saves it. Session
 * state carries the loaded definition, the chosen storage view and the fixed-length layout list
 * between callbacks, and LoadContent restores the first two on every page load. InitControl clears
 * all three unless the page posts back with this tab already loaded. Saving always passes through
 * IsDataImportValid first, and its first failing check ends validation.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxClasses.Internal;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxGridView.Rendering;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxPanel;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Framework.Membership;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Web.Core;

#endregion

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlAcquisition : BaseControl
    {
        #region Constants

        /// <summary>
        /// Session key for the ImportDataFileImportDefinition loaded into the form; SaveDetails,
        /// both selection branches and cbpAcquisition_Callback write it, and LoadContent reads it
        /// back into _fileImportDefinition on every load.
        /// </summary>
        public const String CurrentFidKey = "FileImportDefinitionKey";
        /// <summary>
        /// Session key for the storage type chosen in the loadStorage callback, stored as the int
        /// that LoadContent turns back into a StorageDetail.StorageLocationTypeEnum to pick the
        /// location view.
        /// </summary>
        public const String StorageLocationViewKey = "StorageLocationViewKey";

        #endregion


        #region Members

        /// <summary>
        /// One DDLService per control instance; every admin class here is built on it, and the
        /// staging-reset and fixed-length save paths reach its DataContext connection directly.
        /// </summary>
        private DDLService _ddlService = new DDLService();
        /// <summary>
        /// Per-request copy of the definition in the form; null until LoadContent restores it from
        /// Session or a callback loads one, and read by the loadStorage database branch to refill
        /// connection details.
        /// </summary>
        private ImportDataFileImportDefinition _fileImportDefinition = null;
        /// <summary>
        /// Storage type value restored from Session in LoadContent; it stays 0 when nothing has
        /// been stored.
        /// </summary>
        private int _storageLocation = 0;
        /// <summary>
        /// Together with _lastSelectedIndex, keeps grdFtpLocs_HtmlEditFormCreated from filling the
        /// FTP edit template twice for the same row within one request; both start fresh with each
        /// new control instance.
        /// </summary>
        private bool _isEditFormCreated = false;
        /// <summary>
        /// Visible index of the FTP grid row whose edit form was last filled in this request.
        /// </summary>
        private int _lastSelectedIndex;

        #endregion


        #region ctlAcquisition_init

        /// <summary>
        /// Resets the acquisition form to its empty start state: first file type, definition panels
        /// and schema buttons disabled, and all three session entries cleared.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // A postback with this tab already the last loaded one keeps the current state, so
            // edits survive callbacks; a first load or a switch from another tab falls through to
            // the reset. The cast requires the host page to be a pagACInvest.
            if( ((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.Acquisition && IsPostBack )
                return;

            cboFileType.SelectedIndex = 0;
            pnlDataFileDefFields.Enabled = false;
            pnlSelectSchema.Enabled = false;
            btnNewSchema.Enabled = false;
            btnFIDCustom.Enabled = false;

            // With these cleared, LoadContent finds nothing to restore, so the form starts without
            // a loaded definition, storage view or fixed-length layout.
            Session[CurrentFidKey] = null;
            Session[StorageLocationViewKey] = null;
            Session["FixedLengthItems"] = null;
        }

        #endregion


        #region ctlAcquisition_Load
        /// <summary>
        /// Runs on every request, callbacks included, so session state is back in the fields before
        /// any callback handler reads them.
        /// </summary>
        protected void Page_Load( object sender, EventArgs e )
        {
            LoadContent();
        }
        #endregion

        /// <summary>
        /// Maps a storage type to the location multiview index: file system 0, FTP 1, database 2;
        /// any other value leaves the active view as it is.
        /// </summary>
        private void SetLocationVisibility( StorageDetail.StorageLocationTypeEnum locationType, bool isVisible )
        {
            switch ( locationType )
            {
                case StorageDetail.StorageLocationTypeEnum.FileSystem:
                    locationView.ActiveViewIndex = 0;
                    break;
                case StorageDetail.StorageLocationTypeEnum.Ftp:
                    locationView.ActiveViewIndex = 1;
                    break;
                case StorageDetail.StorageLocationTypeEnum.Database:
                    locationView.ActiveViewIndex = 2;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restores per-request state from Session: the cached definition into
        /// _fileImportDefinition, and the stored storage type into _storageLocation together with
        /// the matching location view.
        /// </summary>
        public void LoadContent()
        {
            if ( Session[CurrentFidKey] != null )
            {
                _fileImportDefinition = Session[CurrentFidKey] as ImportDataFileImportDefinition;
            }

            if ( Session[StorageLocationViewKey] != null )
            {
                _storageLocation = (int) Session[StorageLocationViewKey];
                // Enum.Parse on the numeric string yields the member with that underlying value; a
                // number with no named member reaches the default branch of SetLocationVisibility
                // and leaves the view unchanged.
                SetLocationVisibility((StorageDetail.StorageLocationTypeEnum) Enum.Parse(typeof (StorageDetail.StorageLocationTypeEnum), _storageLocation.ToString()), true);
            }
        }

        /// <summary>
        /// Styles an ASPxHyperLink by its Enabled state: a pointer cursor and no inline style when
        /// enabled, a default cursor with grey text and left padding when disabled.
        /// </summary>
        private void EnableDisableLink( ASPxHyperLink control )
        {
            if ( control.Enabled )
            {
                control.Cursor = "pointer";
                // Removing the whole style attribute drops every inline style the link had, not
                // only the grey color.
                control.Attributes.Remove("style");
            }
            else
            {
                control.Cursor = "default";
                control.Attributes.Add("style", "color: #cccccc; padding-left: 25px;");
            }
        }



        /// <summary>
        /// Handles the new data source popup. A "continue" key only unlocks the popup after a
        /// warning; otherwise the typed name is checked, and either a warning is shown or the
        /// schemas are created.
        /// </summary>
        protected void cbpCreateNewSchema_Callback( object source, CallbackEventArgsBase e )
        {
            // The definition panels and schema buttons are enabled on every pass through this
            // callback, whichever branch follows.
            this.pnlSelectSchema.Enabled = true;
            this.pnlDataFileDefFields.Enabled = true;
            this.btnNewSchema.Enabled = true;
            this.btnFIDCustom.Enabled = true;

            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            // The continue step hides the warning and re-enables the name box and both buttons, so
            // the user can accept or edit the corrected name.
            if ( callbackData.ContainsKey("continue") )
            {
                this.lblNewWarning.ClientVisible = false;
                this.btnNewContinue.ClientVisible = false;
                this.txtNewSchemaName.Enabled = true;
                this.btnNewOk.Enabled = true;
                this.btnNewCancel.Enabled = true;
            }
            else
            {
                // Special characters are checked before duplicates, so a name with both problems
                // shows this warning first and is only checked for duplicates on the next OK.
                if ( TALLENEX.TM.Utilities.StringUtils.HasSpecialCharacters(this.txtNewSchemaName.Text) )
                {
                    this.lblNewWarning.Text = "Data Source names may not contain spaces or dots. Illegal characters will be removed.";
                    this.lblNewWarning.ClientVisible = true;
                    this.btnNewContinue.ClientVisible = true;
                    this.txtNewSchemaName.Enabled = false;
                    this.btnNewOk.Enabled = false;
                    this.btnNewCancel.Enabled = false;
                    // The sanitized text replaces what was typed, so the next OK submits the
                    // corrected name; the inputs stay locked until the continue step.
                    this.txtNewSchemaName.Text = TALLENEX.TM.Utilities.StringUtils.ReplaceSpecialCharactersWithUnderscore(this.txtNewSchemaName.Text);
                }
                else if ( _ddlService.Schemas.Contains(this.txtNewSchemaName.Text) )
                {
                    // A name already in _ddlService.Schemas gets this warning; the text is only
                    // stripped of spaces, so the user has to change it before the next OK can
                    // pass.
                    this.lblNewWarning.Text = "Data Source name already exists, please choose another name.";
                    this.lblNewWarning.ClientVisible = true;
                    this.btnNewContinue.ClientVisible = true;
                    this.txtNewSchemaName.Enabled = false;
                    this.btnNewOk.Enabled = false;
                    this.btnNewCancel.Enabled = false;
                    this.txtNewSchemaName.Text = this.txtNewSchemaName.Text.Replace(" ", "");
                }
                else
                {
                    // Reached only when the name has no special characters and is not in use;
                    // CreateNewSchema then builds the source, staging and history schemas.
                    CreateNewSchema(this.txtNewSchemaName.Text);
                    // Only the success branch sets the Close attribute on the continue button;
                    // both warning branches leave it untouched.
                    btnNewContinue.Attributes["Close"] = "true";
                }
            }
        }

        /// <summary>
        /// Returns "success" when DeleteDetails succeeds and "false" otherwise, including when the
        /// definition is still in use.
        /// </summary>
        protected void cbkDelete_Callback( object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e )
        {
            e.Result = DeleteDetails() ? "success" : "false";
        }

        /// <summary>
        /// Passes SaveDetails's string back unchanged: a validation message, "fid~" with the saved
        /// id, or an empty string after a logged exception.
        /// </summary>
        protected void cbkSave_Callback( object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e )
        {
            e.Result = SaveDetails();
        }

        /// <summary>
        /// Refreshes the definition panel after client actions; the first key that matches, in the
        /// order below, decides the branch.
        /// </summary>
        protected void cbpAcquisition_Callback( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            // After a delete the panels are disabled, the form is cleared and the grid selection
            // dropped, so later Save or Delete calls find no selected row.
            if ( callbackData.ContainsKey("refreshDSafterDelete") )
            {
                this.pnlSelectSchema.Enabled = false;
                this.pnlDataFileDefFields.Enabled = false;
                this.btnNewSchema.Enabled = false;
                this.btnFIDCustom.Enabled = false;
                ClearFidControls();
                grdFileImportDefs.Selection.UnselectAll();
            }
            else if ( callbackData.ContainsKey("refreshDS") )
            {
                // Selects the newly created data source in cboSchema by its display text and
                // validates the combo to clear a required marker; nothing happens when the text is
                // not in the list.
                if ( cboSchema.Items.FindByText(this.txtNewSchemaName.Text) != null )
                {
                    cboSchema.Items.FindByText(this.txtNewSchemaName.Text).Selected = true;
                    cboSchema.Validate();
                }
            }
            else if ( callbackData.ContainsKey("delete") ) { }
            else if ( callbackData.ContainsKey("validate") )
            {
                // Runs validation for its effects on lblMessage and editor validity only; the
                // returned message is not used here.
                IsDataImportValid();
            }
            else if ( callbackData.ContainsKey("selectsavedfid") )
            {
                // Rebinding first makes the saved row present in the grid before it is selected by
                // key; a non-numeric id makes Convert.ToInt64 throw.
                grdFileImportDefs.DataBind();
                grdFileImportDefs.Selection.SelectRowByKey(Convert.ToInt64(callbackData["selectsavedfid"]));
                ImportDataFileImportDefinitionAdmin ifia = new ImportDataFileImportDefinitionAdmin(_ddlService);
                // The definition is read from the store again rather than reusing the saved
                // object, then cached in Session before the form is filled.
                _fileImportDefinition = ifia.GetFileImportDefinitionById(Convert.ToInt64(callbackData["selectsavedfid"]));
                Session[CurrentFidKey] = _fileImportDefinition;
                LoadFileImportDefinition(_fileImportDefinition);
            }
        }

        #region Load Schema DDL

        /// <summary>
        /// Rebinds cboSchema from its data source; ClearFidControls and both
        /// LoadFileImportDefinition overloads call it before choosing a schema.
        /// </summary>
        private void LoadSchemas()
        {
            this.cboSchema.DataBind();
        }

        #endregion


        #region IsValid

        /// <summary>
        /// Checks the definition form in a fixed order and stops at the first failure, putting the
        /// message in lblMessage and returning it; an empty string means every check passed.
        /// SaveDetails treats any non-empty result as a refusal to save.
        /// </summary>
        protected String IsDataImportValid()
        {
            String errorMessage;
            lblMessage.Text = "";
            // The schema check has to come before FidNameValidation, which reads
            // cboSchema.SelectedItem.Value for the duplicate lookup.
            this.cboSchema.Validate();
            if ( !cboSchema.IsValid )
            {
                lblMessage.Text = "You have to specify Data Source.";
                return lblMessage.Text;
            }

            this.txtFIDName.Validate();
            if ( !this.txtFIDName.IsValid )
            {
                lblMessage.Text = "You have to specify a valid File Import Definition Name.";
                return lblMessage.Text;
            }

            // After the editor's own validation passes, the definition name still goes through
            // character, leading-digit and duplicate checks.
            errorMessage = this.FidNameValidation(txtFIDName);
            if ( errorMessage.Length > 0 )
            {
                lblMessage.Text = errorMessage;
                return lblMessage.Text;
            }

            this.cboFIDFileFormats.Validate();
            if ( !this.cboFIDFileFormats.IsValid )
            {
                lblMessage.Text = "You have to specify File Format.";
                return lblMessage.Text;
            }

            this.txtFIDFileFilter.Validate();
            if ( !this.txtFIDFileFilter.IsValid )
            {
                lblMessage.Text = "You have to specify File Name Filter.";
                return lblMessage.Text;
            }

            this.cboFIDImportType.Validate();
            if ( !cboFIDImportType.IsValid )
            {
                lblMessage.Text = "You have to specify Import Mode.";
                return lblMessage.Text;
            }

            // The compare is case-insensitive, so "Update" and "REPLACE" both require a match
            // rule; append needs none.
            if ( this.cboFIDImportType.Text.ToLower() == "update" || this.cboFIDImportType.Text.ToLower() == "replace" )
            {
                if( !ImportMatchKeys.IsValidImportMatchRule() )
                {
                    lblMessage.Text = "You have to attach import keys when import mode set to update or replace.";
                    return lblMessage.Text;
                }
            }

            // The staging name goes through three checks in turn: not empty, no invalid
            // characters, and not starting with a digit; each sets IsValid so the editor shows
            // which rule failed.
            this.txtFIDStageTableName.IsValid = (this.txtFIDStageTableName.Text.Length > 0);
            if ( !this.txtFIDStageTableName.IsValid )
            {
                lblMessage.Text = "You have to specify a Staging Table Name.";
                return lblMessage.Text;
            }

            this.txtFIDStageTableName.IsValid = !TALLENEX.TM.Utilities.StringUtils.HasInvalidNameCharacters(this.txtFIDStageTableName.Text);
            if ( !this.txtFIDStageTableName.IsValid )
            {
                lblMessage.Text = "Invalid character used in Stage Table Name.";
                return lblMessage.Text;
            }

            this.txtFIDStageTableName.IsValid = !TALLENEX.TM.Utilities.StringUtils.HasInvalidNameCharactersAndStartsFromNumber(this.txtFIDStageTableName.Text);
            if ( !this.txtFIDStageTableName.IsValid )
            {
                lblMessage.Text = "Stage Table name cannot start with a numeric value.";
                return lblMessage.Text;
            }

            // The source table name gets the same three checks as the staging name, in the same
            // order.
            this.txtFIDSourceTableName.IsValid = (this.txtFIDSourceTableName.Text.Length > 0);
            if ( !this.txtFIDSourceTableName.IsValid )
            {
                lblMessage.Text = "You have to specify a Source Table Name.";
                return lblMessage.Text;
            }

            this.txtFIDSourceTableName.IsValid = !TALLENEX.TM.Utilities.StringUtils.HasInvalidNameCharacters(this.txtFIDSourceTableName.Text);
            if ( !this.txtFIDSourceTableName.IsValid )
            {
                lblMessage.Text = "Invalid character used in Source Table Name.";
                return lblMessage.Text;
            }

            this.txtFIDSourceTableName.IsValid = !TALLENEX.TM.Utilities.StringUtils.HasInvalidNameCharactersAndStartsFromNumber(this.txtFIDSourceTableName.Text);
            if ( !this.txtFIDSourceTableName.IsValid )
            {
                lblMessage.Text = "Source Table name cannot start with a numeric value.";
                return lblMessage.Text;
            }

            // need to validate storage controls before we call this method
            this.cbxStorageType.DataBind();
            this.cbxStorageType.Validate();

            if ( cbxStorageType == null || !this.cbxStorageType.IsValid )
            {
                lblMessage.Text = "You have to specify a storage location.";
                // Switches the page control to tab index 1 so the user sees the storage field that
                // failed.
                pgcMain.ActiveTabIndex = 1;
                return lblMessage.Text;
            }

            // validate our current edit controls only ( if we have any )
            if ( !ASPxEdit.ValidateEditorsInContainer(cbpLocation) )
            {
                // Any editor inside cbpLocation that fails its own validation ends the check here,
                // again switching to tab index 1.
                lblMessage.Text = "You have to specify import location details.";
                pgcMain.ActiveTabIndex = 1;
                return lblMessage.Text;
            }

            // Reaching this line leaves lblMessage as the empty string set at the start, which
            // callers read as valid.
            return lblMessage.Text;
        }

        /// <summary>
        /// Returns an error message for the definition name, or an empty string when it is valid;
        /// each failing rule also marks the text box invalid.
        /// </summary>
        private String FidNameValidation(ASPxTextBox textBox)
        {
            textBox.IsValid = !TALLENEX.TM.Utilities.StringUtils.HasInvalidNameCharacters(textBox.Text);
            if ( !textBox.IsValid )
                return "Invalid character used in FID name.";

            textBox.IsValid = !TALLENEX.TM.Utilities.StringUtils.HasInvalidNameCharactersAndStartsFromNumber(textBox.Text);
            if ( !textBox.IsValid )
                return "FID name cannot start with a numeric value";

            String fidName = textBox.Text;
            // Expects a selected schema; IsDataImportValid validates cboSchema before calling
            // this.
            Int64 schemaId = Convert.ToInt64(cboSchema.SelectedItem.Value);

            AcquisitionHelper helper = new AcquisitionHelper();
            
            // When an existing definition is selected its id is passed, so the duplicate check can
            // tell that record apart from others; for a new definition fidId stays null.
            List<Object> fieldValues = grdFileImportDefs.GetSelectedFieldValues("FileImportDefinitionId");
            Int64? fidId = null;
            if( fieldValues.Count > 0 )
                fidId = Convert.ToInt64(fieldValues[0]);

            // The helper's boolean becomes the editor's validity directly, and false gives the
            // duplicate message below.
            textBox.IsValid = helper.CheckFidNameExists(fidName, schemaId, fidId );

            if ( !textBox.IsValid ) return "Duplicate FID Name entered.";
            return "";
        }

        #endregion


        #region SaveDetails

        /// <summary>
        /// Validates the form, loads the selected definition or starts a new one, copies every
        /// control into it, fills the location fields for the chosen storage type, then adds or
        /// updates it. Returns a validation message, "fid~" with the id on success, or an empty
        /// string when an exception was logged.
        /// </summary>
        protected String SaveDetails()
        {
            var result = "";
            try
            {
                // Any non-empty message is returned as is, before any object is loaded or written.
                var validationResult = IsDataImportValid();
                
                if ( !String.IsNullOrEmpty(validationResult) )
                {
                    return validationResult;
                }

                ImportDataFileImportDefinitionAdmin admin = new ImportDataFileImportDefinitionAdmin(_ddlService);

                // The selected grid row decides between editing and adding: with a selection the
                // stored definition is loaded, so fields not shown on this form keep their values;
                // otherwise a blank object is filled.
                List<Object> fidIds = grdFileImportDefs.GetSelectedFieldValues("FileImportDefinitionId");
                ImportDataFileImportDefinition fileImportDefinition = fidIds.Count > 0 ? admin.GetFileImportDefinitionById(Convert.ToInt64(fidIds[0])) : new ImportDataFileImportDefinition();

                fileImportDefinition.Enabled = chkActive.Checked;
                fileImportDefinition.ImportFileOverwrite = chkPreventReloadOfFiles.Checked;
                fileImportDefinition.FileExclusionFilter = this.btnFIDFileExcFilter.Text;
                fileImportDefinition.FileFormatDescription = this.txtFIDName.Text;
                // The entered name goes into both the description and the definition name.
                fileImportDefinition.FileImportDefinition = this.txtFIDName.Text;

                // The storage combo value selects the branch; each branch fills its own location
                // fields and nulls the others, so a saved definition keeps one kind of location.
                int locationType = Convert.ToInt32(cbxStorageType.SelectedItem.Value);
                switch ( locationType )
                {
                    case (int) StorageDetail.StorageLocationTypeEnum.FileSystem:
                        // The focused row of grdFileLocs, not the selected one, gives the file
                        // system location; a missing value, or one that is not an Int64, becomes
                        // null through the as cast.
                        fileImportDefinition.FileLocationId = grdFileLocs.GetRowValues(grdFileLocs.FocusedRowIndex, "LocationId") as Int64?;
                        fileImportDefinition.DatabaseConnection = null;
                        fileImportDefinition.FtpLocationId = null;
                        fileImportDefinition.FtpLocationName = null;
                        // Null when no file format is chosen, otherwise the combo value as Int64.
                        fileImportDefinition.FileFormatId = cboFIDFileFormats.SelectedItem == null ? fileImportDefinition.FileFormatId = null : Convert.ToInt64(cboFIDFileFormats.SelectedItem.Value);
                        break;
                    case (int) StorageDetail.StorageLocationTypeEnum.Ftp:
                        LoadImportFTPFileLocations();
                        // This value is replaced below at the guarded assignment.
                        fileImportDefinition.FileLocationId = cboImportFTPFileLocation.SelectedItem != null ? (Int64?) Convert.ToInt64(cboImportFTPFileLocation.SelectedItem.Value) : null;

                        // The first selected FTP grid row gives the FTP location; with none
                        // selected FtpLocationId becomes null.
                        List<Object> selectedFtpLocs = grdFtpLocs.GetSelectedFieldValues("LocationId");
                        fileImportDefinition.FtpLocationId = selectedFtpLocs.Count > 0 ? fileImportDefinition.FtpLocationId = Convert.ToInt64(selectedFtpLocs[0]) : null;

                        fileImportDefinition.DatabaseConnection = null;
                        // Final target folder for FTP storage: the combo value when an item is
                        // selected, else null.
                        fileImportDefinition.FileLocationId = cboImportFTPFileLocation.SelectedIndex != -1 ? (Int64?) Convert.ToInt64(cboImportFTPFileLocation.Value) : null;
                        fileImportDefinition.LocationName = null;
                        fileImportDefinition.FileFormatId =  cboFIDFileFormats.SelectedItem == null ? fileImportDefinition.FileFormatId = null : Convert.ToInt64(cboFIDFileFormats.SelectedItem.Value);
                        break;

                    // Database storage builds the connection from the storage control, keeps the
                    // stored password when the form returns the placeholder text, and always
                    // points the definition at a database table file format.
                    case (int) StorageDetail.StorageLocationTypeEnum.Database:
                        ImportDatabaseConnection connection = this.storageDatabaseConnection.GetDatabaseConnectionDetails();
                        if ( !String.IsNullOrEmpty(fileImportDefinition.DatabaseConnection) )
                        {
                            ImportDatabaseConnection existingConnection = new ImportDatabaseConnection();
                            existingConnection.ExtractConnectionDetails(fileImportDefinition.DatabaseConnection);
                            // When a stored password exists and the form returns the literal
                            // placeholder "null text password" instead of a real one, the stored
                            // password is carried over so saving does not replace it.
                            if ( !String.IsNullOrEmpty(existingConnection.Password) && connection.Password == "null text password" )
                            {
                                connection.Password = existingConnection.Password;
                            }
                        }
                        // The merged connection details are stored as the raw string built by
                        // CreateRawConnection.
                        fileImportDefinition.DatabaseConnection = ImportDatabaseConnection.CreateRawConnection(connection);
                        fileImportDefinition.FileLocationId = null;
                        fileImportDefinition.FtpLocationId = null;
                        fileImportDefinition.FtpLocationName = null;
                        fileImportDefinition.LocationName = null;
                        // The combo choice is only a preference here; CreateAndOrGetFileFormat may
                        // return a different database table format or create a new one.
                        Int64? fileFormatId = cboFIDFileFormats.SelectedItem == null ? fileImportDefinition.FileFormatId = null : Convert.ToInt64(cboFIDFileFormats.SelectedItem.Value);
                        var fileFormat = CreateAndOrGetFileFormat(fileFormatId, StorageDetail.StorageLocationTypeEnum.Database);
                        // For database storage the definition always points at the format that
                        // method returned, which is never null on that path.
                        fileImportDefinition.FileFormatId = fileFormat.FileFormaId;
                        break;
                    default:
                        break;
                }
                // The fields below are copied for every storage type, including the default branch
                // where no location field was set.
                fileImportDefinition.FileNameFilter = this.txtFIDFileFilter.Text;
                fileImportDefinition.ImportType = this.cboFIDImportType.Text;
                fileImportDefinition.MatchRuleId = ImportMatchKeys.getSelectedRuleId();
                // The numeric rule ids are always written as 0, while the post-processing and
                // scope rules are stored as text further down.
                fileImportDefinition.PostProcessingRuleId = 0;
                fileImportDefinition.SchemaId = Convert.ToInt64(this.cboSchema.SelectedItem.Value);
                fileImportDefinition.ScopeRuleId = 0;
                fileImportDefinition.SourceTableName = this.txtFIDSourceTableName.Text;
                fileImportDefinition.StagingTableName = this.txtFIDStageTableName.Text;
                fileImportDefinition.PostProcessingRule = this.txtPostProcessingSP.Text;
                fileImportDefinition.ScopeRule = this.txtScopeRule.Text;
                fileImportDefinition.ExternalReference = this.ddeReferenceKey.Text;

                fileImportDefinition.IgnoreHistory = this.chkIgnoreHistory.Checked;

                // An id above zero means the definition came from the store and is updated;
                // otherwise it is added and takes the id Add returns.
                if ( fileImportDefinition.FileImportDefinitionId > 0 )
                {
                    admin.Update(fileImportDefinition);
                }
                else
                {
                    fileImportDefinition.FileImportDefinitionId = 0;
                    Int64 newFidId = admin.Add(fileImportDefinition);
                    fileImportDefinition.FileImportDefinitionId = newFidId;
                }

                this.txtFIDName.Focus();          // move focus back to txtFIDName after every save to enable user to continue
                // Caching the saved object lets LoadContent restore it on the next request without
                // reading the store.
                Session[CurrentFidKey] = fileImportDefinition;
                _fileImportDefinition = fileImportDefinition;
                // E.g. a definition saved with id 42 produces the result "fid~42".
                result = "fid~" + fileImportDefinition.FileImportDefinitionId.ToString();
            }
            catch ( Exception ex )
            {
                // Exceptions are logged and swallowed, leaving result empty, so the save callback
                // returns an empty string with no message.
                LoggingManager.LogGalveVoSystemError(ex);
            }

            return result;
        }
        #endregion


        #region DeleteDetails
        /// <summary>
        /// Deletes the definition selected in grdFileImportDefs. Returns true when nothing is
        /// selected or the delete succeeds, and false when the definition is in use or the admin
        /// reports a failure.
        /// </summary>
        protected bool DeleteDetails()
        {
            bool success = true;
            ImportDataFileImportDefinitionAdmin admin = new ImportDataFileImportDefinitionAdmin(_ddlService);
            List<Object> fidIDs = grdFileImportDefs.GetSelectedFieldValues("FileImportDefinitionId");

            // With no selected row nothing is deleted and success stays true.
            if ( fidIDs.Count > 0 )
            {
                Int64 fileImportDefinitionId = Convert.ToInt64(fidIDs[0]);
                // A definition still in use is left alone, and false is returned before any delete
                // is tried.
                if ( admin.IsInUse(fileImportDefinitionId) )
                {
                    return false;
                }

                // Only a successful delete disables the panels; clearing the form is left to the
                // refreshDSafterDelete branch of cbpAcquisition_Callback.
                if ( admin.Delete(fileImportDefinitionId) )
                {
                    this.pnlSelectSchema.Enabled = false;
                    this.pnlDataFileDefFields.Enabled = false;
                    this.btnNewSchema.Enabled = false;
                    this.btnFIDCustom.Enabled = false;
                }
                else
                {
                    success = false;
                }
            }

            return success;
        }
        #endregion
         

        #region Import Definition Tabs and Controls

        /// <summary>
        /// Switches the definition panel to either a blank new definition or the one selected in
        /// the grid; both paths enable the panels and clear the form first.
        /// </summary>
        protected void cbpImportTabs_Callback( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            if ( callbackData.ContainsKey("newfid") )
            {
                this.pnlSelectSchema.Enabled = true;
                this.pnlDataFileDefFields.Enabled = true;
                this.btnNewSchema.Enabled = true;
                this.btnFIDCustom.Enabled = true;
                ClearFidControls();
                // A new definition starts with the filter "*.*", the only field given a value
                // after the reset.
                this.txtFIDFileFilter.Text = "*.*";
                // Validating the cleared editors straight away marks the required ones for the
                // user.
                ASPxEdit.ValidateEditorsInContainer(pnlDataFileDefFields);
                this.cboSchema.Focus();
            }
            else if ( callbackData.ContainsKey("fidselected") )
            {
                this.pnlSelectSchema.Enabled = true;
                this.pnlDataFileDefFields.Enabled = true;
                this.btnNewSchema.Enabled = true;
                this.btnFIDCustom.Enabled = true;
                // ClearFidControls also clears the session entries, so the session key is set
                // again below once the definition is loaded.
                ClearFidControls();
                List<Object> fidIds = grdFileImportDefs.GetSelectedFieldValues("FileImportDefinitionId");

                long fidId = -1;
                // The selected key is parsed through its string form; an unparseable value leaves
                // the form cleared and nothing loaded.
                if ( fidIds.Count > 0 && long.TryParse(fidIds[0].ToString(), out fidId) )
                {
                    ImportDataFileImportDefinitionAdmin admin = new ImportDataFileImportDefinitionAdmin(_ddlService);
                    _fileImportDefinition = admin.GetFileImportDefinitionById(fidId);

                    Session[CurrentFidKey] = _fileImportDefinition;
                    LoadFileImportDefinition(_fileImportDefinition);
                }
            }
        }

        /// <summary>
        /// Only the refreshformatlist key does any work; the new and cancel schema keys are
        /// accepted and do nothing.
        /// </summary>
        protected void cbpFileImportDef_Callback( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            if ( callbackData.ContainsKey("newschema") ) { }
            else if ( callbackData.ContainsKey("cancelnewschema") ) { }

            else if ( callbackData.ContainsKey("refreshformatlist") && cboFIDFileFormats.SelectedItem != null )
            {
                // The selection is restored by position, not by value, after the data source is
                // selected again, so the same index is chosen even if the list order changed.
                int index = cboFIDFileFormats.SelectedItem.Index;
                dsFileFormats.Select();
                cboFIDFileFormats.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Handles two independent keys that may arrive in one call: one fills the staging and
        /// source table names from the definition name, the other shows or hides the scope clause
        /// by the format's type.
        /// </summary>
        protected void cbpResetStagingAndSource_Callback( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            // reset the stage and source tables
            if ( callbackData.ContainsKey("changestagingandsource") )
            {
                // Nothing happens for either key while the definition name is blank after
                // trimming.
                String definitionName = this.txtFIDName.Text.Trim();
                if ( definitionName.Length > 0 )
                {
                    Int64 tempChangestagingandsourceId = -1;

                    if ( Int64.TryParse(callbackData["changestagingandsource"], out tempChangestagingandsourceId) )
                    {
                        using ( SimpleDataAccess sda = new SimpleDataAccess((SqlConnection) this._ddlService.DataContext.Connection) )
                        {
                        }
                    }
                    else
                    {
                        // A non-numeric parameter copies the trimmed name into both table names,
                        // e.g. " Sales " gives "Sales" for staging and source.
                        this.txtFIDStageTableName.Text = definitionName;
                        this.txtFIDSourceTableName.Text = definitionName;
                    }
                }
            }

            // this callback gets executed anytime changestagingandsource gets executed
            //plus the rule format or import fields changed
            if ( callbackData.ContainsKey("hidescopeclause") )
            {
                String definitionName = this.txtFIDName.Text.Trim();
                if ( definitionName.Length > 0 )
                {
                    Int64 tempId = 0;

                    // The parameter is a file format id; a non-numeric value leaves the scope
                    // clause visibility as it is.
                    if ( Int64.TryParse(callbackData["hidescopeclause"], out tempId) )
                    {
                        var admin = new ImportDataFileFormatAdmin(_ddlService);
                        var format = admin.GetFileFormatById(tempId);
                        // Type id 0 hides the scope clause label and box and any other type shows
                        // them, the same rule LoadFileImportDefinition applies when a definition
                        // is loaded.
                        if (format.FileTypeId == 0)
                        {
                            lblScopeClause.Visible = false;
                            txtScopeRule.Visible = false;
                        }
                        else
                        {
                            lblScopeClause.Visible = true;
                            txtScopeRule.Visible = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Clearing the selection on a page change keeps Save, Delete and name validation, which
        /// all read the selected row, from acting on a row that is no longer on screen.
        /// </summary>
        protected void grdFileImportDefs_PageIndexChanged( object sender, EventArgs e )
        {
            ((ASPxGridView) sender).Selection.UnselectAll();
        }


        /// <summary>
        /// Toggles the filter row from the title template buttons; only the exact strings
        /// "showFilterRow" and "hideFilterRow" are recognized, and each swaps which of the two
        /// buttons is visible.
        /// </summary>
        protected void grdFileImportDefs_CustomCallback( object sender, ASPxGridViewCustomCallbackEventArgs e )
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameters);

            if ( e.Parameters == "showFilterRow" )
            {
                ((sender as ASPxGridView)).Settings.ShowFilterRow = true;
                ASPxButton btnShowfilter = (ASPxButton) ((ASPxGridView) sender).FindTitleTemplateControl("btnShowfilter");
                ASPxButton btnHidefilter = (ASPxButton) ((ASPxGridView) sender).FindTitleTemplateControl("btnHidefilter");
                btnShowfilter.Visible = false;
                btnHidefilter.Visible = true;
                return;
            }

            if ( e.Parameters == "hideFilterRow" )
            {
                ((sender as ASPxGridView)).Settings.ShowFilterRow = false;
                ASPxButton btnShowfilter = (ASPxButton) ((ASPxGridView) sender).FindTitleTemplateControl("btnShowfilter");
                ASPxButton btnHidefilter = (ASPxButton) ((ASPxGridView) sender).FindTitleTemplateControl("btnHidefilter");
                btnHidefilter.Visible = false;
                btnShowfilter.Visible = true;
            }

        }

        #region FID Details Methods
        /// <summary>
        /// Fills the whole definition form from a definition object; a null argument changes
        /// nothing. Storage is picked in order: the database path by format type, else FTP when an
        /// FTP location is set, else the file system when a file location is set.
        /// </summary>
        protected void LoadFileImportDefinition( ImportDataFileImportDefinition fid )
        {
            if ( fid != null )
            {
                // The schema list is rebound before selecting, and a schema id that is not in the
                // list leaves the combo as it was.
                this.LoadSchemas();
                if ( cboSchema.Items.FindByValue(Convert.ToInt64(fid.SchemaId)) != null )
                    cboSchema.SelectedIndex = cboSchema.Items.FindByValue(Convert.ToInt64(fid.SchemaId)).Index;

                ImportDataFileFormatAdmin ffAdmin = new ImportDataFileFormatAdmin(_ddlService);
                // A missing format skips all storage handling, so the storage controls keep
                // whatever state they had.
                ImportDataFileFormat format = ffAdmin.GetFileFormatById(fid.FileFormatId);

                if ( format != null )
                {
                    cboFIDFileFormats.DataBind();
                    cboFIDFileFormats.SelectedItem = cboFIDFileFormats.Items.FindByValue(format.FileFormaId);

                    Int64 fileFormatType = format.FileTypeId;

                    // Type id 13 takes the database path: storage index 2, connection details
                    // parsed from the stored string, and the database view.
                    if( fileFormatType == 13 )
                    {
                        // database connection
                        this.cbxStorageType.SelectedIndex = 2;

                        ImportDatabaseConnection connection = new ImportDatabaseConnection(fid.DatabaseConnection);
                        this.storageDatabaseConnection.SetDatabaseConnectionDetails(connection, false);
                        this.SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.Database, true);
                    }
                    else if ( fid.FtpLocationId != null )
                    {
                        // FTP takes precedence over a file location: with FtpLocationId set,
                        // FileLocationId is read as the target folder in the FTP combo instead of
                        // as a file system location.
                        this.SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.Ftp, true);
                        this.grdFtpLocs.DataBind();
                        this.grdFtpLocs.Selection.UnselectAll();
                        cbxStorageType.SelectedIndex = 1;
                        txtCurrentFTPLocation.Text = fid.FtpLocationName;
                        // The target folder combo has to be bound before the stored FileLocationId
                        // can be looked up in it.
                        LoadImportFTPFileLocations();
                        if( fid.FileLocationId != null )
                            cboImportFTPFileLocation.SelectedIndex = cboImportFTPFileLocation.Items.FindByValue(Convert.ToInt64(fid.FileLocationId)).Index;
                        // The earlier UnselectAll drops any leftover selection, so only the stored
                        // FTP row ends up selected.
                        this.grdFtpLocs.Selection.SelectRowByKey(fid.FtpLocationId.Value);
                    }
                    else if ( fid.FileLocationId != null )
                    {
                        this.SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.FileSystem, true);
                        this.grdFileLocs.DataBind();
                        this.grdFileLocs.Selection.UnselectAll();
                        cbxStorageType.SelectedIndex = 0;
                        txtCurrentFileLocation.Text = fid.LocationName;
                        // The file location row is both focused and selected, because SaveDetails
                        // reads the focused row for file system storage.
                        grdFileLocs.FocusedRowIndex = grdFileLocs.FindVisibleIndexByKeyValue(fid.FileLocationId);
                        this.grdFileLocs.Selection.SelectRowByKey(fid.FileLocationId.Value);
                    }

                }

                // The fields below are set whether or not the format was found.
                this.btnFIDFileExcFilter.Text = fid.FileExclusionFilter;
                this.txtFIDName.Text = fid.FileImportDefinition;
                this.txtFIDFileFilter.Text = fid.FileNameFilter;
                this.chkActive.Checked = fid.Enabled;
                this.chkPreventReloadOfFiles.Checked = fid.ImportFileOverwrite;
                this.txtFIDStageTableName.Text = fid.StagingTableName;
                this.txtFIDSourceTableName.Text = fid.SourceTableName;
                this.txtPostProcessingSP.Text = fid.PostProcessingRule;
                // A definition whose format is missing shows the scope clause. A type id of 0
                // hides the scope clause.
                if (format != null && format.FileTypeId == 0 )
                {
                    this.txtScopeRule.Text = fid.ScopeRule;
                    this.lblScopeClause.Visible = false;
                    this.txtScopeRule.Visible = false;
                }
                else
                {
                    this.txtScopeRule.Text = fid.ScopeRule;
                    lblScopeClause.Visible = true;
                    txtScopeRule.Visible = true;
                }
                this.chkIgnoreHistory.Checked = fid.IgnoreHistory;

                // Wrapping the single reference in a list and joining with ";" gives the same
                // text, and a null reference becomes an empty string.
                List<String> references = new System.Collections.Generic.List<string>() { fid.ExternalReference };
                this.ddeReferenceKey.Text = string.Join(";", references.ToArray());

                // The stored import type is trimmed and lower-cased, so " Update " selects index
                // 1; any value other than append, update or replace clears the combo.
                if ( fid.ImportType.Trim().ToLower() == "append" )
                    this.cboFIDImportType.SelectedIndex = 0;
                else if ( fid.ImportType.Trim().ToLower() == "update" )
                    this.cboFIDImportType.SelectedIndex = 1;
                else if ( fid.ImportType.Trim().ToLower() == "replace" )
                    this.cboFIDImportType.SelectedIndex = 2;
                else
                    this.cboFIDImportType.SelectedIndex = -1;

                // The schema and source table are set on this control's attribute data source and
                // on ImportMatchKeys before the match rule is loaded into it.
                this.setSourceTableParams(fid.SchemaName, fid.SourceTableName);
                ImportMatchKeys.setSourceTableParams(fid.SchemaName, fid.SourceTableName);
                ImportMatchKeys.LoadMatchingRuleDetails(fid.MatchRuleId);
            }
        }

        /// <summary>
        /// Loads a definition by id and fills the same form as the other overload. Unlike that
        /// overload, it shows the file system view for every non-database format, FTP included, and
        /// leaves the scope clause visibility as it is.
        /// </summary>
        protected void LoadFileImportDefinition( Int64 id )
        {
            ImportDataFileImportDefinitionAdmin fidAdmin = new ImportDataFileImportDefinitionAdmin(_ddlService);
            ImportDataFileImportDefinition fileDefinition = fidAdmin.GetFileImportDefinitionById(id);

            if ( fileDefinition != null )
            {
                LoadSchemas();
                if ( cboSchema.Items.FindByValue(Convert.ToInt32(fileDefinition.SchemaId)) != null )
                    cboSchema.SelectedIndex = cboSchema.Items.FindByValue(Convert.ToInt32(fileDefinition.SchemaId)).Index;

                ImportDataFileFormatAdmin ffAdmin = new ImportDataFileFormatAdmin(_ddlService);
                ImportDataFileFormat format = ffAdmin.GetFileFormatById(fileDefinition.FileFormatId);

                if ( format != null )
                {
                    cboFIDFileFormats.DataBind();
                    cboFIDFileFormats.SelectedIndex = cboFIDFileFormats.Items.FindByValue(format.FileFormaId).Index;

                    Int64 fileFormatType = format.FileTypeId;

                    // Same type id 13 rule as the other overload selects database storage.
                    if ( fileFormatType == 13 )
                    {
                        // database connection
                        this.cbxStorageType.SelectedIndex = 2;

                        ImportDatabaseConnection connection = new ImportDatabaseConnection(fileDefinition.DatabaseConnection);
                        this.storageDatabaseConnection.SetDatabaseConnectionDetails(connection, false);
                        this.SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.Database, true);

                    }
                    else
                    {
                        SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.FileSystem, true);

                        if ( fileDefinition.FtpLocationId != null ) // ftp
                        {
                            this.grdFtpLocs.DataBind();
                            this.grdFtpLocs.Selection.UnselectAll();
                            cbxStorageType.SelectedIndex = 1;
                            txtCurrentFTPLocation.Text = fileDefinition.FtpLocationName;
                            LoadImportFTPFileLocations();
                            if ( fileDefinition.FileLocationId != null )
                                cboImportFTPFileLocation.SelectedIndex = cboImportFTPFileLocation.Items.FindByValue(Convert.ToInt64(fileDefinition.FileLocationId)).Index;
                            this.grdFtpLocs.Selection.SelectRowByKey(fileDefinition.FtpLocationId.Value);
                        }
                        else if ( fileDefinition.FileLocationId != null ) // filesystem
                        {
                            this.grdFileLocs.DataBind();
                            this.grdFileLocs.Selection.UnselectAll();
                            cbxStorageType.SelectedIndex = 0;
                            txtCurrentFileLocation.Text = fileDefinition.LocationName;
                            grdFileLocs.FocusedRowIndex = grdFileLocs.FindVisibleIndexByKeyValue(fileDefinition.FileLocationId);
                            this.grdFileLocs.Selection.SelectRowByKey(fileDefinition.FileLocationId.Value);
                        }
                    }

                }


                this.btnFIDFileExcFilter.Text = fileDefinition.FileExclusionFilter;
                this.txtFIDName.Text = fileDefinition.FileImportDefinition;
                this.txtFIDFileFilter.Text = fileDefinition.FileNameFilter;
                this.chkActive.Checked = fileDefinition.Enabled;
                this.chkPreventReloadOfFiles.Checked = fileDefinition.ImportFileOverwrite;
                this.txtFIDStageTableName.Text = fileDefinition.StagingTableName;
                this.txtFIDSourceTableName.Text = fileDefinition.SourceTableName;
                this.txtPostProcessingSP.Text = fileDefinition.PostProcessingRule;
                this.txtScopeRule.Text = fileDefinition.ScopeRule;
                this.chkIgnoreHistory.Checked = fileDefinition.IgnoreHistory;

                List<String> references = new System.Collections.Generic.List<string>() { fileDefinition.ExternalReference };
                this.ddeReferenceKey.Text = string.Join(";", references.ToArray());

                if ( fileDefinition.ImportType.Trim().ToLower() == "append" )
                    this.cboFIDImportType.SelectedIndex = 0;
                else if ( fileDefinition.ImportType.Trim().ToLower() == "update" )
                    this.cboFIDImportType.SelectedIndex = 1;
                else if ( fileDefinition.ImportType.Trim().ToLower() == "replace" )
                    this.cboFIDImportType.SelectedIndex = 2;
                else
                    this.cboFIDImportType.SelectedIndex = -1;

                this.setSourceTableParams(fileDefinition.SchemaName, fileDefinition.FileImportDefinition);
                ImportMatchKeys.setSourceTableParams(fileDefinition.SchemaName, fileDefinition.SourceTableName);
                ImportMatchKeys.LoadMatchingRuleDetails(fileDefinition.MatchRuleId);

            }

        }

        /// <summary>
        /// Resets the definition form for a new entry: empty fields, both check boxes on, no
        /// schema, format, import type or storage, no match details or connection, and all three
        /// session entries cleared.
        /// </summary>
        protected void ClearFidControls()
        {
            this.cboFIDFileFormats.SelectedIndex = -1;

            this.LoadSchemas();
            this.cboSchema.SelectedIndex = -1;
            this.cboFIDImportType.SelectedIndex = -1;
            this.txtFIDName.Text = string.Empty;
            this.txtFIDFileFilter.Text = string.Empty;
            this.btnFIDFileExcFilter.Text = string.Empty;
            // New definitions default to active with reloading of files prevented.
            this.chkActive.Checked = true;
            this.chkPreventReloadOfFiles.Checked = true;
            this.txtFIDStageTableName.Text = string.Empty;
            this.txtFIDSourceTableName.Text = string.Empty;

            // Each location grid is rebound before its selection is cleared.
            this.grdFileLocs.DataBind();
            this.grdFileLocs.Selection.UnselectAll();
            this.cbxStorageType.SelectedIndex = -1;
            this.txtCurrentFTPLocation.Text = string.Empty;
            this.grdFtpLocs.DataBind();
            this.grdFtpLocs.Selection.UnselectAll();
            this.txtCurrentFileLocation.Text = string.Empty;
            ImportMatchKeys.ClearMatchingDetails();
            this.txtPostProcessingSP.Text = string.Empty;
            this.txtScopeRule.Text = string.Empty;
            this.ddeReferenceKey.Text = string.Empty;

            this.storageDatabaseConnection.ClearDatabaseConnectionDetails(false);
            this.storageDatabaseConnection.ClearFtpLocationDetails();

            // Callers that load a definition afterwards have to store it in Session again, as
            // cbpImportTabs_Callback does.
            Session[CurrentFidKey] = null;
            Session[StorageLocationViewKey] = null;
            Session["FixedLengthItems"] = null;
        }

        /// <summary>
        /// Points the attribute selection data source at a schema and table through the default
        /// values of its schema and entity parameters.
        /// </summary>
        public void setSourceTableParams( string sourceSchema, string sourceTable )
        {
            this.dsSourceAttributesForSelection.SelectParameters["schema"].DefaultValue = sourceSchema;
            this.dsSourceAttributesForSelection.SelectParameters["entity"].DefaultValue = sourceTable;
        }

        /// <summary>
        /// Appends one exclusion pattern from the addexclusion key to the exclusion list, separated
        /// by ";"; an empty parameter does nothing.
        /// </summary>
        protected void cbFIDFileExcFilter_CallBack( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            if ( e.Parameter.Length == 0 ) return;

            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            // E.g. adding "*.tmp" to an empty list gives "*.tmp", and then adding "*.bak" gives
            // "*.tmp;*.bak"; repeated patterns are not checked.
            if ( this.btnFIDFileExcFilter.Text == "" )
                this.btnFIDFileExcFilter.Text += callbackData["addexclusion"].ToString();
            else
                this.btnFIDFileExcFilter.Text += ";" + callbackData["addexclusion"].ToString();
        }


        #endregion
        #endregion

        #region File Format Controls
        /// <summary>
        /// After a new file format is created, rebinds the formats grid, selects the row whose id
        /// matches newfileformatid and collapses the first splitter pane.
        /// </summary>
        protected void grdFileFormats_CustomCallback( object sender, ASPxGridViewCustomCallbackEventArgs e )
        {
            ASPxGridView grid = sender as ASPxGridView;
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameters);

            if ( callbackData.ContainsKey("newfileformatid") )
            {
                grid.DataBind();
                grid.Selection.UnselectAll();

                // Ids are compared as strings, so the parameter has to match the text of the row
                // value exactly.
                for ( int i = 0; i < grid.VisibleRowCount; i++ )
                {
                    if ( grid.GetRowValues(i, "FileFormaId") != null )
                    {
                        if ( grid.GetRowValues(i, "FileFormaId").ToString() == callbackData["newfileformatid"].ToString() )
                        {
                            grid.Selection.SelectRow(i);
                            // A match moves the grid to its last page and collapses pane 0,
                            // whatever page the row is on.
                            grid.PageIndex = grid.PageCount - 1;
                            this.mainSplitter.Panes[0].Collapsed = true;
                        }
                    }
                }
            }
        }


        #region File Format Methods

        /// <summary>
        /// Creates the schemas behind a new data source: the source schema under the given name, a
        /// staging schema with "_stg" appended and, when none exists yet, a history schema with
        /// "_hdm". E.g. "Sales" gives "Sales", "Sales_stg" and "Sales_hdm".
        /// </summary>
        public static void CreateNewSchema( String schemaName )
        {
            DDLObjectManager ddlManager = new DDLObjectManager();

            // create new src schema
            String srcSchemaName = schemaName;
            String stgSchemaName = schemaName + "_stg";

            // All three data model managers use the application repository taken from the same
            // DDLObjectManager.
            SourceDataModelManager dmmSrc = new SourceDataModelManager(ddlManager.Repositories[DDLService.ApplicationRepositoryName()]);
            Schema newSrcSchema = dmmSrc.AddSchema(srcSchemaName);
            dmmSrc.CreateSchema(newSrcSchema);
            dmmSrc.Commit();
            // Source and staging schemas are committed before the link step, which finds both by
            // name in ddlManager.Schemas.
            ddlManager.Commit();

            // created new staging schema
            StagingDataModelManager dmmStg = new StagingDataModelManager(ddlManager.Repositories[DDLService.ApplicationRepositoryName()]);
            Schema newStgSchema = dmmStg.AddSchema(stgSchemaName);
            dmmStg.CreateSchema(newStgSchema);
            dmmStg.Commit();

            // link src and staging together
            ddlManager.Schemas[srcSchemaName].StagingSchema = ddlManager.Schemas[stgSchemaName];
            ddlManager.Schemas[stgSchemaName].SourceSchema = ddlManager.Schemas[srcSchemaName];
            // The two-way link between source and staging is committed on its own after both
            // schemas exist.
            ddlManager.Commit();

            // create history schema
            HistoricDataModelManager dmmHist = new HistoricDataModelManager(ddlManager.Repositories[DDLService.ApplicationRepositoryName()], SchemaTypeEnum.Historical);
            // When a schema with the history name already exists, nothing is created and it is not
            // linked to the new source schema; only a newly created history schema becomes its
            // HistorySchema.
            String histSchemaName = schemaName + "_hdm";
            Schema existingHistSchema = ddlManager.Schemas.Where(hs => hs.Name == histSchemaName).FirstOrDefault();
            if ( existingHistSchema == null )
            {
                Schema newHistSchema = dmmHist.AddSchema(histSchemaName);
                dmmHist.CreateSchema(newHistSchema, "dbo");
                dmmHist.Commit();
                newSrcSchema.HistorySchema = newHistSchema;
                dmmSrc.Commit();
                ddlManager.Commit();
            }

            SessionCommon.DdlManagerInstance = null;
        }


        /// <summary>
        /// Creates a file format from the popup fields and returns its new id as the callback
        /// result, or "-1" when the name is blank or holds invalid characters.
        /// </summary>
        protected void cbkCreateNewFileFormat_Callback( object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e )
        {
            string ffName = this.txtNewFileFormatName.Text;
            txtNewFileFormatName.IsValid = txtNewFileFormatName.Text.Trim().Length > 0 && !StringUtils.HasInvalidNameCharacters(ffName);
            if ( !this.txtNewFileFormatName.IsValid )
            {
                e.Result = "-1";
                return;
            }

            ImportDataFileFormat fileFormat = new ImportDataFileFormat();

            fileFormat.Description = ffName;
            // Empty numeric boxes count as 0, e.g. a blank data row saves DataRow 0; text that is
            // not a whole number makes Convert.ToInt32 throw.
            fileFormat.DataRow = Convert.ToInt32(string.IsNullOrEmpty(this.txtDataRow.Text) ? "0" : this.txtDataRow.Text);
            fileFormat.FileEndIdentifier = this.txtFileEnd.Text;
            fileFormat.FileStartIdentifier = this.txtFileStart.Text;

            // The combo value is unboxed straight to FileFormatType, so it must hold that enum or
            // an int; the fixed-length test then decides which sub type list is bound.
            ImportDataFileFormatTypeAdmin.FileFormatType selectedType = (ImportDataFileFormatTypeAdmin.FileFormatType) cboFileType.Value;
            bool fxLen = selectedType == ImportDataFileFormatTypeAdmin.FileFormatType.FixedLength;

            // The sub type list is rebound for the chosen type before cboDataSubType.Value is
            // read.
            this.LoadSubFileTypes(fxLen);
            fileFormat.FileSubType = Convert.ToInt32(cboDataSubType.Value ?? 0);
            fileFormat.FileTypeId = Convert.ToInt32(cboFileType.Value ?? 0);
            fileFormat.HasHeader = this.chkHeader.Checked;
            fileFormat.HeaderRow = Convert.ToInt32(string.IsNullOrEmpty(this.txtHeaderRow.Text) ? "0" : this.txtHeaderRow.Text);
            fileFormat.HeaderRowsToIgnore = Convert.ToInt32(string.IsNullOrEmpty(this.txtIgnoreHeaderRow.Text) ? "0" : this.txtIgnoreHeaderRow.Text);
            fileFormat.IgnoreAfterRow = Convert.ToInt32(string.IsNullOrEmpty(this.txtIgnoreDataRow.Text) ? "0" : this.txtIgnoreDataRow.Text);
            fileFormat.RowEndIdentifier = this.txtRowEnd.Text;
            fileFormat.RowStartIdentifier = this.txtRowStart.Text;
            fileFormat.TrailerRowsToIgnore = Convert.ToInt32(string.IsNullOrEmpty(this.txtIgnoreTrailerRow.Text) ? "0" : this.txtIgnoreTrailerRow.Text);
            // Formats created through this popup get visibility 1.
            fileFormat.Visibility = (int) 1;
            fileFormat.XsdFilePath = this.btnXSD.Text;
            fileFormat.XsltFilePath = this.btnXSLT.Text;
            if ( !string.IsNullOrEmpty(this.cbxTextQualifier.Text.ToString()) )
            {
                // The value "/t" stands for a tab; any other value contributes its first
                // character, which is stored twice, e.g. a double quote becomes a two-character
                // string of double quotes.
                char cQualifier = ((this.cbxTextQualifier.Value).ToString() == "/t") ? '\t' : ((this.cbxTextQualifier.Value).ToString())[0];
                fileFormat.TextQualifier = new string(cQualifier, 2);
            }
            if ( !string.IsNullOrEmpty(this.cboBodyDelimiters.Text.ToString()) )
            {
                // Delimiters are single characters: "/t" becomes a tab, and any other value must
                // be exactly one character for Convert.ToChar.
                fileFormat.BodyDelimiter = Convert.ToChar((this.cboBodyDelimiters.Value).ToString() == "/t" ? "\t" : (this.cboBodyDelimiters.Value).ToString());
            }
            if ( !string.IsNullOrEmpty(this.cboHeadDelimiters.Text.ToString()) )
            {
                fileFormat.HeaderDelimiter = Convert.ToChar((this.cboHeadDelimiters.Value).ToString() == "/t" ? "\t" : (this.cboHeadDelimiters.Value).ToString());
            }
            this.dsFileFormats.Select();
            ImportDataFileFormatAdmin admin = new ImportDataFileFormatAdmin(_ddlService);
            // The id returned by Add, as text, is the whole callback result.
            e.Result = admin.Add(fileFormat).ToString();

        }


        #endregion


        /// <summary>
        /// Returns the file format a database-stored definition uses, and null for any other
        /// storage type. The requested id wins when it names a database table format; otherwise the
        /// first database table format found is used, and when none exists one is created.
        /// </summary>
        public ImportDataFileFormat CreateAndOrGetFileFormat( Int64? fileFormatId, StorageDetail.StorageLocationTypeEnum locationType )
        {
            if ( locationType == StorageDetail.StorageLocationTypeEnum.Database )
            {
                // check if it already exists
                ImportDataFileFormatAdmin admin = new ImportDataFileFormatAdmin(_ddlService);
                ImportDataFileFormat database = null;
                // Only the formats returned for acquisition are searched.
                var formats = admin.GetFileFormatsForAcquisition();
                if ( fileFormatId != null )
                {
                    // The requested id is also checked against the database table type, so the id
                    // of a CSV or other format falls back to the first database table format.
                    if ( formats.Any(f => f.FileFormaId == fileFormatId && fileFormatId != null && f.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable) )
                    {
                        database = formats.FirstOrDefault(f => f.FileFormaId == fileFormatId && fileFormatId != null && f.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable);
                    }
                    else
                    {
                        database = formats.FirstOrDefault(f => f.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable);
                    }
                }
                else
                {
                    database = formats.FirstOrDefault(f => f.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable);
                }
                // Reached only when no database table format exists among the acquisition formats.
                if ( database == null )
                {
                    // The created format gets Visibility 3, apart from the 1 given to formats made
                    // by users, and takes the id Add returns.
                    database = new ImportDataFileFormat() { Description = "Remote Database Format", FileTypeId = (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable, Visibility = (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Both };
                    database.FileFormaId = admin.Add(database);
                }
                return database;
            }
            return null;
        }


        /// <summary>
        /// Main file format callback. Each key picks one branch: initialise, selectnewfileformat,
        /// insert, update, formatselect, formatselectbyid, savefixedLengthitems or
        /// refreshrecordtypelist. Both fixed-length messages are cleared first on every call.
        /// </summary>
        protected void cbpFileFormat_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            // clear messages when we reenter the tab
            lblSingleFixedMessage.Text = "";
            lblMultiFixedMessage.Text = "";

            if (callbackData.ContainsKey("initialise"))
            {
                // Entering the tab discards any unsaved fixed-length layout kept in Session.
                Session["FixedLengthItems"] = null;
                Int64 fileFormatId = 0;
                // The definition's chosen format decides the branch; with none chosen the id stays
                // 0, and a non-numeric value makes Int64.Parse throw.
                if (this.cboFIDFileFormats.SelectedItem != null)
                    fileFormatId = Int64.Parse(this.cboFIDFileFormats.SelectedItem.Value.ToString());
                // A format already chosen on the definition is selected in the grid and loaded,
                // and the type combo gets focus.
                if (fileFormatId > 0)
                {
                    this.pnlSelectSchema.Enabled = true;
                    this.pnlDataFileDefFields.Enabled = true;
                    this.btnNewSchema.Enabled = true;
                    this.btnFIDCustom.Enabled = true;
                    this.lblFileType.Enabled = true;
                    this.cboFileType.Enabled = true;
                    this.pnlXSD.Enabled = true;
                    this.pnlXSLT.Enabled = true;
                    this.pnlSubTypes.Enabled = true;
                    this.pnlDefFields.Enabled = true;
                    this.grdFileFormats.DataBind();
                    this.grdFileFormats.Selection.SelectRowByKey(fileFormatId);
                    LoadFileFormatControls(fileFormatId);
                    cboFileType.Focus();
                }
                else                                     // new format selected
                {
                    // With no chosen format, the first grid row is selected and loaded when the
                    // grid has any rows.
                    this.pnlSelectSchema.Enabled = true;
                    this.pnlDataFileDefFields.Enabled = true;
                    this.btnNewSchema.Enabled = true;
                    this.btnFIDCustom.Enabled = true;

                    grdFileFormats.Selection.SelectRow(0);
                    List<Object> ffIDs = grdFileFormats.GetSelectedFieldValues("FileFormaId");

                    if (ffIDs.Count > 0)
                    {
                        Int64 fileFormatId2 = Convert.ToInt64(ffIDs[0]);
                        LoadFileFormatControls(fileFormatId2);
                    }
                }
            }
            else if (callbackData.ContainsKey("selectnewfileformat"))
            {
                // Selects the grid row whose id equals the parameter text, jumping to the last
                // page on a match, then clears the format controls and loads that format by id.
                this.grdFileFormats.DataBind();
                this.grdFileFormats.Selection.UnselectAll();
                for (int i = 0; i < grdFileFormats.VisibleRowCount; i++)
                {
                    if (grdFileFormats.GetRowValues(i, "FileFormaId") != null)
                    {
                        if (grdFileFormats.GetRowValues(i, "FileFormaId").ToString() == callbackData["selectnewfileformat"].ToString())
                        {
                            grdFileFormats.Selection.SelectRow(i);
                            grdFileFormats.PageIndex = grdFileFormats.PageCount - 1;
                        }
                    }
                }
                // Clearing comes after selection but before loading, so no value from the previous
                // format is left beside the loaded ones.
                ClearAllFileFormatControls();
                this.pnlSelectSchema.Enabled = true;
                this.pnlDataFileDefFields.Enabled = true;
                this.btnNewSchema.Enabled = true;
                this.btnFIDCustom.Enabled = true;

                LoadFileFormatControls(Convert.ToInt64(callbackData["selectnewfileformat"]));
                cboFileType.Focus();
            }
            else if (callbackData.ContainsKey("insert"))
            {
            }
            else if (callbackData.ContainsKey("update"))
            {
                // The name must be non-blank and free of invalid characters; otherwise nothing is
                // saved and the editor shows as invalid.
                txtFileFormatName.IsValid = txtFileFormatName.Text.Trim().Length > 0 && !StringUtils.HasInvalidNameCharacters(txtFileFormatName.Text);
                if (!txtFileFormatName.IsValid) return;

                ImportDataFileFormatAdmin admin = new ImportDataFileFormatAdmin(_ddlService);

                // The selected grid row decides between update and add, as in SaveDetails.
                List<Object> ffIDs = grdFileFormats.GetSelectedFieldValues("FileFormaId");

                ImportDataFileFormat fileFormat;

                if (ffIDs.Count > 0)
                {
                    fileFormat = admin.GetFileFormatById(Convert.ToInt64(ffIDs[0]));
                }
                else
                {
                    fileFormat = new ImportDataFileFormat();
                }

                // Same parsing rules as the create popup: blank boxes become 0 and non-numeric
                // text throws.
                fileFormat.DataRow = Convert.ToInt32(string.IsNullOrEmpty(this.txtDataRow.Text) ? "0" : this.txtDataRow.Text);

                fileFormat.Description = this.txtFileFormatName.Text;
                this.txtFileFormatName.IsValid = true;
                fileFormat.FileEndIdentifier = this.txtFileEnd.Text;
                fileFormat.FileStartIdentifier = this.txtFileStart.Text;

                ImportDataFileFormatTypeAdmin.FileFormatType selectedType = (ImportDataFileFormatTypeAdmin.FileFormatType) cboFileType.Value;
                bool fxLen = selectedType == ImportDataFileFormatTypeAdmin.FileFormatType.FixedLength;
                // The sub type list is rebound for the current type before its value is read.
                this.LoadSubFileTypes(fxLen);
                fileFormat.FileSubType = Convert.ToInt32(cboDataSubType.Value ?? 0);
                fileFormat.FileTypeId = Convert.ToInt32(cboFileType.Value ?? 0);
                fileFormat.HasHeader = this.chkHeader.Checked;
                fileFormat.HeaderRow = Convert.ToInt32(string.IsNullOrEmpty(this.txtHeaderRow.Text) ? "0" : this.txtHeaderRow.Text);
                fileFormat.HeaderRowsToIgnore = Convert.ToInt32(string.IsNullOrEmpty(this.txtIgnoreHeaderRow.Text) ? "0" : this.txtIgnoreHeaderRow.Text);
                fileFormat.IgnoreAfterRow = Convert.ToInt32(string.IsNullOrEmpty(this.txtIgnoreDataRow.Text) ? "0" : this.txtIgnoreDataRow.Text);
                fileFormat.RowEndIdentifier = this.txtRowEnd.Text;
                fileFormat.RowStartIdentifier = this.txtRowStart.Text;
                fileFormat.TrailerRowsToIgnore = Convert.ToInt32(string.IsNullOrEmpty(this.txtIgnoreTrailerRow.Text) ? "0" : this.txtIgnoreTrailerRow.Text);

                fileFormat.XsdFilePath = this.btnXSD.Text;
                fileFormat.XsltFilePath = this.btnXSLT.Text;

                // Qualifier and delimiters follow the same "/t" and single-character rules as
                // cbkCreateNewFileFormat_Callback; a blank combo leaves the stored value of an
                // existing format unchanged.
                if (!string.IsNullOrEmpty(this.cbxTextQualifier.Text.ToString()))
                {
                    char cQualifier = ((this.cbxTextQualifier.Value).ToString() == "/t") ? '\t' : ((this.cbxTextQualifier.Value).ToString())[0];
                    fileFormat.TextQualifier = new string(cQualifier, 2);
                }

                if (!string.IsNullOrEmpty(this.cboHeadDelimiters.Text.ToString()))
                {
                    fileFormat.HeaderDelimiter = Convert.ToChar((this.cboHeadDelimiters.Value).ToString() == "/t" ? "\t" : (this.cboHeadDelimiters.Value).ToString());
                }

                if (!string.IsNullOrEmpty(this.cboBodyDelimiters.Text.ToString()))
                {
                    fileFormat.BodyDelimiter = Convert.ToChar((this.cboBodyDelimiters.Value).ToString() == "/t" ? "\t" : (this.cboBodyDelimiters.Value).ToString());
                }
                // Saving through this branch always sets visibility 1.
                fileFormat.Visibility = (int)1;

                // An id above zero updates the stored format; otherwise it is added.
                if (fileFormat.FileFormaId > 0)
                {
                    admin.Update(fileFormat);
                }
                else
                {
                    Int64 formatId = admin.Add(fileFormat);
                    // set selected Fid to the new Id
                    this.grdFileImportDefs.DataBind();
                    this.grdFileImportDefs.Selection.SelectRowByKey(formatId);
                }

                // Reapplies the enabled and read-only states for the saved type.
                EnableFileFormatControls(Convert.ToInt64(cboFileType.Value));

            }
            else if (callbackData.ContainsKey("formatselect"))
            {
                // Loads the format selected in the grid; with no selection only the panels are
                // enabled.
                this.pnlSelectSchema.Enabled = true;
                this.pnlDataFileDefFields.Enabled = true;
                this.btnNewSchema.Enabled = true;
                this.btnFIDCustom.Enabled = true;

                List<Object> ffIDs = grdFileFormats.GetSelectedFieldValues("FileFormaId");

                if (ffIDs.Count > 0)
                {
                    LoadFileFormatControls(Convert.ToInt64(ffIDs[0]));
                }
            }
            else if (callbackData.ContainsKey("formatselectbyid"))
            {
                // Loads a format by the id in the parameter without changing the grid selection.
                this.pnlSelectSchema.Enabled = true;
                this.pnlDataFileDefFields.Enabled = true;
                this.btnNewSchema.Enabled = true;
                this.btnFIDCustom.Enabled = true;
                LoadFileFormatControls(Convert.ToInt64(callbackData["formatselectbyid"]));
                cboFileType.Focus();
            }
            else if( callbackData.ContainsKey("savefixedLengthitems") )
            {
                // Saves the fixed-length layout held in Session as a record type and links it to
                // the last selected format; nothing happens when there is no layout list or no
                // selected format.
                if ( Session["FixedLengthItems"] != null )
                {
                    using ( SimpleDataAccess sda = new SimpleDataAccess((SqlConnection) this._ddlService.DataContext.Connection) )
                    {
                        FileRecordType recordType = new FileRecordType(sda.Connection);
                        List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
                        List<Object> ffIDs = grdFileFormats.GetSelectedFieldValues("FileFormaId");
                        if ( ffIDs.Count == 0 )
                            return;
                        // The last selected id is unboxed straight to Int64, so the key values
                        // must be boxed Int64 values.
                        Int64 fileFormatId = (Int64)ffIDs[ffIDs.Count - 1];

                        // The fixed-length sub types are rebound before cboDataSubType.Text is
                        // tested against the two record type names.
                        this.LoadSubFileTypes(true);
                        switch ( this.cboDataSubType.Text )
                        {
                            case "ImportFixedLengthFlatFileSingleRecordType":
                                // Commits any row still being edited, so the session list and the
                                // grid summary include it.
                                this.completeEdit(this.grdFixedSingle);
                                // The grid's first total summary value is compared with the total
                                // in the spin box; e.g. a summary of 80 against a set total of 80
                                // saves the layout, while 78 is refused.
                                int srecordTotalLength = Convert.ToInt32(this.grdFixedSingle.GetTotalSummaryValue(this.grdFixedSingle.TotalSummary[0]));
                                if ( srecordTotalLength == Convert.ToInt32(this.spinTotalFixedLen.Value) )
                                {
                                    layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];

                                    recordType.TotalLength = Convert.ToInt32(this.spinTotalFixedLen.Value);
                                    // A single record type layout is saved without a record type
                                    // code.
                                    recordType.RecordTypeCode = null;
                                    recordType.FixedLengthItems = layoutItems;
                                    long resultRecordType = FileRecordType.AddFileRecordType(recordType);
                                    // The new record type is linked only when the format id is
                                    // positive.
                                    if ( fileFormatId > 0 )
                                        FileRecordType.AssignRecordTypeToFileFormat(resultRecordType, fileFormatId, sda.Connection);
                                    this.EnableFileFormatControls(Convert.ToInt64(cboFileType.Value));
                                    this.fixedMultiGroupBox.HeaderText = this.cboFileType.Text + " : " + this.cboDataSubType.Text;
                                }
                                else
                                {
                                    // On a mismatch nothing is saved, and the controls are set so
                                    // the fixed-length tab stays open with the single layout panel
                                    // showing.
                                    lblSingleFixedMessage.Text = "Total length of layout items does not equal set amount.";
                                    this.pnlXSD.Enabled = false;
                                    this.pnlXSLT.Enabled = false;
                                    this.pnlSubTypes.Enabled = true;
                                    this.pagFileTypes.TabPages[1].Enabled = false;
                                    this.pagFileTypes.TabPages[2].Enabled = true;
                                    ((ASPxPanel) this.pagFileTypes.TabPages[1].FindControl("pnlFixedSingleFields")).Visible = true;
                                    ((ASPxPanel) this.pagFileTypes.TabPages[1].FindControl("pnlFixedMultiFields")).Visible = false;
                                    this.fixedSingleGroupBox.HeaderText = this.cboFileType.Text + " : " + this.cboDataSubType.Text;
                                }

                                break;

                            case "ImportFixedLengthFlatFileMultipleRecordType":
                                // Commits a pending row edit in the multi grid before its totals
                                // are read.
                                this.completeEdit(this.grdFixedMulti);

                                // Rebinds the record type list before its text is split.
                                LoadRecordTypeList();

                                int recordTotalLength = Convert.ToInt32(this.grdFixedMulti.GetTotalSummaryValue(this.grdFixedMulti.TotalSummary[0]));
                                // The selected record type's text must hold a code and a length
                                // separated by ";", e.g. "HDR; 80" gives code "HDR" and length 80;
                                // the summary must equal that length, and text without ";" makes
                                // the index throw.
                                if ( recordTotalLength == Convert.ToInt32( ( (this.cboRecordTypes.Text).Split(';'))[1].Trim() ) )
                                {
                                    layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];

                                    recordType.FileRecordTypeId = Convert.ToInt64(this.cboRecordTypes.Value);
                                    recordType.RecordTypeCode = (this.cboRecordTypes.Text).Split(';')[0].Trim();
                                    recordType.FixedLengthItems = layoutItems;
                                    recordType.TotalLength = recordTotalLength;
                                    long resultRecordType = FileRecordType.AddFileRecordType(recordType);
                                    if ( fileFormatId > 0 )
                                        FileRecordType.AssignRecordTypeToFileFormat(resultRecordType, fileFormatId, sda.Connection);
                                    this.EnableFileFormatControls(Convert.ToInt64(cboFileType.Value));
                                    this.fixedMultiGroupBox.HeaderText = this.cboFileType.Text + " : " + this.cboDataSubType.Text;
                                }
                                else
                                {
                                    lblMultiFixedMessage.Text = "Total length of layout items does not equal length set in record type.";
                                    this.pnlXSD.Enabled = false;
                                    this.pnlXSLT.Enabled = false;
                                    this.pnlSubTypes.Enabled = true;
                                    this.pagFileTypes.TabPages[1].Enabled = false;
                                    this.pagFileTypes.TabPages[2].Enabled = true;
                                    ((ASPxPanel) this.pagFileTypes.TabPages[1].FindControl("pnlFixedSingleFields")).Visible = false;
                                    ((ASPxPanel) this.pagFileTypes.TabPages[1].FindControl("pnlFixedMultiFields")).Visible = true;
                                    this.fixedSingleGroupBox.HeaderText = this.cboFileType.Text + " : " + this.cboDataSubType.Text;
                                }

                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            else if ( callbackData.ContainsKey("refreshrecordtypelist") )
            {
                // Reapplies the controls for the current type, which for fixed length can reload
                // the layout and the record type list, then selects the record type with the given
                // id.
                this.EnableFileFormatControls(Convert.ToInt64(cboFileType.Value));
                Int64 recordTypeId = Convert.ToInt64(callbackData["refreshrecordtypelist"]);
                this.cboRecordTypes.SelectedIndex = cboRecordTypes.Items.FindByValue(recordTypeId).Index;
            }

        }

        /// <summary>
        /// clear file format controls
        /// </summary>
        protected void ClearAllFileFormatControls()
        {
            // Resets every format editor to blank or "0", drops the fixed-length layout in Session
            // and clears the definition message.
            this.txtFileFormatName.Text = string.Empty;
            this.cboFileType.SelectedIndex = -1;
            this.cboDataSubType.SelectedIndex = -1;
            this.cboHeadDelimiters.SelectedIndex = -1;
            this.txtHeaderRow.Text = "0";
            this.txtIgnoreHeaderRow.Text = "0";
            this.txtIgnoreDataRow.Text = "0";
            this.txtIgnoreTrailerRow.Text = "0";
            this.txtFileEnd.Text = string.Empty;
            this.txtFileStart.Text = string.Empty;
            this.txtRowEnd.Text = "0";
            this.txtRowStart.Text = "0";
            this.txtDataRow.Text = "0";
            this.chkHeader.Checked = false;
            this.cbxTextQualifier.SelectedIndex = -1;
            this.cboBodyDelimiters.SelectedIndex = -1;
            this.btnXSD.Text = string.Empty;
            this.btnXSLT.Text = string.Empty;
            Session["FixedLengthItems"] = null;
            lblMessage.Text = "";
        }

        /// <summary>
        /// Reapplies the control states for the file type sent under changetype; other keys are
        /// ignored.
        /// </summary>
        protected void cbpResetFileFormatFields_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);
            if (callbackData.ContainsKey("changetype"))
            {
                this.EnableFileFormatControls(Convert.ToInt32(callbackData["changetype"].ToString()));
                return;
            }
        }

        /// <summary>
        /// Loads a stored format into the editors. Every control is first enabled and made
        /// editable, so read-only states left by a previous type do not carry over;
        /// EnableFileFormatControls then applies the rules for this format's type.
        /// </summary>
        protected void LoadFileFormatControls(Int64 formatId)
        {
            EnableAllControls();
            ImportDataFileFormatAdmin formatAdmin = new ImportDataFileFormatAdmin(_ddlService);
            ImportDataFileFormat format = formatAdmin.GetFileFormatById(formatId);
            this.txtDataRow.Text = format.DataRow.ToString();
            this.txtFileFormatName.Text = format.Description;
            this.txtFileEnd.Text = format.FileEndIdentifier;
            this.txtFileStart.Text = format.FileStartIdentifier;
            // A type id missing from the list leaves the type combo unchanged.
            if (cboFileType.Items.FindByValue((int)format.FileTypeId) != null)
                cboFileType.SelectedIndex = cboFileType.Items.FindByValue((int)format.FileTypeId).Index;
            // The sub type list is bound for fixed length or for the other types before the stored
            // sub type is looked up; an unknown sub type leaves the combo empty.
            if ((int)format.FileTypeId == (int) ImportDataFileFormatTypeAdmin.FileFormatType.FixedLength)
            {
                LoadSubFileTypes(true);
                cboDataSubType.SelectedIndex = -1;
                if (cboDataSubType.Items.FindByValue((int)format.FileSubType) != null)
                    cboDataSubType.SelectedIndex = cboDataSubType.Items.FindByValue((int)format.FileSubType).Index;
            }
            else
            {
                LoadSubFileTypes(false);
                cboDataSubType.SelectedIndex = -1;
                if (cboDataSubType.Items.FindByValue((int)format.FileSubType) != null)
                    cboDataSubType.SelectedIndex = cboDataSubType.Items.FindByValue((int)format.FileSubType).Index;
            }

            this.chkHeader.Checked = format.HasHeader;
            this.txtHeaderRow.Text = format.HeaderRow.ToString();
            this.txtIgnoreHeaderRow.Text = format.HeaderRowsToIgnore.ToString();
            this.txtIgnoreDataRow.Text = format.IgnoreAfterRow.ToString();
            this.txtRowEnd.Text = format.RowEndIdentifier;
            this.txtRowStart.Text = format.RowStartIdentifier;
            this.txtIgnoreTrailerRow.Text = format.TrailerRowsToIgnore.ToString();
            this.btnXSD.Text = format.XsdFilePath;
            this.btnXSLT.Text = format.XsltFilePath;

            // Only the first character of the stored qualifier is matched; a tab selects the item
            // whose text is "tab".
            if (!string.IsNullOrEmpty(format.TextQualifier) && format.TextQualifier[0] == '\t')
            {
                this.cbxTextQualifier.SelectedIndex = this.cbxTextQualifier.Items.FindByText("tab").Index;
            }
            else if (!string.IsNullOrEmpty(format.TextQualifier))
            {
                if (this.cbxTextQualifier.Items.FindByValue(format.TextQualifier[0].ToString()) != null)
                    this.cbxTextQualifier.SelectedIndex = this.cbxTextQualifier.Items.FindByValue((format.TextQualifier[0].ToString())).Index;
            }
            char bDelimiter = format.BodyDelimiter;
            // Character code 9 is the tab, selected by its "tab" text; other delimiters are
            // matched by value and stay unselected when not in the list.
            if (bDelimiter == 9)
            {
                this.cboBodyDelimiters.SelectedIndex = this.cboBodyDelimiters.Items.FindByText("tab").Index;
            }
            else if (this.cboBodyDelimiters.Items.FindByValue( format.BodyDelimiter.ToString()) != null)
                this.cboBodyDelimiters.SelectedIndex = this.cboBodyDelimiters.Items.FindByValue((format.BodyDelimiter.ToString())).Index;
            char hDelimiter = format.HeaderDelimiter;
            if (hDelimiter == 9)
            {
                this.cboHeadDelimiters.SelectedIndex = this.cboHeadDelimiters.Items.FindByText("tab").Index;
            }
            else if (this.cboHeadDelimiters.Items.FindByValue(format.HeaderDelimiter.ToString()) != null)
                this.cboHeadDelimiters.SelectedIndex = this.cboHeadDelimiters.Items.FindByValue((format.HeaderDelimiter.ToString())).Index;

            // For CSV, PDF, XML, unlisted types and flat text with an unlisted sub type this
            // resets the delimiter and qualifier combos to their first items, and the
            // fixed-width-from-database sub type clears them, so the values just loaded survive
            // only in the remaining cases.
            this.EnableFileFormatControls(format.FileTypeId);

            // Marks the name editor invalid at once when the stored description is blank or holds
            // invalid characters.
            this.txtFileFormatName.IsValid = txtFileFormatName.Text.Trim().Length > 0 && !StringUtils.HasInvalidNameCharacters(txtFileFormatName.Text);
        }

        /// <summary>
        /// Loads the record type linked to a format into the fixed-length grids, binding the
        /// fixed-length sub types first so the grid choice can test the sub type text.
        /// </summary>
        protected void LoadFixedDetails(Int64 fileformatId)
        {
            using ( SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()) )
            {
                FileRecordType recordType = FileRecordType.GetRecordTypeByFileFormat(fileformatId, sda.Connection);
                this.LoadSubFileTypes(true);
                this.LoadFixedDetailsGrid(recordType);
            }
        }

        /// <summary>
        /// Reloads the fixed-length grid for the record type id sent under refreshById.
        /// </summary>
        protected void cbpRefreshFixedDetails_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            if (callbackData.ContainsKey("refreshById"))
            {
                Int64 layoutId = Convert.ToInt64(callbackData["refreshById"]);
                using ( SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()) )
                {
                    FileRecordType recordType = FileRecordType.GetByRecordTypeStatic(layoutId, sda.Connection);

                    this.LoadFixedDetailsGrid(recordType);
                }
            }
        }

        /// <summary>
        /// Shows a record type's layout in the single or multi grid and stores its items as the
        /// session layout list; a null record type changes nothing.
        /// </summary>
        protected void LoadFixedDetailsGrid( FileRecordType frt )
        {
            if ( frt != null )
            {
                // The sub type text is compared with the enum name; any other text, including
                // none, goes to the multi grid.
                if ( this.cboDataSubType.Text == EnumExtensions.GetName(AcquisitionHelper.ImportFileTypes.ImportFixedLengthFlatFileSingleRecordType) )
                {
                    this.fixedSingleGroupBox.HeaderText = this.cboFileType.Text + " : " + this.cboDataSubType.Text;

                    spinTotalFixedLen.Value = frt.TotalLength;
                    this.grdFixedSingle.DataSource = frt.FixedLengthItems;
                    this.grdFixedSingle.DataBind();
                }
                else
                {
                    // The record type list is rebound first so the record type can be selected; an
                    // id not in the list clears the selection.
                    this.LoadRecordTypeList();
                    this.fixedMultiGroupBox.HeaderText = this.cboFileType.Text + " : " + this.cboDataSubType.Text;
                    if (this.cboRecordTypes.Items.FindByValue(frt.FileRecordTypeId) != null )
                        this.cboRecordTypes.SelectedIndex = this.cboRecordTypes.Items.FindByValue(frt.FileRecordTypeId).Index;
                    else
                        this.cboRecordTypes.SelectedIndex = -1;
                    this.grdFixedMulti.DataSource = frt.FixedLengthItems;
                    this.grdFixedMulti.DataBind();
                }
                // The grid and Session now hold the same list object, so the row handlers that
                // change the session list change what the grid shows after rebinding.
                Session["FixedLengthItems"] = frt.FixedLengthItems;
            }
        }

        /// <summary>
        /// Sets which format panels and tabs are usable and which fields are read-only for a file
        /// type, after casting the long to the FileFormatType enum. Fixed length enables tab 2 and
        /// disables tab 1, the other listed types do the reverse, and DatabaseTable changes
        /// nothing.
        /// </summary>
        protected void EnableFileFormatControls( long filetype )
        {
            List<Object> ffIDs;
            ImportDataFileFormatTypeAdmin.FileFormatType enumTypeSelect = (ImportDataFileFormatTypeAdmin.FileFormatType) (int)filetype;
            switch ( enumTypeSelect )
            {
                // CSV enables the XSD and XSLT panels, clears the sub type and resets both
                // delimiter combos and the qualifier to their first items.
                case ImportDataFileFormatTypeAdmin.FileFormatType.CSV:
                    this.LoadSubFileTypes(false);
                    this.lblSingleFixedMessage.Text = "";
                    this.lblMultiFixedMessage.Text = "";

                    this.pnlXSD.Enabled = true;
                    this.pnlXSLT.Enabled = true;
                    this.cboDataSubType.Text = string.Empty;
                    this.cboDataSubType.SelectedIndex = -1;                    
                    this.pnlSubTypes.Enabled = false;
                    this.pnlDefFields.Enabled = false;
                    this.cboHeadDelimiters.SelectedIndex = 0;
                    this.cboBodyDelimiters.SelectedIndex = 0;
                    this.cbxTextQualifier.SelectedIndex = 0;
                    this.pagFileTypes.TabPages[1].Enabled = true;
                    this.pagFileTypes.TabPages[2].Enabled = false;
                    break;
                // Flat text files keep the sub type panel open and set read-only fields by the sub
                // type name; an unknown or empty sub type disables the definition fields and
                // resets the delimiters and qualifier.
                case ImportDataFileFormatTypeAdmin.FileFormatType.FlatTextFile:
                    this.LoadSubFileTypes(false);
                    this.lblSingleFixedMessage.Text = "";
                    this.lblMultiFixedMessage.Text = "";
                    this.pnlXSD.Enabled = false;
                    this.pnlXSLT.Enabled = false;
                    this.pnlSubTypes.Enabled = true;
                    this.pagFileTypes.TabPages[1].Enabled = true;
                    this.pagFileTypes.TabPages[2].Enabled = false;
                    switch (this.cboDataSubType.Text)
                    {
                        case "ImportDelimitedFlatFileWithHeaderRow":
                            this.pnlDefFields.Enabled = true;
                            this.txtHeaderRow.ReadOnly = false;
                            this.txtIgnoreHeaderRow.ReadOnly = false;
                            this.txtIgnoreDataRow.ReadOnly = false;
                            this.txtIgnoreTrailerRow.ReadOnly = false;
                            this.txtFileEnd.ReadOnly = false;
                            this.txtFileStart.ReadOnly = false;
                            this.txtRowEnd.ReadOnly = false;
                            this.txtRowStart.ReadOnly = false;
                            this.txtDataRow.ReadOnly = false;
                            break;
                        // The metadata-file sub types lock the file and row start and end
                        // identifiers and leave the header row box as it was.
                        case "ImportDelimitedFlatFileWithHorizontalMetadataFile":
                        case "ImportDelimitedFlatFileWithVerticalMetadataFile":
                            this.pnlDefFields.Enabled = true;
                            this.txtIgnoreHeaderRow.ReadOnly = false;
                            this.txtIgnoreDataRow.ReadOnly = false;
                            this.txtIgnoreTrailerRow.ReadOnly = false;
                            this.txtFileEnd.ReadOnly = true;
                            this.txtFileStart.ReadOnly = true;
                            this.txtRowEnd.ReadOnly = true;
                            this.txtRowStart.ReadOnly = true;
                            this.txtDataRow.ReadOnly = false;
                            break;
                        case "ImportDelimitedFlatFileWithNoMetadata":
                            this.pnlDefFields.Enabled = true;
                            this.txtHeaderRow.ReadOnly = false;
                            this.txtIgnoreHeaderRow.ReadOnly = false;
                            this.txtIgnoreDataRow.ReadOnly = false;
                            this.txtIgnoreTrailerRow.ReadOnly = false;
                            this.txtFileEnd.ReadOnly = true;
                            this.txtFileStart.ReadOnly = true;
                            this.txtRowEnd.ReadOnly = true;
                            this.txtRowStart.ReadOnly = true;
                            this.txtDataRow.ReadOnly = false;
                            break;

                        case "ImportRawText":
                            this.pnlDefFields.Enabled = true;
                            this.txtHeaderRow.ReadOnly = false;
                            this.txtIgnoreHeaderRow.ReadOnly = false;
                            this.txtIgnoreDataRow.ReadOnly = false;
                            this.txtIgnoreTrailerRow.ReadOnly = false;
                            this.txtFileEnd.ReadOnly = true;
                            this.txtFileStart.ReadOnly = true;
                            this.txtRowEnd.ReadOnly = true;
                            this.txtRowStart.ReadOnly = true;
                            this.txtDataRow.ReadOnly = false;
                            break;

                        case "ImportDelimitedFlatFileWithRowDefinitionFromDB":
                            this.pnlDefFields.Enabled = true;
                            this.txtHeaderRow.ReadOnly = false;
                            this.txtIgnoreHeaderRow.ReadOnly = false;
                            this.txtIgnoreDataRow.ReadOnly = false;
                            this.txtIgnoreTrailerRow.ReadOnly = false;
                            this.txtFileEnd.ReadOnly = true;
                            this.txtFileStart.ReadOnly = true;
                            this.txtRowEnd.ReadOnly = true;
                            this.txtRowStart.ReadOnly = true;
                            this.txtDataRow.ReadOnly = false;
                            break;

                        // Fixed width with database row definitions also locks and clears the
                        // qualifier and both delimiter combos and hides their drop-down buttons;
                        // EnableAllControls undoes this.
                        case "ImportFixedWidthFlatFileWithRowDefinitionFromDB":
                            this.pnlDefFields.Enabled = true;
                            this.cbxTextQualifier.ReadOnly = true;
                            this.cbxTextQualifier.SelectedIndex = -1;
                            this.cbxTextQualifier.DropDownButton.Visible = false;
                            this.cboBodyDelimiters.ReadOnly = true;
                            this.cboBodyDelimiters.SelectedIndex = -1;
                            this.cboBodyDelimiters.DropDownButton.Visible = false;
                            this.cboHeadDelimiters.ReadOnly = true;
                            this.cboHeadDelimiters.SelectedIndex = -1;
                            this.cboHeadDelimiters.DropDownButton.Visible = false;
                            this.txtHeaderRow.ReadOnly = false;
                            this.txtIgnoreHeaderRow.ReadOnly = false;
                            this.txtIgnoreDataRow.ReadOnly = false;
                            this.txtIgnoreTrailerRow.ReadOnly = false;
                            this.txtFileEnd.ReadOnly = true;
                            this.txtFileStart.ReadOnly = true;
                            this.txtRowEnd.ReadOnly = true;
                            this.txtRowStart.ReadOnly = true;
                            this.txtDataRow.ReadOnly = false;
                            break;
                        default:
                            this.pnlDefFields.Enabled = false;

                            this.cboHeadDelimiters.SelectedIndex = 0;
                            this.cboBodyDelimiters.SelectedIndex = 0;
                            this.cbxTextQualifier.SelectedIndex = 0;
                            break;
                    }
                    break;

                // Fixed length opens the sub type panel and layout tab, then shows the single or
                // the multi layout panel by sub type; any other sub type text clears the combo.
                case ImportDataFileFormatTypeAdmin.FileFormatType.FixedLength:
                    this.pnlXSD.Enabled = false;
                    this.pnlXSLT.Enabled = false;
                    this.pnlSubTypes.Enabled = true;
                    this.pagFileTypes.TabPages[1].Enabled = false;
                    this.pagFileTypes.TabPages[2].Enabled = true;
                    ffIDs = grdFileFormats.GetSelectedFieldValues("FileFormaId");
                    Session["FixedLengthItems"] = null;
                    // Always reloads the layout for the last selected file format and clears the
                    // session list first, so switching to fixed width discards unsaved layout
                    // rows. No layout is loaded if no format row is selected.
                    if ( ffIDs.Count > 0 )
                        this.LoadFixedDetails(Convert.ToInt64(ffIDs[ffIDs.Count - 1]));

                    switch (this.cboDataSubType.Text)
                    {
                        case "ImportFixedLengthFlatFileSingleRecordType":
                            ((ASPxPanel)this.pagFileTypes.TabPages[1].FindControl("pnlFixedSingleFields")).Visible = true;
                            ((ASPxPanel)this.pagFileTypes.TabPages[1].FindControl("pnlFixedMultiFields")).Visible = false;
                            break;

                        case "ImportFixedLengthFlatFileMultipleRecordType":
                            ((ASPxPanel)this.pagFileTypes.TabPages[1].FindControl("pnlFixedSingleFields")).Visible = false;
                            ((ASPxPanel)this.pagFileTypes.TabPages[1].FindControl("pnlFixedMultiFields")).Visible = true;
                            break;

                        default:
                            this.cboDataSubType.Text = "";
                            this.cboDataSubType.SelectedIndex = -1;
                            break;
                    }
                    break;
                // PDF gets the same reset as CSV, except that the XSD and XSLT panels stay
                // disabled.
                case ImportDataFileFormatTypeAdmin.FileFormatType.PDF:
                    this.LoadSubFileTypes(false);
                    this.lblSingleFixedMessage.Text = "";
                    this.lblMultiFixedMessage.Text = "";
                    this.pnlXSD.Enabled = false;
                    this.pnlXSLT.Enabled = false;
                    this.cboDataSubType.Text = string.Empty;
                    this.cboDataSubType.SelectedIndex = -1;
                    this.pnlSubTypes.Enabled = false;
                    this.pnlDefFields.Enabled = false;
                    this.cboHeadDelimiters.SelectedIndex = 0;
                    this.cboBodyDelimiters.SelectedIndex = 0;
                    this.cbxTextQualifier.SelectedIndex = 0;
                    this.pagFileTypes.TabPages[1].Enabled = true;
                    this.pagFileTypes.TabPages[2].Enabled = false;
                    break;

                // XML and every value without its own case share this reset.
                case ImportDataFileFormatTypeAdmin.FileFormatType.XML:
                default:
                    this.LoadSubFileTypes(false);
                    this.lblSingleFixedMessage.Text = "";
                    this.lblMultiFixedMessage.Text = "";
                    this.pnlXSD.Enabled = false;
                    this.pnlXSLT.Enabled = false;
                    this.cboDataSubType.Text = string.Empty;
                    this.cboDataSubType.SelectedIndex = -1;
                    this.pnlSubTypes.Enabled = false;
                    this.pnlDefFields.Enabled = false;
                    this.cboHeadDelimiters.SelectedIndex = 0;
                    this.cboBodyDelimiters.SelectedIndex = 0;
                    this.cbxTextQualifier.SelectedIndex = 0;
                    this.pagFileTypes.TabPages[1].Enabled = true;
                    this.pagFileTypes.TabPages[2].Enabled = false;
                    break;
                // Database table formats leave every control as it was.
                case ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable:
                    break;
            }
        }

        /// <summary>
        /// Loads the record type drop down list
        /// </summary>
        public void LoadRecordTypeList()
        {
            // Rebinds the record type combo with the multi record types, using FileRecordTypeId as
            // an Int64 value and RecordTypeCode as the text.
            using ( SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()) )
            {
                this.cboRecordTypes.Items.Clear();
                List<FileRecordType> recordType = FileRecordType.GetFileRecordTypes(FileRecordType.FileRecordTypeParameter.Multi, sda.Connection);

                this.cboRecordTypes.DataSource = recordType;
                this.cboRecordTypes.ValueField = "FileRecordTypeId";
                this.cboRecordTypes.TextField = "RecordTypeCode";
                this.cboRecordTypes.ValueType = typeof(Int64);

                this.cboRecordTypes.DataBind();
            }
        }

        /// <summary>
        /// Rebinds the sub type combo from dsDataSubTypes, with the FileFormatType parameter
        /// "FixedLength" for fixed-length types and empty otherwise. Values are ints, and the texts
        /// are the names that EnableFileFormatControls and the save branch compare against.
        /// </summary>
        public void LoadSubFileTypes( bool fxLen )
        {
            this.cboDataSubType.Items.Clear();
            if ( fxLen )
                this.dsDataSubTypes.SelectParameters["FileFormatType"].DefaultValue = "FixedLength";
            else
                this.dsDataSubTypes.SelectParameters["FileFormatType"].DefaultValue = "";
            this.cboDataSubType.DataSource = this.dsDataSubTypes;
            this.cboDataSubType.ValueField = "Value";
            this.cboDataSubType.TextField = "Name";
            this.cboDataSubType.ValueType = typeof(int);

            this.cboDataSubType.DataBind();
        }

        #endregion

        #region File Format Tabs Controls
        /// <summary>
        /// Enable all file format controls
        /// </summary>
        protected void EnableAllControls()
        {
            // Undoes every disable and read-only setting made by EnableFileFormatControls,
            // including the hidden drop-down buttons.
            this.pnlXSD.Enabled = true;
            this.pnlXSLT.Enabled = true;
            this.pnlSubTypes.Enabled = true;
            this.pnlDefFields.Enabled = true;
            this.cbxTextQualifier.ReadOnly = false;
            this.cbxTextQualifier.DropDownButton.Visible = true;
            this.cboBodyDelimiters.ReadOnly = false;
            this.cboBodyDelimiters.DropDownButton.Visible = true;
            this.cboHeadDelimiters.ReadOnly = false;
            this.cboHeadDelimiters.DropDownButton.Visible = true;
            this.txtHeaderRow.ReadOnly = false;
            this.txtIgnoreHeaderRow.ReadOnly = false;
            this.txtIgnoreDataRow.ReadOnly = false;
            this.txtIgnoreTrailerRow.ReadOnly = false;
            this.txtFileEnd.ReadOnly = false;
            this.txtFileStart.ReadOnly = false;
            this.txtRowEnd.ReadOnly = false;
            this.txtRowStart.ReadOnly = false;
            this.txtDataRow.ReadOnly = false;
        }
        #endregion

        #region Fixed Length Details

        /// <summary>
        /// Commits any open edit, then opens the row whose visible index is the parameter; an empty
        /// parameter only commits.
        /// </summary>
        protected void grdFixed_CustomCallback( object sender, ASPxGridViewCustomCallbackEventArgs e )
        {
            completeEdit(sender as ASPxGridView);

            if ( e.Parameters != "" )
            {
                Int32 editRowIndex = Convert.ToInt32(e.Parameters);
                (sender as ASPxGridView).StartEdit(editRowIndex);
            }
        }

        /// <summary>
        /// Ends an open edit: UpdateEdit runs row validation and the row updating handler, which
        /// writes the values into the session list, and CancelEdit then closes the editor whether
        /// or not the update was accepted, so an invalid edit is dropped.
        /// </summary>
        protected void completeEdit( ASPxGridView grd )
        {
            // make sure we clear the edited value
            if ( grd.IsEditing )
            {
                grd.UpdateEdit();
                grd.CancelEdit();
            }
        }


        /// <summary>
        /// Prefills a new layout row: the first field starts at 1 and each later one right after
        /// the last row, e.g. a last row at start 11 with length 5 gives 16. FieldNumber is the row
        /// count plus one.
        /// </summary>
        protected void grdFixed_InitNewRow( object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e )
        {
            int myCount = ( sender as ASPxGridView).VisibleRowCount;

            if ( myCount == 0 )
            {
                e.NewValues["FieldStart"] = "1";
            }
            else
            {
                // The last visible row is read, so the prefill follows the grid's display order.
                int lastFieldStart = (int)((sender as ASPxGridView).GetRowValues(myCount-1, "FieldStart"));
                int lastFieldLength = (int)((sender as ASPxGridView).GetRowValues(myCount-1, "FieldLength"));
                e.NewValues["FieldStart"] = lastFieldStart + lastFieldLength;
            }

            e.NewValues["FieldNumber"] = myCount + 1;
        }
        #endregion

        #region Load Fixed Widths Data

        /// <summary>
        /// Adds a single-record layout row to the session list, then cancels the grid's own insert
        /// and rebinds from Session. A missing Precision or Scale becomes 0, and RecordTypeInd is
        /// always false here.
        /// </summary>
        protected void grdFixedSingle_RowInserting( object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e )
        {
            List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
            if( Session["FixedLengthItems"] != null )
                layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];

            int precision = 0;
            if( e.NewValues["Precision"] != null )
                precision = (int)e.NewValues["Precision"];

            int scale = 0;
            if ( e.NewValues["Scale"] != null )
                scale = (int)e.NewValues["Scale"];

            FixedLengthLayoutItem sfLayoutItem = new FixedLengthLayoutItem()
            {
                FieldNumber = (int)e.NewValues["FieldNumber"],
                FieldDataTypeId = (long)e.NewValues["FieldDataTypeId"],
                RecordTypeInd = false,
                FieldName = (e.NewValues["FieldName"]).ToString(),
                FieldLength = (int)e.NewValues["FieldLength"],
                FieldStart = (int)e.NewValues["FieldStart"],
                Precision = precision,
                Scale = scale
            };

            layoutItems.Add(sfLayoutItem);
            Session["FixedLengthItems"] = layoutItems;

            e.Cancel = true;        // disable insert since it would mess up the record when sorted
            (sender as ASPxGridView).CancelEdit();
            grdFixedSingle.DataSource = Session["FixedLengthItems"];
            grdFixedSingle.DataBind();
        }

        /// <summary>
        /// Removes the row whose FieldNumber equals e.Values[1], so the row's second value must be
        /// its field number; the remaining rows are then renumbered and their starts rebuilt.
        /// </summary>
        protected void grdFixedSingle_RowDeleting( object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e )
        {
            List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
            if ( Session["FixedLengthItems"] != null )
            {
                layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];
                layoutItems = layoutItems.Where(l => l.FieldNumber != (Convert.ToInt32(e.Values[1]))).ToList();

                Session["FixedLengthItems"] = layoutItems;

                // E.g. rows 1 (start 1, length 5), 2 (start 6, length 3) and 3 (start 9, length
                // 4): deleting row 2 leaves two rows numbered 1 and 2, starting at 1 and 6.
                ResyncFixedLengthColumnValues();
            }

            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
            grdFixedSingle.DataSource = Session["FixedLengthItems"];
            grdFixedSingle.DataBind();
        }

        /// <summary>
        /// Replaces the edited row in the session list at the grid's editing visible index, so list
        /// position must equal the visible index. Starts of later rows are not recomputed here;
        /// only deletion does that.
        /// </summary>
        protected void grdFixedSingle_RowUpdating( object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e )
        {
            List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
            if ( Session["FixedLengthItems"] != null )
            {
                layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];

                int precision = 0;
                if ( e.NewValues["Precision"] != null )
                    precision = (int)e.NewValues["Precision"];

                int scale = 0;
                if ( e.NewValues["Scale"] != null )
                    scale = (int)e.NewValues["Scale"];

                FixedLengthLayoutItem sfLayoutItem = new FixedLengthLayoutItem()
                {
                    FieldNumber = (int)e.NewValues["FieldNumber"],
                    FieldDataTypeId = (long)e.NewValues["FieldDataTypeId"],
                    RecordTypeInd = false,
                    FieldName = (e.NewValues["FieldName"]).ToString(),
                    FieldLength = (int)e.NewValues["FieldLength"],
                    FieldStart = (int)e.NewValues["FieldStart"],
                    Precision = precision,
                    Scale = scale
                };

                layoutItems.RemoveAt(grdFixedSingle.EditingRowVisibleIndex);
                layoutItems.Insert(grdFixedSingle.EditingRowVisibleIndex, sfLayoutItem);
                Session["FixedLengthItems"] = layoutItems;
                e.Cancel = true;        // disable insert since it would mess up the record when sorted
                (sender as ASPxGridView).CancelEdit();
                grdFixedSingle.DataSource = Session["FixedLengthItems"];
                grdFixedSingle.DataBind();
            }
        }

        /// <summary>
        /// Multi-record version of the insert handler; RecordTypeInd comes from the row, and a
        /// missing value converts to false.
        /// </summary>
        protected void grdFixedMulti_RowInserting( object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e )
        {
            List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
            if ( Session["FixedLengthItems"] != null )
                layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];

            int precision = 0;
            if ( e.NewValues["Precision"] != null )
                precision = (int)e.NewValues["Precision"];

            int scale = 0;
            if ( e.NewValues["Scale"] != null )
                scale = (int)e.NewValues["Scale"];

            FixedLengthLayoutItem mfLayoutItem = new FixedLengthLayoutItem()
            {
                FieldNumber = (int)e.NewValues["FieldNumber"],
                FieldDataTypeId = (long)e.NewValues["FieldDataTypeId"],
                RecordTypeInd = Convert.ToBoolean(e.NewValues["RecordTypeInd"]),
                FieldName = (e.NewValues["FieldName"]).ToString(),
                FieldLength = (int)e.NewValues["FieldLength"],
                FieldStart = (int)e.NewValues["FieldStart"],
                Precision = precision,
                Scale = scale
            };

            layoutItems.Add(mfLayoutItem);
            Session["FixedLengthItems"] = layoutItems;

            e.Cancel = true;        // disable insert since it would mess up the record when sorted
            (sender as ASPxGridView).CancelEdit();
            grdFixedMulti.DataSource = Session["FixedLengthItems"];
            grdFixedMulti.DataBind();
        }

        /// <summary>
        /// Multi-record delete, with the same field-number rule and renumbering as the single grid.
        /// </summary>
        protected void grdFixedMulti_RowDeleting( object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e )
        {
            List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
            if ( Session["FixedLengthItems"] != null )
            {
                layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];
                layoutItems = layoutItems.Where(mf=>mf.FieldNumber != (Convert.ToInt32(e.Values[1]))).ToList();

                Session["FixedLengthItems"] = layoutItems;

                ResyncFixedLengthColumnValues();
            }

            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
            grdFixedMulti.DataSource = Session["FixedLengthItems"];
            grdFixedMulti.DataBind();
        }

        /// <summary>
        /// Multi-record update, replacing the row at the editing visible index as the single grid
        /// does.
        /// </summary>
        protected void grdFixedMulti_RowUpdating( object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e )
        {
            List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
            if ( Session["FixedLengthItems"] != null )
            {
                layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];

                int precision = 0;
                if ( e.NewValues["Precision"] != null )
                    precision = (int)e.NewValues["Precision"];

                int scale = 0;
                if ( e.NewValues["Scale"] != null )
                    scale = (int)e.NewValues["Scale"];

                FixedLengthLayoutItem mfLayoutItem = new FixedLengthLayoutItem()
                {
                    FieldNumber = (int)e.NewValues["FieldNumber"],
                    FieldDataTypeId = (long)e.NewValues["FieldDataTypeId"],
                    RecordTypeInd = Convert.ToBoolean(e.NewValues["RecordTypeInd"]),
                    FieldName = (e.NewValues["FieldName"]).ToString(),
                    FieldLength = (int)e.NewValues["FieldLength"],
                    FieldStart = (int)e.NewValues["FieldStart"],
                    Precision = precision,
                    Scale = scale
                };

                layoutItems.RemoveAt(grdFixedMulti.EditingRowVisibleIndex);
                layoutItems.Insert(grdFixedMulti.EditingRowVisibleIndex, mfLayoutItem);
                Session["FixedLengthItems"] = layoutItems;
                e.Cancel = true;        // disable insert since it would mess up the record when sorted
                (sender as ASPxGridView).CancelEdit();
                grdFixedMulti.DataSource = Session["FixedLengthItems"];
                grdFixedMulti.DataBind();
            }
        }

        /// <summary>
        /// Validates a layout row for both fixed grids: name, length and type are required, a scale
        /// above 0 must equal the length, and a precision above 0 must stay below a scale above 0.
        /// E.g. length 10, scale 10 and precision 2 pass; scale 8 fails.
        /// </summary>
        protected void grdFixedGrid_RowValidating( object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e )
        {
            String errorResult = "";

            GridViewColumnCollection grdColumns = (sender as ASPxGridView).Columns;

            if ( e.NewValues["FieldName"] == null )
            {
                // Errors are added with empty text so the cells are marked, while the reasons are
                // gathered into the row error.
                e.Errors.Add(grdColumns["FieldName"], "");
                errorResult += "- Name required ";
            }

            int length = 0;
            if ( e.NewValues["FieldLength"] == null )
            {
                e.Errors.Add(grdColumns["FieldLength"], "");
                errorResult += "- Length required ";
            }
            else
                length = (int) e.NewValues["FieldLength"];

            if ( e.NewValues["FieldDataTypeId"] == null )
            {
                e.Errors.Add(grdColumns["FieldDataTypeId"], "");
                errorResult += "- Type required ";
            }

            int scale = 0;
            if ( e.NewValues["Scale"] != null )
                scale = (int) e.NewValues["Scale"];

            if ( scale > 0 && scale != length )
            {
                e.Errors.Add(grdColumns["Scale"], "");
                errorResult += "- Scale must equal length ";
            }

            int precision = 0;
            if ( e.NewValues["Precision"] != null )
                precision = (int) e.NewValues["Precision"];

            if ( precision > 0 && scale > 0 && precision >= scale )
            {
                e.Errors.Add(grdColumns["Precision"], "");
                errorResult += "- Precision must be less than scale ";
            }

            // The row error lists every failed rule on one line, e.g. "Unable to commit changes -
            // Name required - Type required ".
            if ( e.Errors.Count > 0 )
                e.RowError = "Unable to commit changes " + errorResult;
        }

        /// <summary>
        /// The grid's data source is set in code, so it is reattached from Session on each page
        /// change.
        /// </summary>
        protected void grdFixedSingle_PageIndexChanged( object sender, EventArgs e )
        {
            grdFixedSingle.DataSource = Session["FixedLengthItems"];
            grdFixedSingle.DataBind();
        }

        protected void grdFixedMulti_PageIndexChanged( object sender, EventArgs e )
        {
            grdFixedMulti.DataSource = Session["FixedLengthItems"];
            grdFixedMulti.DataBind();
        }

        /// <summary>
        /// Creates a record type code from the popup and returns its new id, or "-1" unless both
        /// boxes are filled and the length parses as an int.
        /// </summary>
        protected void cbkCreateNewRecordCode_Callback( object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e )
        {
            using ( SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()) )
            {
                long newId = -1;
                int rtcLength;
                bool result = int.TryParse(this.txtNewRecordCodeLength.Text, out rtcLength);
                if ( this.txtNewRecordCode.Text != "" && this.txtNewRecordCodeLength.Text != "" )
                {
                    if ( result )
                    {
                        newId = new FileRecordType(sda.Connection).AddFileRecordTypeCode(this.txtNewRecordCode.Text, rtcLength);
                    }
                }
                e.Result = newId.ToString();
            }
        }

        /// <summary>
        /// we need to do this to match the sort order and relocate the record ids
        /// </summary>
        /// <returns></returns>
        protected List<FixedLengthLayoutItem> ResyncFixedLengthColumnValues()
        {
            // Sorts the session layout by field number, renumbers it from 1 and chains the starts
            // so each field begins right after the previous one; the items are changed in place
            // and the list is stored back. Session must hold a list when this runs.
            List<FixedLengthLayoutItem> layoutItems = new List<FixedLengthLayoutItem>();
            layoutItems = (List<FixedLengthLayoutItem>) Session["FixedLengthItems"];
            // Sorting first keeps the user's order when numbers have gaps, e.g. 1, 3, 4 after a
            // delete become 1, 2, 3.
            layoutItems.Sort(delegate( FixedLengthLayoutItem x, FixedLengthLayoutItem y )
            {
                return x.FieldNumber.CompareTo(y.FieldNumber);
            });
            int count = layoutItems.Count;
            for ( int i = 0; i < count; i++ )
            {
                layoutItems[i].FieldNumber = i + 1;
                if ( i == 0 )
                {
                    layoutItems[i].FieldStart = 1;
                }
                else
                {
                    // E.g. a previous field at start 6 with length 3 puts this one at 9.
                    int incStart = layoutItems[i - 1].FieldStart;
                    int incLength = layoutItems[i - 1].FieldLength;
                    layoutItems[i].FieldStart = incStart + incLength;
                }
            }

            Session["FixedLengthItems"] = layoutItems;

            return layoutItems;
        }
        #endregion

        #region Locations
        /// <summary>
        /// Binds the file system or FTP location grid for the given storage type; nothing happens
        /// without a definition or for other types.
        /// </summary>
        protected void LoadLocationsDataSource( ImportDataFileImportDefinition fileImportDefinition, StorageDetail.StorageLocationTypeEnum locationType )
        {
            if ( fileImportDefinition == null ) return;

            switch ( locationType )
            {
                case StorageDetail.StorageLocationTypeEnum.FileSystem:
                    ImportDataFileLocationAdmin fileLocationAdmin = new ImportDataFileLocationAdmin(_ddlService);
                    this.grdFileLocs.DataSource = fileLocationAdmin.GetFileLocations();
                    this.grdFileLocs.DataBind();
                    break;
                case StorageDetail.StorageLocationTypeEnum.Ftp:
                    ImportDataFileFtpLocationAdmin fileFtpLocationAdmin = new ImportDataFileFtpLocationAdmin(_ddlService);
                    this.grdFtpLocs.DataSource = fileFtpLocationAdmin.GetFileFtpLocations();
                    this.grdFtpLocs.DataBind();
                    break;
                default:
                    break;
            }
        }

        protected void grdFileLocs_HtmlEditFormCreated( object sender, ASPxGridViewEditFormEventArgs e )
        {
            int index = (sender as ASPxGridView).EditingRowVisibleIndex;
        }

        /// <summary>
        /// Saves a new file location taken from the folder browser in the edit template, focuses it
        /// and sends its name to the client through the cptxtCurrentFileLocation property; the
        /// grid's own insert is always cancelled.
        /// </summary>
        protected void grdFileLocs_RowInserting( object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e )
        {
            ASPxGridView grid = sender as ASPxGridView;

            ImportDataFileLocation fileLocation = new ImportDataFileLocation();

            StorageDetail control = (StorageDetail)grdFileLocs.FindEditFormTemplateControl("storageFileSysDetail");
            fileLocation.LocationName = control.FolderBrowser.GetSelectedFolderLocation();
            fileLocation.Enabled = true;

            // An empty folder choice saves nothing, though the edit form still closes.
            if ( !string.IsNullOrEmpty(fileLocation.LocationName) )
            {
                ImportDataFileLocationAdmin locationAdmin = new ImportDataFileLocationAdmin(_ddlService);
                Int64 fileLocationId = locationAdmin.Add(fileLocation);

                // The new row is focused only when the grid can make it visible.
                if ( grdFileLocs.MakeRowVisible(fileLocationId) )
                {
                    Int32 visibleIndex = grdFileLocs.FindVisibleIndexByKeyValue(fileLocationId);
                    this.grdFileLocs.FocusedRowIndex = visibleIndex;
                    Object locationName = grdFileLocs.GetRowValues(this.grdFileLocs.FocusedRowIndex, "LocationName");
                    // The client property is replaced when present and added otherwise.
                    if ( grid.JSProperties.ContainsKey("cptxtCurrentFileLocation") )
                        grid.JSProperties["cptxtCurrentFileLocation"] = locationName;
                    else
                        grid.JSProperties.Add("cptxtCurrentFileLocation", locationName);
                }
            }

            e.Cancel = true;
            grid.CancelEdit();
        }

        /// <summary>
        /// Updates the edited file location with the folder chosen in the template, keeping the
        /// row's LocationId; an empty folder saves nothing and sends no name.
        /// </summary>
        protected void grdFileLocs_RowUpdating( object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e )
        {
            ASPxGridView grid = sender as ASPxGridView;
            ImportDataFileLocation fileLocation = new ImportDataFileLocation();

            fileLocation.LocationId = (Int64)grdFileLocs.GetRowValues(grdFileLocs.EditingRowVisibleIndex, "LocationId");
            StorageDetail control = (StorageDetail)grdFileLocs.FindEditFormTemplateControl("storageFileSysDetail");
            fileLocation.LocationName = control.FolderBrowser.GetSelectedFolderLocation();
            fileLocation.Enabled = true;

            if ( !string.IsNullOrEmpty(fileLocation.LocationName) )
            {
                if ( grid.JSProperties.ContainsKey("cptxtCurrentFileLocation") )
                    grid.JSProperties["cptxtCurrentFileLocation"] = fileLocation.LocationName;
                else
                    grid.JSProperties.Add("cptxtCurrentFileLocation", fileLocation.LocationName);

                ImportDataFileLocationAdmin locationAdmin = new ImportDataFileLocationAdmin(_ddlService);
                locationAdmin.Update(fileLocation);
            }

            e.Cancel = true;
            grid.CancelEdit();
        }

        /// <summary>
        /// Handles location actions named by the first key in the parameters; an empty or missing
        /// set does nothing.
        /// </summary>
        protected void cbpFileLocation_Callback( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);
            if ( callbackData == null || callbackData.Count <= 0 )
                return;

            Object Result;

            String key;
            switch ( key = callbackData.Keys.FirstOrDefault() )
            {
                // Copies the focused row's name into the current location box; a null or
                // non-string value leaves it empty.
                case "filelocselect":
                    Result = this.grdFileLocs.GetRowValues(this.grdFileLocs.FocusedRowIndex, "LocationName");
                    this.txtCurrentFileLocation.Text = Result != null ? Result as string : string.Empty;
                    break;
                // Drops the grid selection and the shown location without touching the definition.
                case "filelocclear":
                    this.grdFileLocs.Selection.UnselectAll();
                    this.txtCurrentFileLocation.Text = string.Empty;
                    break;
                // Switches the location view by the storage combo value and stores the type in
                // Session for LoadContent; the value must be a string holding an int, otherwise
                // nothing changes.
                case "loadStorage":
                    int storageType = -1;
                    if ( this.cbxStorageType.SelectedItem != null && int.TryParse(this.cbxStorageType.SelectedItem.Value as string, out storageType) )
                    {
                        this.locationView.ActiveViewIndex = storageType;
                        Session[StorageLocationViewKey] = storageType;
                        switch ( storageType )
                        {
                            case (int) StorageDetail.StorageLocationTypeEnum.FileSystem:
                                grdFileLocs.DataBind();
                                break;
                            case (int) StorageDetail.StorageLocationTypeEnum.Ftp:
                                LoadImportFTPFileLocations();
                                grdFtpLocs.DataBind();
                                break;
                            // Shows the loaded definition's stored connection when it has one, and
                            // otherwise clears the connection fields.
                            case (int) StorageDetail.StorageLocationTypeEnum.Database:
                                if ( _fileImportDefinition != null && !string.IsNullOrEmpty(_fileImportDefinition.DatabaseConnection) )
                                {
                                    storageDatabaseConnection.SetDatabaseConnectionDetails(new ImportDatabaseConnection(_fileImportDefinition.DatabaseConnection), false);
                                }
                                else
                                {
                                    storageDatabaseConnection.ClearDatabaseConnectionDetails(false);
                                }
                                break;
                            default:
                                // if the storage combo is not selected
                                break;
                        }
                    }

                    break;
            }
        }
        #endregion

        #region Ftp Locations
        /// <summary>
        /// Finds the StorageDetail control inside the FTP grid's edit form template.
        /// </summary>
        protected StorageDetail GetFtpEditControl()
        {
            return (StorageDetail) grdFtpLocs.FindEditFormTemplateControl("storageFtpDetail");
        }

        /// <summary>
        /// Fills the FTP edit template from the grid row being edited; a new row, with index -1,
        /// gets nothing and keeps the template's own values.
        /// </summary>
        protected void grdFtpLocs_HtmlEditFormCreated( object sender, ASPxGridViewEditFormEventArgs e )
        {
            int visibleIndex = (sender as ASPxGridView).EditingRowVisibleIndex;

            // Skips the fill when it already ran for this row in this request.
            if ( _isEditFormCreated && visibleIndex == _lastSelectedIndex )
                return;
            _isEditFormCreated = true;
            _lastSelectedIndex = visibleIndex;

            if ( visibleIndex > -1 )
            {
                StorageDetail control = (StorageDetail) grdFtpLocs.FindEditFormTemplateControl("storageFtpDetail");
                // Each column is cast straight from the row, so the bool columns must not be null.
                ImportDataFileFtpLocation location = new ImportDataFileFtpLocation()
                                                         {
                                                             Name = (string) grdFtpLocs.GetRowValues(visibleIndex, "Name"),
                                                             HostName = (string) grdFtpLocs.GetRowValues(visibleIndex, "HostName"),
                                                             UserName = (string) grdFtpLocs.GetRowValues(visibleIndex, "UserName"),
                                                             Password = (string) grdFtpLocs.GetRowValues(visibleIndex, "Password"),
                                                             FtpFolderName = (string) grdFtpLocs.GetRowValues(visibleIndex, "FtpFolderName"),
                                                             Port = (string) grdFtpLocs.GetRowValues(visibleIndex, "Port"),
                                                             EncryptionType = (string) grdFtpLocs.GetRowValues(visibleIndex, "EncryptionType"),
                                                             DecryptionKey = (string) grdFtpLocs.GetRowValues(visibleIndex, "DecryptionKey"),
                                                             Mode = (string) grdFtpLocs.GetRowValues(visibleIndex, "Mode"),
                                                             Uuencode = (bool) grdFtpLocs.GetRowValues(visibleIndex, "Uuencode"),
                                                             ZipFlag = (bool) grdFtpLocs.GetRowValues(visibleIndex, "ZipFlag"),
                                                             UnzipFirstFlag = (bool) grdFtpLocs.GetRowValues(visibleIndex, "UnzipFirstFlag"),
                                                             Enabled = (bool) grdFtpLocs.GetRowValues(visibleIndex, "Enabled"),
                                                         };

                control.SetFtpLocationDetails(location);
            }
        }

        /// <summary>
        /// Adds an FTP location from the edit template when it validates; an invalid one cancels
        /// and leaves the form open. After saving, the new name and visible index go to the client
        /// as cptxtCurrentFTPLocation and cpNewIndex.
        /// </summary>
        protected void grdFtpLocs_RowInserting( object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e )
        {
            var grid = sender as ASPxGridView;
            StorageDetail control = GetFtpEditControl();
            if ( !control.IsFileFtpLocationValid() )
            {
                e.Cancel = true;
                return;
            }
            ImportDataFileFtpLocation location = control.GetFtpLocationDetails();
            ImportDataFileFtpLocationAdmin locationAdmin = new ImportDataFileFtpLocationAdmin(_ddlService);
            Int64 locationId = locationAdmin.Add(location);

            // The location is already saved through the admin, so the grid's own insert is
            // cancelled.
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();

            grdFtpLocs.MakeRowVisible(locationId);
            int newIndex = grdFtpLocs.FindVisibleIndexByKeyValue(locationId);
            // The name sent to the client is read from the template's txtName box.
            string jstxtCurrentFTPLocation = ((ASPxTextBox) control.FindControl("txtName")).Text;
            if ( grid.JSProperties.ContainsKey("cptxtCurrentFTPLocation") )
                grid.JSProperties["cptxtCurrentFTPLocation"] = jstxtCurrentFTPLocation;
            else
                grid.JSProperties.Add("cptxtCurrentFTPLocation", jstxtCurrentFTPLocation);
            if ( grid.JSProperties.ContainsKey("cpNewIndex") )
                grid.JSProperties["cpNewIndex"] = newIndex;
            else
                grid.JSProperties.Add("cpNewIndex", newIndex);
        }

        /// <summary>
        /// Updates the FTP location being edited, keyed by e.Keys[0]; an invalid form cancels the
        /// update, and without an editing row nothing is done.
        /// </summary>
        protected void grdFtpLocs_RowUpdating( object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e )
        {
            int visibleIndex = (sender as ASPxGridView).EditingRowVisibleIndex;

            if ( visibleIndex > -1 )
            {
                StorageDetail control = GetFtpEditControl();
                if ( !control.IsFileFtpLocationValid() )
                {
                    e.Cancel = true;
                    return;
                }

                ImportDataFileFtpLocation location = control.GetFtpLocationDetails();
                location.LocationId = (Int64) e.Keys[0];

                ImportDataFileFtpLocationAdmin locationAdmin = new ImportDataFileFtpLocationAdmin(_ddlService);
                locationAdmin.Update(location);

                e.Cancel = true;
                (sender as ASPxGridView).CancelEdit();
            }
        }

        #endregion

        #region FTP Controls

        /// <summary>
        /// ftplocselect shows the selected FTP location's name, rebinds the target folder combo
        /// and, for a selected definition, selects its stored folder; ftplocclear drops the
        /// selection. Both keys may arrive in one call.
        /// </summary>
        protected void cbpFTPLocation_Callback( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            if ( callbackData.ContainsKey("ftplocselect") )
            {
                List<Object> selectedValues = this.grdFtpLocs.GetSelectedFieldValues("Name");
                this.txtCurrentFTPLocation.Text = selectedValues.Count > 0 ? selectedValues[0].ToString() : string.Empty;
                LoadImportFTPFileLocations();

                List<Object> selectedFileImportValues = this.grdFileImportDefs.GetSelectedFieldValues("FileImportDefinitionId");
                if ( selectedFileImportValues.Count > 0 )
                {
                    ImportDataFileImportDefinitionAdmin def = new ImportDataFileImportDefinitionAdmin(_ddlService); 
                    // The last selected definition is read from the store to find its target
                    // folder.
                    ImportDataFileImportDefinition fileImportDefinition = def.GetFileImportDefinitionById(Convert.ToInt64(selectedFileImportValues[selectedFileImportValues.Count - 1]));
                    if ( fileImportDefinition.FileLocationId.HasValue )
                        this.cboImportFTPFileLocation.SelectedIndex = this.cboImportFTPFileLocation.Items.FindByValue(Convert.ToInt64(fileImportDefinition.FileLocationId)).Index;
                }

            }

            if ( callbackData.ContainsKey("ftplocclear") )
            {
                this.grdFtpLocs.Selection.UnselectAll();
                this.txtCurrentFTPLocation.Text = string.Empty;
            }
        }

        /// <summary>
        /// Binds the file location list into the FTP target folder combo, with LocationId as Int64
        /// values and LocationName as text; a failure is logged and the combo keeps its previous
        /// items.
        /// </summary>
        protected void LoadImportFTPFileLocations()
        {
            try
            {
                ImportDataFileLocationAdmin fileLocationAdmin = new ImportDataFileLocationAdmin(_ddlService);
                this.cboImportFTPFileLocation.DataSource = fileLocationAdmin.GetFileLocations();
                this.cboImportFTPFileLocation.TextField = "LocationName";
                this.cboImportFTPFileLocation.ValueField = "LocationId";
                this.cboImportFTPFileLocation.ValueType = typeof(Int64);

                this.cboImportFTPFileLocation.DataBind();
            }
            catch(Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Adds a file location named by the addfilelocation key, rebinds the target folder combo
        /// and selects the new entry; an empty parameter does nothing.
        /// </summary>
        protected void cbImportFTPFileLocation_CallBack( object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e )
        {
            if ( e.Parameter.Length == 0 ) return;

            Dictionary<string, string> callbackData = CallbackHelper.GetParameters(e.Parameter);

            ImportDataFileLocation fileLocation = new ImportDataFileLocation();
            // The name is saved as given, with no check for blanks or repeats.
            fileLocation.LocationName = callbackData["addfilelocation"];
            fileLocation.Enabled = true;

            ImportDataFileLocationAdmin locationAdmin = new ImportDataFileLocationAdmin(_ddlService);
            long newId = locationAdmin.Add(fileLocation);

            LoadImportFTPFileLocations();
            this.cboImportFTPFileLocation.SelectedIndex = this.cboImportFTPFileLocation.Items.FindByValue(Convert.ToInt64(newId)).Index;
            this.cboImportFTPFileLocation.IsValid = true;
        }

        #endregion
    }
}
