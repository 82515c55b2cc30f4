/*
 * Edits file distribution definitions in a tabbed web control. Each definition holds a name, a
 * composition, an optional tag, one storage target (file system folder, FTP location or database
 * connection), a file format and optional exception-handling rules. Most actions arrive as
 * DevExpress callbacks. CallbackHelper splits the parameter string into keys such as "save",
 * "fddselected" or "loadStorage", and each handler either updates controls or calls the helper and
 * admin classes that persist data. Session keeps the definition being edited and the chosen
 * storage view index, and LoadContent reapplies them on each load. LoadFddControls fills the
 * controls from a stored definition, and SaveDetails validates them and then adds or updates it;
 * file formats and file or FTP locations are edited in their own panels and grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Distribution.Helpers;
using TALLENEX.GalveVo.Framework;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Framework.UserProfile;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxTabControl;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.Data;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlDistribution : BaseControl
    {
        #region members

        /// <summary>
        /// Session key for the definition being edited. LoadFddControls and SaveDetails write it,
        /// InitControl clears it, and LoadContent reads it on each load.
        /// </summary>
        public const string CurrentFidKey = "FileImportDefinitionKey";
        /// <summary>
        /// Session key for the storage view index (0 file system, 1 FTP, 2 database). The
        /// "loadStorage" callback sets it so that LoadContent can reapply the same view on later
        /// requests.
        /// </summary>
        public const string StorageLocationViewKey = "StorageLocationViewKey";

        /// <summary>
        /// Request-scoped copy of the definition. LoadContent fills it from Session, and the
        /// database branch of "loadStorage" reads it to pre-fill the connection control.
        /// </summary>
        private DistributionFileDefinition _distributionFid;
        /// <summary>
        /// Storage view index read back from Session; it starts at 0 on each request.
        /// </summary>
        private int _storageLocation = 0;

        /// <summary>
        /// One DDL service instance, passed to every helper and admin class that this control
        /// creates.
        /// </summary>
        private DDLService _ddlService = new DDLService();
        #endregion

        #region page events

        /// <summary>
        /// Puts the control into an empty, locked state and clears both Session keys. When the
        /// request is a postback and the page reports this tab as the last one loaded, it returns
        /// early and keeps the edit in progress.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // The cast requires the hosting page to be a pagACInvest.
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.Distribution && IsPostBack)
                return;

            // The fields and composition panel stay disabled until a definition is selected or
            // "newfdd" is requested.
            pnlDistributionFields.Enabled = false;
            Session[CurrentFidKey] = null;
            Session[StorageLocationViewKey] = null;
            pnlComposition.Enabled = false;

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every load, callbacks included, so the composition caption and storage view
            // survive round trips.
            LoadContent();
        }

        #endregion

        #region page methods

        /// <summary>
        /// Maps a storage location type to a locationView index: FileSystem 0, Ftp 1, Database 2.
        /// Any other value leaves the active view unchanged, and only locationType decides the
        /// result.
        /// </summary>
        private void SetLocationVisibility(StorageDetail.StorageLocationTypeEnum locationType, bool isVisible)
        {
            switch (locationType)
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
            }
        }

        public void LoadContent()
        {
            // Nothing is restored when Session holds no definition, for example right after
            // InitControl has reset it.
            if (Session[CurrentFidKey] != null)
            {
                _distributionFid = Session[CurrentFidKey] as DistributionFileDefinition;
                // A composition id of zero or less means the definition has no composition linked.
                if (_distributionFid.CompositionId > 0)
                {
                    // The key lookup gives the row's visible index, and GetRowValues for that
                    // index gives the RuleName for the caption. A null value becomes an empty
                    // string.
                    int vi = grdCompositions.FindVisibleIndexByKeyValue(_distributionFid.CompositionId);
                    txtCurrentComposition.Text = (grdCompositions.GetRowValues(vi, new[] { "RuleName" }) ?? "").ToString();
                    grdCompositions.Selection.SelectRowByKey(_distributionFid.CompositionId);
                }
            }

            if (Session[StorageLocationViewKey] != null)
            {
                // The stored int is turned into the enum by parsing its string form, so a stored 2
                // gives Database.
                _storageLocation = (int)Session[StorageLocationViewKey];
                SetLocationVisibility((StorageDetail.StorageLocationTypeEnum)Enum.Parse(typeof(StorageDetail.StorageLocationTypeEnum), _storageLocation.ToString()), true);
            }
        }

        /// <summary>
        /// Handles the main callback panel, and an empty parameter does nothing. "save" unlocks the
        /// fields and saves; "newfdd" unlocks them and clears every control for a new definition.
        /// If both keys arrive together, the save runs first.
        /// </summary>
        protected void cbpDistribution_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            // GetParameters turns the raw parameter into a key/value dictionary, and only the
            // presence of each key is checked here.
            var param = CallbackHelper.GetParameters(e.Parameter);

            if (param.ContainsKey("save"))
            {
                // The fields are enabled before saving so they stay usable after the callback,
                // whether the save succeeds or fails.
                pnlDistributionFields.Enabled = true;
                btnFDDCustom.Enabled = true;
                SaveDetails();
            }

            if (param.ContainsKey("newfdd"))
            {
                //enable controls
                pnlDistributionFields.Enabled = true;
                pnlComposition.Enabled = true;
                pnlDistributionFields.Enabled = true;
                btnFDDCustom.Enabled = true;
                // Clearing also removes the selection in grdDistributions, so the next save finds
                // no selected row and adds a new definition.
                ClearFddControls();
                txtDefinitionName.Focus();
            }
        }

        /// <summary>
        /// Returns false at the first failing check and switches pgcMain to the tab with the
        /// problem: 0 for release settings, 1 for composition, 2 for location. lblMessage is
        /// emptied first so an old message does not stay after a successful check.
        /// </summary>
        protected bool IsDistributionDefinitionValid()
        {
            lblMessage.Text = "";

            // Release settings are checked only when hold or release is ticked or a status is
            // chosen. In that case a non-zero interval and a unit are both required.
            if (chkHold.Checked || cboStatus.Text != "" || chkRelease.Checked)
            {
                // Example: hold ticked, interval "5", no unit. The spin editor is marked valid,
                // the unit combo gets its error text, and the method returns false on tab 0.
                if (spnIntervalValue.Text == "" || spnIntervalValue.Text == "0" || cboIntervalUnit.Text == "")
                {
                    spnIntervalValue.IsValid = spnIntervalValue.Text == "" || spnIntervalValue.Text == "0" ? false : true;
                    if (!spnIntervalValue.IsValid)
                        spnIntervalValue.ValidationSettings.ErrorText = "Interval value must be greater than zero.";
                    cboIntervalUnit.IsValid = cboIntervalUnit.Text == "" ? false : true;
                    if (!cboIntervalUnit.IsValid)
                        cboIntervalUnit.ValidationSettings.ErrorText = "Unit of time must be specified.";
                    lblMessage.Text = "You have to specify release interval value and unit of time.";
                    pgcMain.ActiveTabIndex = 0;
                    return false;
                }

                // When both are present, the flags that an earlier failed attempt may have set are
                // reset to valid.
                spnIntervalValue.IsValid = true;
                cboIntervalUnit.IsValid = true;
            }
        
            // ValidateEditorsInContainer applies the validation settings of the editors inside
            // each panel; those rules come from the markup.
            if (!ASPxEdit.ValidateEditorsInContainer(cbpComposition))
            {
                lblMessage.Text = "You have to specify composition.";
                pgcMain.ActiveTabIndex = 1;
                return false;
            }
            if (!ASPxEdit.ValidateEditorsInContainer(cbpLocation))
            {
                lblMessage.Text = "You have to specify distribution location details.";
                pgcMain.ActiveTabIndex = 2;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a definition from the controls and saves it. It validates, loads the definition
        /// selected in grdDistributions or starts a blank one, copies name, composition, tags,
        /// storage and exception settings, then updates or adds. Exceptions are logged and shown as
        /// a failure message. A failed validation returns before the popup is shown, so lblMessage
        /// is the only feedback in that case.
        /// </summary>
        protected void SaveDetails()
        {
            try
            {
                if(!IsDistributionDefinitionValid())
                    return;

                var selectdistribution = grdDistributions.GetSelectedFieldValues("FileDistributionId");
                var fddHelper = new DistributionFileDefinitionHelper(_ddlService);
                // With a selected grid row, the stored definition is fetched by its id and edited
                // in place; with none, a blank definition is started.
                var fdd = selectdistribution.Count > 0 ? fddHelper.GetDistributionFileDefinitionById(Convert.ToInt64(selectdistribution[0])) : new DistributionFileDefinition();
                fdd.FileDistributionName = txtDefinitionName.Text;
                fdd.ShortDescription = txtFileShortDesc.Text;
                // SubscriptionId is written as 0 on every save.
                fdd.SubscriptionId = 0;

                var selectedCompositions = grdCompositions.GetSelectedFieldValues("RuleId");
                // Only the first selected composition counts; with none selected the id is 0.
                fdd.CompositionId = selectedCompositions.Count > 0 ? Convert.ToInt64(selectedCompositions[0]) : 0;
                if (cboTagTypes.SelectedItem != null)
                    fdd.TagTypeId = Convert.ToInt64(cboTagTypes.SelectedItem.Value);
                else
                    fdd.TagTypeId = null;
                // cboTags is rebound with the chosen tag type as the data source parameter, so its
                // items match that type before SelectedItem is read below.
                if (cboTagTypes.SelectedItem != null)
                {
                    TagsObjDS.SelectParameters["tagtypeId"].DefaultValue = cboTagTypes.SelectedItem.Value.ToString();
                    cboTags.DataBind();
                }

                if (cboTags.SelectedItem != null)
                    fdd.DefinitionTagId = Convert.ToInt64(cboTags.SelectedItem.Value);
                else
                    fdd.DefinitionTagId = null;
                // The cbxStorageType item values 0, 1 and 2 select file system, FTP or database.
                // Each branch sets its own target and nulls the others, so a definition keeps one
                // storage target. A storage type item must be selected here.
                switch (Convert.ToInt32(cbxStorageType.SelectedItem.Value))
                {
                    case 0:
                        // The file and FTP branches take the LocationId of the first selected row,
                        // or null when no row is selected. The format id is 0 when no format is
                        // chosen.
                        var selectedFile = grdFileLocs.GetSelectedFieldValues("LocationId");
                        fdd.FileLocationId = selectedFile.Count > 0 ? fdd.FileLocationId = Convert.ToInt64(selectedFile[0]) : fdd.FileLocationId = null;
                        fdd.DatabaseConnection = null;
                        fdd.FtpLocationId = null;
                        fdd.FtpLocationName = null;
                        fdd.FileFormatId = cboDFDFileFormats.SelectedItem == null ? 0 : Convert.ToInt64(cboDFDFileFormats.SelectedItem.Value);
                        break;
                    case 1:
                        var selectedFtp = grdFtpLocs.GetSelectedFieldValues("LocationId");
                        fdd.FtpLocationId = selectedFtp.Count > 0 ? fdd.FtpLocationId = Convert.ToInt64(selectedFtp[0]) : fdd.FtpLocationId = null;
                        fdd.DatabaseConnection = null;
                        fdd.FileLocationId = null;
                        fdd.FileFormatId = cboDFDFileFormats.SelectedItem == null ? 0 : Convert.ToInt64(cboDFDFileFormats.SelectedItem.Value);
                        break;
                    case 2:
                        // For a database target, the connection details come from the
                        // storageDatabaseConnection control. They are stored as one raw string
                        // built by CreateRawConnection.
                        ImportDatabaseConnection dbCon = storageDatabaseConnection.GetDatabaseConnectionDetails();

                        // If the definition already has a stored connection and the control
                        // returns the literal "null text password", the stored password is carried
                        // into the new string, so editing other details keeps it.
                        if (!string.IsNullOrEmpty(fdd.DatabaseConnection))
                        {
                             var objCon = new ImportDatabaseConnection();
                             objCon.ExtractConnectionDetails(fdd.DatabaseConnection);
                            if (!string.IsNullOrEmpty(objCon.Password) && dbCon.Password == "null text password")
                            {
                                dbCon.Password = objCon.Password;
                            }
                        }

                        fdd.DatabaseConnection = ImportDatabaseConnection.CreateRawConnection(dbCon);
                        fdd.FileLocationId = null;
                        fdd.FtpLocationId = null;
                        fdd.FtpLocationName = null;
                        // Database storage always gets a database-table format from
                        // CreateAndOrGetFileFormat. For example, with no format chosen and no
                        // format of that type in the list, a hidden format is added and its new id
                        // is stored.
                        long? formatId = cboDFDFileFormats.SelectedItem == null ? (long?)null : Convert.ToInt64(cboDFDFileFormats.SelectedItem.Value);
                        ImportDataFileFormat dbFileFormat = CreateAndOrGetFileFormat(formatId, StorageDetail.StorageLocationTypeEnum.Database);
                        fdd.FileFormatId = dbFileFormat.FileFormaId;
                        break;
                }

                // The post-processing and scope rule ids are written as 0 on every save.
                fdd.PostProcessingRuleId = 0;
                fdd.ScopeRuleId = 0;

                ExceptionDistributionDefinition distrib = new ExceptionDistributionDefinition();
                // The severity list sits inside the cboSeverity dropdown template and is found by
                // the id "lstSeverity".
                var lstExSeverity = (ASPxListBox)cboSeverity.FindControl("lstSeverity");
                // Exception rules are saved only when at least one severity is selected. Otherwise
                // the definition's existing exception distribution is flagged for deletion.
                if (lstExSeverity.SelectedItems.Count > 0)
                {
                    // Reuses the definition's current exception distribution id, parsed through
                    // its string form, so that an update targets the same record.
                    distrib.ExceptionDistributionId = Int64.Parse(fdd.ExceptionDistributionId.ToString());
                    // Both paths leave the severity list empty before the selected items are
                    // added.
                    if (distrib.ExceptionSeverities == null)
                        distrib.ExceptionSeverities = new List<ExceptionSeverityDefinition>();
                    else
                        distrib.ExceptionSeverities.Clear();
                    // Each selected item becomes one severity, with its value parsed as the id and
                    // its text used as the name.
                    foreach (ListEditItem item in lstExSeverity.SelectedItems)
                    {
                        var exSeverity = new ExceptionSeverityDefinition
                        {
                            ExceptionSeverityId = Int64.Parse(item.Value.ToString()),
                            SeverityName = item.Text
                        };
                        distrib.ExceptionSeverities.Add(exSeverity);
                    }
                    distrib.HoldAllRecords = chkHold.Checked;
                    distrib.ReleaseAllValidRecords = chkRelease.Checked;
                    if (spnIntervalValue.Value != null)
                    {
                       distrib.ReleaseInterval = Int64.Parse(spnIntervalValue.Value.ToString());
                    }

                    // A missing status or interval unit is saved as 0, not null.
                    if (cboStatus.SelectedItem != null)
                    {
                        distrib.ExceptionActionedStatusId = Int64.Parse(cboStatus.SelectedItem.Value.ToString());
                    }
                    else
                    {
                        distrib.ExceptionActionedStatusId = 0;
                    }

                    if (cboIntervalUnit.SelectedItem != null)
                    {
                        distrib.ReleaseIntervalPeriod = Int64.Parse(cboIntervalUnit.SelectedItem.Value.ToString());
                    }
                    else
                    {
                        distrib.ReleaseIntervalPeriod = 0;
                    }
                    fdd.ExceptionDistribution = distrib;
                }
                else
                {
                    fdd.ExceptionDistribution.Delete = true;
                }
                // A definition with an id above zero is updated. Otherwise it is added, the grid
                // is rebound and the row with the returned id is selected, so the next save finds
                // it and updates it.
                if (fdd.FileDistributionId > 0)
                {
                    fddHelper.Update(fdd);
                }
                else
                {
                    fdd.FileDistributionId = 0;
                    var fddid = fddHelper.Add(fdd);
                    grdDistributions.DataBind();
                    grdDistributions.Selection.SelectRowByKey(fddid);
                }
                txtDefinitionName.Focus();
                // Session and the field now both point to the saved object, so LoadContent on
                // later requests works on it.
                Session[CurrentFidKey] = fdd;
                _distributionFid = fdd;
                errmessage.Text = "File distribution definition saved successfully.";
            }
            catch (Exception ex)
            {
                errmessage.Text = "Failed to save the file distribution definition.";
                LoggingManager.LogGalveVoSystemError(ex);
            }
            // Reached after a successful save or a caught exception; the popup shows whichever
            // message errmessage holds.
            errpopup.ShowOnPageLoad = true;
        }

        /// <summary>
        /// Returns a database-table format for Database storage and null for any other location
        /// type. It looks first for the format with fileFormatId if that format is a DatabaseTable,
        /// then for the first DatabaseTable format, and otherwise adds a new hidden one. Example:
        /// if id 7 belongs to a format of another type, the first DatabaseTable format is returned.
        /// </summary>
        public ImportDataFileFormat CreateAndOrGetFileFormat(long? fileFormatId, StorageDetail.StorageLocationTypeEnum locationType)
        {
            if (locationType.Equals(StorageDetail.StorageLocationTypeEnum.Database))
            {
                var formatAdmin = new ImportDataFileFormatAdmin(_ddlService);
                ImportDataFileFormat objFileFormat = null;
                // Only the formats returned by GetFileFormatsForDistribution are searched.
                var lstFormats = formatAdmin.GetFileFormatsForDistribution();
                if (fileFormatId.HasValue)
                {
                    // Any and FirstOrDefault use the same condition, so the second call always
                    // finds the match that the first one confirmed.
                    if (lstFormats.Any(a => (a.FileFormaId == fileFormatId && fileFormatId != null && a.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable)))
                    {
                        objFileFormat = lstFormats.FirstOrDefault(f => (f.FileFormaId == fileFormatId && fileFormatId != null && f.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable));
                    }
                    else
                    {
                        objFileFormat = lstFormats.FirstOrDefault(f => f.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable);
                    }
                }
                else
                {
                    objFileFormat = lstFormats.FirstOrDefault(f => f.FileTypeId == (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable);
                }
                if (objFileFormat == null)
                {
                    objFileFormat = new ImportDataFileFormat
                    {
                        Description = "Remote Database Format",
                        FileTypeId = (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable,
                        Visibility = (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Hidden
                    };
                    // The new format is hidden so it stays out of the format lists staff pick
                    // from; the id Add returns is kept on this object, which the caller reads.
                    objFileFormat.FileFormaId = formatAdmin.Add(objFileFormat);
                }
                // Holds either the found format or the newly added one with its id set.
                return objFileFormat;
            }
            return null;
        }

        /// <summary>
        /// Handles the tab panel callback. "fddselected" loads the definition selected in
        /// grdDistributions into the controls, and an empty selection changes nothing.
        /// "refreshformatlist" re-runs the format data source and puts the previous selection back.
        /// </summary>
        protected void CbpDistributionTabCallback(object source, CallbackEventArgsBase e)
        {
            var param = CallbackHelper.GetParameters(e.Parameter);
            if (param.ContainsKey("fddselected"))
            {

                var selectdistribution = grdDistributions.GetSelectedFieldValues("FileDistributionId");
                if (selectdistribution.Count != 0)
                {
                    pnlDistributionFields.Enabled = true;
                    pnlComposition.Enabled = true;
                    pnlDistributionFields.Enabled = true;
                    btnFDDCustom.Enabled = true;
                    // Grid selections are cleared first so that only rows belonging to the newly
                    // loaded definition end up selected.
                    grdCompositions.Selection.UnselectAll();
                    grdFtpLocs.Selection.UnselectAll();
                    grdFileLocs.Selection.UnselectAll();
                    LoadFddControls(Convert.ToInt64(selectdistribution[0]));
                }
                return;
            }

            if (param.ContainsKey("refreshformatlist"))
            {
                if (cboDFDFileFormats.SelectedItem != null)
                {
                    // The selection is restored by list position, not by format id.
                    var id = cboDFDFileFormats.SelectedItem.Index;
                    dsFileFormats.Select();
                    cboDFDFileFormats.SelectedIndex = id;
                }
            }
        }

        /// <summary>
        /// Fills every tab from the stored definition with this id and then keeps that definition
        /// in Session; an unknown id changes only the focus. The storage view follows the format
        /// type. A DatabaseTable format shows the database view; otherwise a non-null FTP location
        /// shows FTP, and only then a non-null file location shows the file system.
        /// </summary>
        protected void LoadFddControls(long id)
        {
            var fddHelper = new DistributionFileDefinitionHelper(_ddlService);
            var fdd = fddHelper.GetDistributionFileDefinitionById(id);
            if (fdd != null)
            {
                txtDefinitionName.Text = fdd.FileDistributionName;
                txtFileShortDesc.Text = fdd.ShortDescription;
                // A format id that is not in the combo leaves the previous selection in place.
                if (cboDFDFileFormats.Items.FindByValue(Convert.ToInt64(fdd.FileFormatId)) != null)
                    cboDFDFileFormats.SelectedIndex = cboDFDFileFormats.Items.FindByValue(Convert.ToInt64(fdd.FileFormatId)).Index;

                // The tag type must be selected and cboTags rebound for it before the definition's
                // tag can be found in cboTags.
                if (fdd.TagTypeId != null)
                {
                    if (cboTagTypes.Items.FindByValue((int)fdd.TagTypeId) != null)
                    {
                        cboTagTypes.SelectedIndex = cboTagTypes.Items.FindByValue((int)fdd.TagTypeId).Index;
                        TagsObjDS.SelectParameters["tagtypeId"].DefaultValue = fdd.TagTypeId.ToString();
                        cboTags.DataBind();
                    }
                }
                if (fdd.DefinitionTagId != null)
                {
                    // The tag is selected only when cboTagTypes shows text, which normally means
                    // the tag type step above found its item.
                    if (((cboTagTypes.Text ?? "") != ""))
                    {
                        if (cboTags.Items.FindByValue((int)fdd.DefinitionTagId) != null)
                            cboTags.SelectedIndex = cboTags.Items.FindByValue((int)fdd.DefinitionTagId).Index;
                    }
                }

                var helper = new ImportDataFileFormatAdmin(_ddlService);
                // The file type of the stored format, not the location fields, decides whether the
                // database view is used.
                var ffObject = helper.GetFileFormatById(fdd.FileFormatId);
                if (ffObject != null)
                {
                    switch (ffObject.FileTypeId)
                    {
                        case (int)ImportDataFileFormatTypeAdmin.FileFormatType.DatabaseTable:
                            cbxStorageType.SelectedIndex = 2;
                            var dbObj = new ImportDatabaseConnection(fdd.DatabaseConnection);
                            storageDatabaseConnection.SetDatabaseConnectionDetails(dbObj, true);
                            SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.Database, true);
                            break;
                        default:
                            if (fdd.FtpLocationId != null)
                            {
                                SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.Ftp, true);
                                grdFtpLocs.DataBind();
                                grdFtpLocs.Selection.UnselectAll();
                                cbxStorageType.SelectedIndex = 1;
                                txtCurrentFTPLocation.Text = string.Empty;
                                // The location caption and row selection are set only for ids
                                // above zero.
                                if (fdd.FtpLocationId > 0 && fdd.FtpLocationId != null)
                                {
                                    txtCurrentFTPLocation.Text = fdd.FtpLocationName;
                                    grdFtpLocs.Selection.SelectRowByKey(fdd.FtpLocationId.Value);
                                }
                            }
                            else if (fdd.FileLocationId != null)
                            {
                                SetLocationVisibility(StorageDetail.StorageLocationTypeEnum.FileSystem, true);
                                grdFileLocs.DataBind();
                                grdFileLocs.Selection.UnselectAll();
                                cbxStorageType.SelectedIndex = 0;
                                txtCurrentFileLocation.Text = string.Empty;
                                if (fdd.FileLocationId > 0 && fdd.FileLocationId != null)
                                {
                                    txtCurrentFileLocation.Text = fdd.FileLocationName;
                                    // For file locations, the focused row also moves to the
                                    // location's row.
                                    grdFileLocs.FocusedRowIndex = grdFileLocs.FindVisibleIndexByKeyValue(fdd.FileLocationId);
                                    grdFileLocs.Selection.SelectRowByKey((long)fdd.FileLocationId);
                                }
                            }
                            break;
                    }
                }
                // The composition grid is rebound and cleared. The stored composition's name is
                // then found by its key and used to locate the row to select.
                grdCompositions.DataBind();
                grdCompositions.Selection.UnselectAll();
                if (fdd.CompositionId > 0)
                {
                    var vi = grdCompositions.FindVisibleIndexByKeyValue(fdd.CompositionId);
                    txtCurrentComposition.Text = (grdCompositions.GetRowValues(vi, new[] { "RuleName" }) ?? "").ToString();
                    // Scans the visible rows for the first RuleName equal to that name, moves the
                    // pager to the row's page and selects the row. With a page size of 10, row 23
                    // gives PageIndex 2.
                    for (int i = 0; i < grdCompositions.VisibleRowCount; i++)
                    {
                        if (grdCompositions.GetRowValues(i, new[] { "RuleId" }) != null)
                        {
                            if (grdCompositions.GetRowValues(i, new[] { "RuleName" }).ToString() == txtCurrentComposition.Text)
                            {
                                grdCompositions.PageIndex = i / grdCompositions.SettingsPager.PageSize;
                                grdCompositions.Selection.SelectRow(i);
                                break;
                            }
                        }
                    }
                }
                // Exception settings are loaded only when the definition has an exception
                // distribution id above zero; otherwise those controls are reset.
                if (fdd.ExceptionDistributionId > 0 && fdd.ExceptionDistributionId != null)
                {
                    var lstExSeverity = (ASPxListBox)cboSeverity.FindControl("lstSeverity");
                    lstExSeverity.DataBind();
                    foreach (var item in fdd.ExceptionDistribution.ExceptionSeverities)
                    {
                        // Each saved severity id is looked up as a string in the freshly bound
                        // list and marked selected.
                        lstExSeverity.Items.FindByValue(item.ExceptionSeverityId.ToString()).Selected = true;
                    }
                    chkHold.Checked = fdd.ExceptionDistribution.HoldAllRecords;
                    if (fdd.ExceptionDistribution.ExceptionActionedStatusId != null && cboStatus.Items.FindByValue(fdd.ExceptionDistribution.ExceptionActionedStatusId.ToString()) != null)
                    {
                        cboStatus.Items.FindByValue(fdd.ExceptionDistribution.ExceptionActionedStatusId.ToString()).Selected = true;
                    }
                    chkRelease.Checked = fdd.ExceptionDistribution.ReleaseAllValidRecords;
                    spnIntervalValue.Value = fdd.ExceptionDistribution.ReleaseInterval;
                    if (fdd.ExceptionDistribution.ReleaseIntervalPeriod != null && cboIntervalUnit.Items.FindByValue(fdd.ExceptionDistribution.ReleaseIntervalPeriod.ToString()) != null)
                    {
                        cboIntervalUnit.Items.FindByValue(fdd.ExceptionDistribution.ReleaseIntervalPeriod.ToString()).Selected = true;
                    }
                }
                else
                {
                    ClearExceptionManagementControls();
                }
                // The loaded definition becomes the one that LoadContent and the "loadStorage"
                // callback read on later requests.
                Session[CurrentFidKey] = fdd;
            }
            txtDefinitionName.Focus();
        }

        /// <summary>
        /// Resets the definition controls for a new entry. Grids are rebound with their selections
        /// cleared, and the captions, tags, format choice and exception settings are emptied. The
        /// storage type combo and the database connection control are not touched here.
        /// </summary>
        protected void ClearFddControls()
        {
            grdDistributions.DataBind();
            grdDistributions.Selection.UnselectAll();
            txtDefinitionName.Text = string.Empty;
            txtFileShortDesc.Text = string.Empty;
            cboDFDFileFormats.SelectedIndex = -1;
            grdFileLocs.DataBind();
            grdFileLocs.Selection.UnselectAll();
            txtCurrentFTPLocation.Text = string.Empty;
            grdFtpLocs.DataBind();
            grdFtpLocs.Selection.UnselectAll();
            txtCurrentFileLocation.Text = string.Empty;
            grdCompositions.DataBind();
            grdCompositions.Selection.UnselectAll();
            txtCurrentComposition.Text = string.Empty;
            cboTagTypes.SelectedIndex = -1;
            cboTags.SelectedIndex = -1;
            cboTags.Text = string.Empty;
            ClearExceptionManagementControls();
        }

        /// <summary>
        /// Clears the severity choice, hold, status, release and unit, and sets the interval to 0.
        /// </summary>
        protected void ClearExceptionManagementControls()
        {
            cboSeverity.Text = "";
            var lstExSeverity = (ASPxListBox)cboSeverity.FindControl("lstSeverity");
            foreach (ListEditItem item in lstExSeverity.Items)
            {
                item.Selected = false;
            }
            chkHold.Checked = false;
            cboStatus.SelectedIndex = -1;
            chkRelease.Checked = false;
            spnIntervalValue.Value = 0;
            cboIntervalUnit.SelectedIndex = -1;
        }

        /// <summary>
        /// "compselect" copies the first selected composition's RuleName into the caption, and
        /// keeps the old text when none is selected. "compclear" empties only the caption and
        /// leaves the grid selection as it is.
        /// </summary>
        protected void CbpCompositionCallback(object source, CallbackEventArgsBase e)
        {
            var param = CallbackHelper.GetParameters(e.Parameter);
            if (param.ContainsKey("compselect"))
            {
                var selectedrows = grdCompositions.GetSelectedFieldValues("RuleName");
                if (selectedrows.Count > 0)
                {
                    txtCurrentComposition.Text = selectedrows[0].ToString();
                }
            }
            if (param.ContainsKey("compclear"))
            {
                txtCurrentComposition.Text = string.Empty;
            }
        }

        /// <summary>
        /// Sets the tag data source's "tagtypeId" parameter from the "Id" value, which applies the
        /// next time cboTags is bound.
        /// </summary>
        protected void CbpRefreshTagsCallback(object source, CallbackEventArgsBase e)
        {
            var param = CallbackHelper.GetParameters(e.Parameter);
            if (param.ContainsKey("Id"))
            {
                TagsObjDS.SelectParameters["tagtypeId"].DefaultValue = param["Id"].ToString();
            }
        }

        /// <summary>
        /// Writes the callback parameter into the "btnFileLocPopup" button edit in the LocationName
        /// edit cell, if that control exists. The local variable hides the field of the same name.
        /// </summary>
        protected void CbpCloseFolderSelectionCallBack(object source, CallbackEventArgsBase e)
        {
            var txtCurrentFileLocation = grdFileLocs.FindEditRowCellTemplateControl(grdFileLocs.Columns["LocationName"] as GridViewDataColumn, "btnFileLocPopup") as ASPxButtonEdit;
            if (txtCurrentFileLocation != null)
            {
                txtCurrentFileLocation.Text = e.Parameter.ToString();
            }
        }

        /// <summary>
        /// Builds a new format from the format editor with Distribution visibility, adds it, and
        /// returns its new id as the callback result. Empty row-count boxes become 0, and
        /// unselected type and subtype combos become 0.
        /// </summary>
        protected void CbkCreateNewFileFormatCallback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            var helper = new ImportDataFileFormatAdmin(_ddlService);
            var formatObject = new ImportDataFileFormat
             {
                 DataRow =
                     Convert.ToInt32(string.IsNullOrEmpty(txtDataRow.Text) ? "0" : txtDataRow.Text),
                 Description = txtFileFormatName.Text,
                 FileEndIdentifier = txtFileEnd.Text,
                 FileStartIdentifier = txtFileStart.Text,
                 FileSubType =
                     Convert.ToInt32(cboDataSubType.Value ?? 0),
                 FileTypeId =
                     Convert.ToInt32(cboFileType.Value ?? 0),
                 HasHeader = chkHeader.Checked,
                 HeaderRow =
                     Convert.ToInt32(string.IsNullOrEmpty(txtHeaderRow.Text) ? "0" : txtHeaderRow.Text),
                 HeaderRowsToIgnore = Convert.ToInt32(string.IsNullOrEmpty(txtIgnoreHeaderRow.Text) ? "0" : txtIgnoreHeaderRow.Text),
                 IgnoreAfterRow = 0,
                 RowEndIdentifier = txtRowEnd.Text,
                 RowStartIdentifier = txtRowStart.Text,
                 TrailerRowsToIgnore =
                     Convert.ToInt32(string.IsNullOrEmpty(txtIgnoreTrailerRow.Text) ? "0" : txtIgnoreTrailerRow.Text),
                 Visibility = (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Distribution,
                 XsdFilePath = btnXSD.Text
             };

            // A delimiter value of "/t" is stored as a tab character. Any other value must be a
            // single character for Convert.ToChar, and empty combo text leaves the delimiter
            // unset.
            if (!string.IsNullOrEmpty(cboBodyDelimiters.Text.ToString()))
            {
                formatObject.BodyDelimiter = Convert.ToChar(cboBodyDelimiters.Value.ToString() == "/t" ? "\t" : cboBodyDelimiters.Value.ToString());
            }
            if (!string.IsNullOrEmpty(cboHeadDelimiters.Text.ToString()))
            {
                formatObject.HeaderDelimiter = Convert.ToChar(cboHeadDelimiters.Value.ToString() == "/t" ? "\t" : cboHeadDelimiters.Value.ToString());
            }

            dsFileFormats.Select();
            // The id returned by Add is sent to the client as text.
            e.Result = helper.Add(formatObject).ToString();
        }

        /// <summary>
        /// Handles format editor commands by key. It checks in this order, and the first match
        /// returns: "initialise", "formatnew", "insert" (no action), "update", "formatselect",
        /// "formatselectbyid".
        /// </summary>
        protected void CbpFileFormatCallBack(object source, CallbackEventArgsBase e)
        {
            var param = CallbackHelper.GetParameters(e.Parameter);
            // Opens the editor on the format chosen in cboDFDFileFormats. Without one, it selects
            // the first row of grdFileFormats and loads that format instead.
            if (param.ContainsKey("initialise"))
            {
                long id = 0;
                if (cboDFDFileFormats.SelectedItem != null)
                {
                    id = Convert.ToInt64(cboDFDFileFormats.SelectedItem.Value);
                }
                if (id > 0)
                {
                    lblFileType.Enabled = true;
                    cboFileType.Enabled = true;
                    pnlXSD.Enabled = true;
                    pnlSubTypes.Enabled = true;
                    pnlDefFields.Enabled = true;
                    LoadFileFormatControls(id);
                    grdFileFormats.Selection.SelectRowByKey(id);
                    cboFileType.Focus();
                }
                else
                {
                    lblFileType.Enabled = true;
                    cboFileType.Enabled = true;
                    pnlXSD.Enabled = true;
                    pnlSubTypes.Enabled = true;
                    pnlDefFields.Enabled = true;
                    // SelectRow(0) picks the first visible row; with an empty grid nothing is
                    // selected and nothing is loaded.
                    grdFileFormats.Selection.SelectRow(0);
                    var selfilformat = grdFileFormats.GetSelectedFieldValues("FileFormaId");
                    if (selfilformat.Count > 0)
                    {
                        LoadFileFormatControls(Convert.ToInt64(selfilformat[0]));
                    }
                }
                return;
            }

            if (param.ContainsKey("formatnew"))
            {
                ClearAllFileFormatControls();
                DisableAllControlsExceptFileNameAndBodyDelimiter(-1);
                return;
            }

            if (param.ContainsKey("insert"))
            {
                return;
            }

            // Copies the editor fields onto the selected format, or onto a new one when no row is
            // selected. A format with an id above zero is updated; otherwise it is added and its
            // new row is selected.
            if (param.ContainsKey("update"))
            {
                var helper = new ImportDataFileFormatAdmin(_ddlService);
                ImportDataFileFormat formatObject;
                var selFilFormat = grdFileFormats.GetSelectedFieldValues("FileFormaId");
                if (selFilFormat.Count > 0)
                {
                    formatObject = helper.GetFileFormatById(Convert.ToInt64(selFilFormat[0]));
                }
                else
                {
                    formatObject = new ImportDataFileFormat();
                }

                formatObject.DataRow =
                    Convert.ToInt32(string.IsNullOrEmpty(txtDataRow.Text) ? "0" : txtDataRow.Text);
                formatObject.Description = txtFileFormatName.Text;
                formatObject.FileEndIdentifier = txtFileEnd.Text;
                formatObject.FileStartIdentifier = txtFileStart.Text;
                formatObject.FileSubType =
                    Convert.ToInt32(cboDataSubType.Value ?? 0);
                formatObject.FileTypeId =
                    Convert.ToInt32(cboFileType.Value ?? 0);
                formatObject.HasHeader = chkHeader.Checked;
                formatObject.HeaderRow =
                    Convert.ToInt32(string.IsNullOrEmpty(txtHeaderRow.Text) ? "0" : txtHeaderRow.Text);
                formatObject.HeaderRowsToIgnore =
                    Convert.ToInt32(string.IsNullOrEmpty(txtIgnoreHeaderRow.Text) ? "0" : txtIgnoreHeaderRow.Text);
                formatObject.IgnoreAfterRow = 0;
                formatObject.RowEndIdentifier = txtRowEnd.Text;
                formatObject.RowStartIdentifier = txtRowStart.Text;
                formatObject.TrailerRowsToIgnore =
                    Convert.ToInt32(string.IsNullOrEmpty(txtIgnoreTrailerRow.Text) ? "0" : txtIgnoreTrailerRow.Text);
                formatObject.XsdFilePath = btnXSD.Text;
                formatObject.Visibility = (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Distribution;

                if (!string.IsNullOrEmpty(cboHeadDelimiters.Text.ToString()))
                {
                    formatObject.HeaderDelimiter = Convert.ToChar(cboHeadDelimiters.Value.ToString() == "/t" ? "\t" : cboHeadDelimiters.Value.ToString());
                }
                if (!string.IsNullOrEmpty(cboBodyDelimiters.Text.ToString()))
                {
                    formatObject.BodyDelimiter = Convert.ToChar(cboBodyDelimiters.Value.ToString() == "/t" ? "\t" : cboBodyDelimiters.Value.ToString());
                }
                if (formatObject.FileFormaId > 0)
                {
                    helper.Update(formatObject);
                }
                else
                {
                    // A format added here is saved with the file type that was picked.
                    formatObject.FileTypeId = Convert.ToInt32(cboFileType.Value ?? 0);
                    var fid = helper.Add(formatObject);
                    grdFileFormats.Selection.SelectRowByKey(fid);
                    grdFileFormats.DataBind();
                }
                // After saving, the editor returns to its restricted layout for the saved file
                // type.
                DisableAllControlsExceptFileNameAndBodyDelimiter(formatObject.FileTypeId);
                return;
            }

            if (param.ContainsKey("formatselect"))
            {
                var selFilFormat = grdFileFormats.GetSelectedFieldValues("FileFormaId");
                // A row must be selected, because index 0 is read directly.
                LoadFileFormatControls(Convert.ToInt64(selFilFormat[0]));
                return;
            }

            if (param.ContainsKey("formatselectbyid"))
            {
                long selectedFormatId;
                // A non-numeric value leaves the id at 0, and that 0 is still passed on to
                // LoadFileFormatControls.
                long.TryParse(param["formatselectbyid"], out selectedFormatId);
                LoadFileFormatControls(selectedFormatId);
            }
        }

        /// <summary>
        /// Resets the editor for a new format. The numeric boxes and row identifiers become "0",
        /// the other text fields become empty, and the combos are unselected.
        /// </summary>
        protected void ClearAllFileFormatControls()
        {
            txtFileFormatName.Text = string.Empty;
            cboFileType.SelectedIndex = -1;
            cboDataSubType.SelectedIndex = -1;
            cboHeadDelimiters.SelectedIndex = -1;
            txtHeaderRow.Text = "0";
            txtIgnoreHeaderRow.Text = "0";
            txtIgnoreDataRow.Text = "0";
            txtIgnoreTrailerRow.Text="0";
            txtFileEnd.Text = string.Empty;
            txtFileStart.Text = string.Empty;
            txtRowEnd.Text= "0";
            txtRowStart.Text = "0";
            txtDataRow.Text = "0";
            chkHeader.Checked = false;
            cboBodyDelimiters.SelectedIndex = -1;
            btnXSD.Text = string.Empty;
        }

        /// <summary>
        /// "changetype" carries the newly picked file type id, and the editor layout is reapplied
        /// for that type.
        /// </summary>
        protected void CbpResetFileFormatFieldsCallBack(object source, CallbackEventArgsBase e)
        {
            var param = CallbackHelper.GetParameters(e.Parameter);
            if (param.ContainsKey("changetype"))
            {
                EnableFileFormatControls(Convert.ToInt32(param["changetype"].ToString()));
            }
        }

        /// <summary>
        /// Loads one format into the editor and expects GetFileFormatById to return one. Read-only
        /// flags are lifted first, then the fields are filled, and finally the type layout disables
        /// most fields again.
        /// </summary>
        protected void LoadFileFormatControls(long formatId)
        {
            EnableAllControls();
            var helper = new ImportDataFileFormatAdmin(_ddlService);
            var ffObject = helper.GetFileFormatById(formatId);
            txtDataRow.Text = ffObject.DataRow.ToString();
            txtFileFormatName.Text = ffObject.Description;
            txtFileEnd.Text = ffObject.FileEndIdentifier;
            txtFileStart.Text = ffObject.FileStartIdentifier;
            if (cboFileType.Items.FindByValue((int)ffObject.FileTypeId) != null)
            {
                cboFileType.SelectedIndex = cboFileType.Items.FindByValue((int)ffObject.FileTypeId).Index;
            }
            if (cboDataSubType.Items.FindByValue((int)ffObject.FileSubType) != null)
            {
                cboDataSubType.SelectedIndex = cboDataSubType.Items.FindByValue((int)ffObject.FileSubType).Index;
            }
            chkHeader.Checked = ffObject.HasHeader;
            txtHeaderRow.Text = ffObject.HeaderRow.ToString();
            txtIgnoreHeaderRow.Text = ffObject.HeaderRowsToIgnore.ToString();
            txtIgnoreDataRow.Text = ffObject.IgnoreAfterRow.ToString();
            txtRowEnd.Text = ffObject.RowEndIdentifier;
            txtRowStart.Text = ffObject.RowStartIdentifier;
            txtIgnoreTrailerRow.Text = ffObject.TrailerRowsToIgnore.ToString();
            btnXSD.Text = ffObject.XsdFilePath;
            // A tab delimiter is matched by the item text "tab", because its item value is "/t"
            // rather than a tab character. Other delimiters are matched by value, and an unknown
            // delimiter keeps the previous selection.
            switch (ffObject.BodyDelimiter)
            {
                case '\t':
                    cboBodyDelimiters.SelectedIndex = cboBodyDelimiters.Items.FindByText("tab").Index;
                    break;
                default:
                    if (cboBodyDelimiters.Items.FindByValue(ffObject.BodyDelimiter.ToString()) != null)
                    {
                        cboBodyDelimiters.SelectedIndex = cboBodyDelimiters.Items.FindByValue(ffObject.BodyDelimiter.ToString()).Index;
                    }
                    break;
            }
            switch (ffObject.HeaderDelimiter)
            {
                case '\t':
                    cboHeadDelimiters.SelectedIndex = cboHeadDelimiters.Items.FindByText("tab").Index;
                    break;
                default:
                    if (cboHeadDelimiters.Items.FindByValue(ffObject.HeaderDelimiter.ToString()) != null)
                    {
                        cboHeadDelimiters.SelectedIndex = cboHeadDelimiters.Items.FindByValue(ffObject.HeaderDelimiter.ToString()).Index;
                    }
                    break;
            }
            EnableFileFormatControls(ffObject.FileTypeId);
        }

        /// <summary>
        /// Applies the restricted editor layout. The format name, file type and body delimiter stay
        /// editable, and the subtype and definition panels stay enabled while the XSD panel is
        /// disabled. Header is unticked and the header delimiter is forced to its first item.
        /// </summary>
        private void DisableAllControlsExceptFileNameAndBodyDelimiter(long fileTypeId)
        {
            pnlXSD.Enabled = false;
            pnlSubTypes.Enabled = true;
            pnlDefFields.Enabled = true;
            txtFileFormatName.ReadOnly = false;
            // -1 (new format) and 0 (no type) select the combo's second item; any other value
            // selects the item with that type, which must exist.
            if (fileTypeId == -1 || fileTypeId == 0)
            {
                cboFileType.SelectedIndex = 1;
            }
            else
            {
                cboFileType.SelectedIndex = cboFileType.Items.FindByValue((int)fileTypeId).Index;
            }
            cboFileType.Enabled = true;
            cboDataSubType.Enabled = false;

            //Defaults
            chkHeader.Checked = false;
            chkHeader.Enabled = false;

            txtIgnoreHeaderRow.Enabled = false;
            txtIgnoreDataRow.Enabled = false;
            txtIgnoreTrailerRow.Enabled = false;
            
            cboHeadDelimiters.SelectedIndex = 0;
            cboHeadDelimiters.Enabled = false;

            // Keeps the current body delimiter, or falls back to the first item when none is
            // selected.
            cboBodyDelimiters.SelectedIndex = (cboBodyDelimiters.SelectedIndex == -1 ? 0 : cboBodyDelimiters.SelectedIndex);
            cboBodyDelimiters.Enabled = true;            
            txtHeaderRow.Enabled = false;
            txtDataRow.Enabled = false;
            txtRowStart.Enabled = false;
            txtRowEnd.Enabled = false;
            txtFileStart.Enabled = false;
            txtFileEnd.Enabled = false;
        }

        /// <summary>
        /// Every file type currently gets the same restricted layout.
        /// </summary>
        protected void EnableFileFormatControls(long filetype)
        {
            DisableAllControlsExceptFileNameAndBodyDelimiter(filetype);
        }

        /// <summary>
        /// Lifts read-only flags and shows the dropdown buttons. Enabled flags set by the
        /// restricted layout are left unchanged.
        /// </summary>
        protected void EnableAllControls()
        {
            pnlXSD.Enabled = true;
            pnlSubTypes.Enabled = true;
            pnlDefFields.Enabled = true;
            cboBodyDelimiters.ReadOnly = false;
            cboBodyDelimiters.DropDownButton.Visible = true;
            cboHeadDelimiters.ReadOnly = false;
            cboHeadDelimiters.DropDownButton.Visible = true;
            txtHeaderRow.ReadOnly = false;
            txtIgnoreHeaderRow.ReadOnly = false;
            txtIgnoreDataRow.ReadOnly = false;
            txtIgnoreTrailerRow.ReadOnly = false;
            txtFileEnd.ReadOnly = false;
            txtFileStart.ReadOnly = false;
            txtRowEnd.ReadOnly = false;
            txtRowStart.ReadOnly = false;
            txtDataRow.ReadOnly = false;
        }

        #endregion

        #region File Locations grid
        protected void GrdFileLocsHtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e)
        {
            ASPxGridView grid = sender as ASPxGridView;
            int index = grid.EditingRowVisibleIndex;
        }
        /// <summary>
        /// Adds a file location for the folder picked in the edit form's StorageDetail control. It
        /// then cancels the grid's own insert and closes the editor, because the admin class has
        /// already stored the row. The folder is passed to the client in the
        /// "cptxtCurrentFileLocation" JS property, and an empty folder saves nothing.
        /// </summary>
        protected void GrdFileLocsRowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            var grid = sender as ASPxGridView;
            var objImport = new ImportDataFileLocation();
            var storageDetail = grdFileLocs.FindEditFormTemplateControl("storageFileSysDetail") as StorageDetail;
            objImport.LocationName = storageDetail.FolderBrowser.GetSelectedFolderLocation();
            objImport.Enabled = true;
            if (!string.IsNullOrEmpty(objImport.LocationName))
            {
                // The key is overwritten when it is already present and added otherwise, so
                // repeated edits never add it twice.
                if (grid.JSProperties.ContainsKey("cptxtCurrentFileLocation"))
                {
                    grid.JSProperties["cptxtCurrentFileLocation"] = objImport.LocationName;
                }
                else
                {
                    grid.JSProperties.Add("cptxtCurrentFileLocation", objImport.LocationName);
                }
                var helper = new ImportDataFileLocationAdmin(_ddlService);
                helper.Add(objImport);
            }
            // Prevent the default insert operation
            e.Cancel = true;
            // Cancel editing
            grid.CancelEdit();
        }
        /// <summary>
        /// Works like the insert handler, but keeps the editing row's LocationId so the existing
        /// location is updated.
        /// </summary>
        protected void GrdFileLocsRowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            var grid = sender as ASPxGridView;
            var objImport = new ImportDataFileLocation();
            // GetRowValues with a single field returns that value itself, which is then cast to
            // long.
            objImport.LocationId = (long)grdFileLocs.GetRowValues(grdFileLocs.EditingRowVisibleIndex, new[] { "LocationId" });
            var storageDetail = grdFileLocs.FindEditFormTemplateControl("storageFileSysDetail") as StorageDetail;
            objImport.LocationName = storageDetail.FolderBrowser.GetSelectedFolderLocation();
            objImport.Enabled = true;
            if (!string.IsNullOrEmpty(objImport.LocationName))
            {
                if (grid.JSProperties.ContainsKey("cptxtCurrentFileLocation"))
                {
                    grid.JSProperties["cptxtCurrentFileLocation"] = objImport.LocationName;
                }
                else
                {
                    grid.JSProperties.Add("cptxtCurrentFileLocation", objImport.LocationName);
                }
                var helper = new ImportDataFileLocationAdmin(_ddlService);
                helper.Update(objImport);
            }
            // Prevent the default update operation
            e.Cancel = true;
            // Cancel editing
            grid.CancelEdit();
        }

        /// <summary>
        /// Acts only on the first key of the parameter dictionary. "filelocselect" shows the
        /// selected location name or empties the caption. "filelocclear" also clears the grid
        /// selection. "loadStorage" switches to the view given by cbxStorageType, stores the index
        /// in Session and refreshes that view.
        /// </summary>
        protected void CbpFileLocationCallback(object source, CallbackEventArgsBase e)
        {
            var param = CallbackHelper.GetParameters(e.Parameter);
            if (param != null && param.Count > 0)
            {
                switch (param.Keys.FirstOrDefault())
                {
                    case "filelocselect":
                        var selectedrows = grdFileLocs.GetSelectedFieldValues("LocationName");
                        txtCurrentFileLocation.Text = selectedrows.Count > 0 ? selectedrows[0].ToString() : string.Empty;
                        break;
                    case "filelocclear":
                        grdFileLocs.Selection.UnselectAll();
                        txtCurrentFileLocation.Text = string.Empty;
                        break;
                    case "loadStorage":
                        int storagelocationview = -1;
                        if (cbxStorageType.SelectedItem != null)
                        {
                            // If the item value is not a string, "as" yields null, TryParse fails
                            // and nothing changes.
                            if (int.TryParse(cbxStorageType.SelectedItem.Value as string, out storagelocationview))
                            {
                                locationView.ActiveViewIndex = storagelocationview;
                                Session[StorageLocationViewKey] = storagelocationview;
                                switch (storagelocationview)
                                {
                                    case 0:
                                        grdFileLocs.DataBind();
                                        break;
                                    case 1:
                                        grdFtpLocs.DataBind();
                                        break;
                                    case 2:
                                        // For the database view, the connection control is filled
                                        // from the definition loaded this request. It is cleared
                                        // when there is no such definition or the definition has
                                        // no connection.
                                        if (_distributionFid != null)
                                        {
                                            if (!string.IsNullOrEmpty(_distributionFid.DatabaseConnection))
                                            {
                                                storageDatabaseConnection.SetDatabaseConnectionDetails(new ImportDatabaseConnection(_distributionFid.DatabaseConnection), true);
                                            }
                                            else
                                            {
                                                storageDatabaseConnection.ClearDatabaseConnectionDetails(true);
                                            }
                                        }
                                        else
                                        {
                                            storageDatabaseConnection.ClearDatabaseConnectionDetails(true);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
        }

        #endregion File Locations grid

        #region Ftp locations grid
        protected void GrdFtpLocsHtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e)
        {
            ASPxGridView grid = sender as ASPxGridView;
            int index = grid.EditingRowVisibleIndex;
        }

        /// <summary>
        /// Builds an FTP location from the edit form's new values and adds it through the admin
        /// class. Text fields are read with ToString, so each must be present. The flags go through
        /// Convert.ToBoolean, which turns null into false.
        /// </summary>
        protected void GrdFtpLocsRowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            var grid = sender as ASPxGridView;
            var objImport = new ImportDataFileFtpLocation
            {
                UnzipFirstFlag = Convert.ToBoolean(e.NewValues["UnzipFirstFlag"]),
                ZipFlag = Convert.ToBoolean(e.NewValues["ZipFlag"]),
                Enabled = Convert.ToBoolean(e.NewValues["Enabled"]),
                Uuencode = Convert.ToBoolean(e.NewValues["Uuencode"]),
                DecryptionKey = e.NewValues["DecryptionKey"].ToString(),
                EncryptionType = e.NewValues["EncryptionType"].ToString(),
                FtpFolderName = e.NewValues["FtpFolderName"].ToString(),
                HostName =e.NewValues["HostName"].ToString(),
                Mode = e.NewValues["Mode"].ToString(),
                Name = e.NewValues["Name"].ToString(),
                Password = e.NewValues["Password"].ToString(),
                Port = e.NewValues["Port"].ToString(),
                UserName = e.NewValues["UserName"].ToString()
            };
            var helper = new ImportDataFileFtpLocationAdmin(_ddlService);
            helper.Add(objImport);

            // Prevent the default insert operation
            e.Cancel = true;
            // Cancel editing
            grid.CancelEdit();
        }

        /// <summary>
        /// Uses the same mapping as the insert handler, with the row key from e.Keys[0] cast to
        /// long so the existing location is updated.
        /// </summary>
        protected void GrdFtpLocsRowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            var grid = sender as ASPxGridView;
            var objImport = new ImportDataFileFtpLocation
            {
                LocationId = (long)e.Keys[0],
                UnzipFirstFlag = Convert.ToBoolean(e.NewValues["UnzipFirstFlag"]),
                ZipFlag = Convert.ToBoolean(e.NewValues["ZipFlag"]),
                Enabled = Convert.ToBoolean(e.NewValues["Enabled"]),
                Uuencode = Convert.ToBoolean(e.NewValues["Uuencode"]),
                DecryptionKey = e.NewValues["DecryptionKey"].ToString(),
                EncryptionType = e.NewValues["EncryptionType"].ToString(),
                FtpFolderName = e.NewValues["FtpFolderName"].ToString(),
                HostName = e.NewValues["HostName"].ToString(),
                Mode = e.NewValues["Mode"].ToString(),
                Name = e.NewValues["Name"].ToString(),
                Password = e.NewValues["Password"].ToString(),
                Port = e.NewValues["Port"].ToString(),
                UserName = e.NewValues["UserName"].ToString()
            };
            var helper = new ImportDataFileFtpLocationAdmin(_ddlService);
            helper.Update(objImport);
            // Prevent the default update operation
            e.Cancel = true;
            // Cancel editing
            grid.CancelEdit();
        }

        /// <summary>
        /// "ftplocselect" shows the first selected location's Name or empties the caption.
        /// "ftplocclear" also clears the grid selection, and both keys can be handled in one
        /// callback.
        /// </summary>
        protected void CbpFtpLocationCallback(object source, CallbackEventArgsBase e)
        {
            var param = CallbackHelper.GetParameters(e.Parameter);
            if (param.ContainsKey("ftplocselect"))
            {
                var selectedrows = grdFtpLocs.GetSelectedFieldValues("Name");
                if (selectedrows.Count > 0)
                {
                    txtCurrentFTPLocation.Text = selectedrows[0].ToString();
                }
                else
                {
                    txtCurrentFTPLocation.Text = string.Empty;
                }
            }
            if (param.ContainsKey("ftplocclear"))
            {
                grdFtpLocs.Selection.UnselectAll();
                txtCurrentFTPLocation.Text = string.Empty;
            }
        }
        #endregion

    }
}
