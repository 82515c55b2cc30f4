/*
 * Code-behind for a popup page that lists connection records (name, host, port, account, folder,
 * encryption and zip settings) in a grid and edits one record at a time in a side form, using
 * ImportDataFileFtpLocationAdmin. On the first load it can preselect a row by name from the query
 * string. On every request it writes the parent popup name and return method into the main
 * callback panel's client init script. Client callbacks drive the rest: cbpMain selects, clears,
 * activates or deactivates rows, cbpConnectionFields loads or blanks the form, and three
 * ASPxCallback handlers handle save, save-as and save-before-leave. The grid's current selection
 * is the shared state: Save, activate, deactivate and save-as all take the last selected
 * LocationId to decide whether to update an existing record or add a new one.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxGridView;
using DevExpress.XtraCharts;
using TALLENEX.GalveVo.Framework.Visualization3D;
using DevExpress.Web.Data;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Service.RulesManagement;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.GalveVo.Framework.DataInput;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Distribution.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Web.ASPxGridView.Export;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Presentation.Helpers;

namespace TALLENEX.GalveVo.UI
{
    public partial class popMaintainConnections : BasePage
    {
        /// <summary>
        /// Resolved once per page instance, when the page object is constructed.
        /// </summary>
        readonly string ConnectionString = DDLService.GetDefaultConnectionString();
        /// <summary>
        /// One DDLService, shared by every ImportDataFileFtpLocationAdmin this page creates in
        /// LoadFields, Save and the save-as callback.
        /// </summary>
        private DDLService _ddlService = new DDLService();

        private string __parentPopupName;
        /// <summary>
        /// The setter ignores a value equal to the current one; Page_Load writes the backing field
        /// directly, so the setter is not used there.
        /// </summary>
        public string ParentPopupName
        {
            get { return __parentPopupName; }
            set
            {
                if (__parentPopupName == value)
                    return;
                __parentPopupName = value;
            }
        }

        private string __parentReturnJSMethod;
        /// <summary>
        /// Same early-return setter as ParentPopupName, also bypassed by Page_Load.
        /// </summary>
        public string ParentReturnJSMethod
        {
            get { return __parentReturnJSMethod; }
            set
            {
                if (__parentReturnJSMethod == value)
                    return;
                __parentReturnJSMethod = value;
            }
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            // Query-string values are copied into the hidden field only on the first request; the
            // hidden field carries them to the client and through later callbacks.
            if (!this.Page.IsPostBack)
            {
                if (Request.QueryString["selConnText"] != null)
                {
                    hdnControl.Set("selConnText", Request.QueryString["selConnText"]);
                    // The grid is reached through the callback panel and splitter, then bound
                    // before its rows are read, so that VisibleRowCount and GetRowValues reflect
                    // current data.
                    ASPxGridView grdConnections = (ASPxGridView)cbpMain.FindControl("PopConnSplitter").FindControl("grdConnections");
                    grdConnections.DataBind();
                    grdConnections.Selection.UnselectAll();
                    // Scans every visible row by its Name value. The loop does not stop at a
                    // match, so if several rows share the name, each is selected and the form ends
                    // up holding the last one.
                    for (int i = 0; i < grdConnections.VisibleRowCount; i++)
                    {
                        if (grdConnections.GetRowValues(i, new string[] { "Name" }) != null)
                        {
                            if (grdConnections.GetRowValues(i, new string[] { "Name" }).ToString() == Request.QueryString["selConnText"])
                            {
                                // Moves the pager to the page holding the match: with PageSize 10,
                                // row index 25 gives PageIndex 2, the third page, since PageIndex
                                // is zero-based.
                                grdConnections.PageIndex = i / grdConnections.SettingsPager.PageSize;
                                grdConnections.Selection.SelectRow(i);
                                Int64 connId = Convert.ToInt64(grdConnections.GetRowValues(i, new string[] { "LocationId" }));
                                LoadFields(connId);
                                txtPopConnName.Focus();
                            }
                        }
                    }
                }

                if (Request.QueryString["parentPopup"] != null)
                {
                    hdnControl.Set("parentPopup", Request.QueryString["parentPopup"]);
                }

                if (Request.QueryString["returnJSMethod"] != null)
                {
                    hdnControl.Set("parentReturnJSMethod", Request.QueryString["returnJSMethod"]);
                }
            }

            // Reassigned from the query string on every request, postbacks and callbacks included,
            // because these fields are not kept between requests.
            this.__parentPopupName = Request.QueryString["parentPopup"];
            this.__parentReturnJSMethod = Request.QueryString["returnJSMethod"];

            // Both names must be present and pass IsScriptName, because they are placed unquoted
            // into client script: the return method becomes s.cpParentReturnMethod and the popup
            // is looked up on window.parent. The doubled braces are string.Format escapes for the
            // literal braces of the function body.
            if (!string.IsNullOrEmpty(__parentReturnJSMethod) && !string.IsNullOrEmpty(__parentPopupName)
                && IsScriptName(__parentReturnJSMethod) && IsScriptName(__parentPopupName))
                cbpMain.ClientSideEvents.Init = string.Format("function(s,e){{s.cpParentReturnMethod={0};s.cpParentPopup=window.parent.{1};}}", __parentReturnJSMethod, __parentPopupName);
        }

        /// <summary>
        /// Accepts only a dotted chain of JavaScript-style identifiers: "popMain" and "grid.ctl_1"
        /// match, while "a;b", "a()" and "a..b" do not.
        /// </summary>
        private static bool IsScriptName(string name)
        {
            return Regex.IsMatch(name, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        }

        protected void cbpMain_CallBack(object source, CallbackEventArgsBase e)
        {

            // CallbackHelper turns the client parameter string into key/value pairs. Only the
            // first key found among select, clear, activate and deactivate, checked in that order,
            // is acted on.
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters.ContainsKey("select"))
            {
                ASPxGridView grdConnections = (ASPxGridView)cbpMain.FindControl("PopConnSplitter").FindControl("grdConnections");
                grdConnections.DataBind();
                grdConnections.Selection.UnselectAll();
                for (int i = 0; i < grdConnections.VisibleRowCount; i++)
                {
                    // Compares the string form of LocationId with the select parameter, so the
                    // client must send the id exactly as ToString renders it.
                    if (grdConnections.GetRowValues(i, new string[] { "LocationId" }) != null)
                    {
                        if (grdConnections.GetRowValues(i, new string[] { "LocationId" }).ToString() == parameters["select"])
                        {
                            grdConnections.PageIndex = i / grdConnections.SettingsPager.PageSize;
                            grdConnections.Selection.SelectRow(i);

                            // The form is reloaded only when the client also sends load; otherwise
                            // only the grid selection and page change.
                            if (parameters.ContainsKey("load"))
                            {
                                LoadFields(Convert.ToInt64(parameters["select"]));

                            }
                            // Stops at the first row with a matching id.
                            break;
                        }
                    }
                }
            }
            else if (parameters.ContainsKey("clear"))
            {
                // Clears both the grid selection and the form, so the next Save finds no selection
                // and adds a new record.
                ASPxGridView grdConnections = (ASPxGridView)cbpMain.FindControl("PopConnSplitter").FindControl("grdConnections");
                grdConnections.Selection.UnselectAll();
                ClearFields();
            }
            else if (parameters.ContainsKey("activate"))
            {

                // Save works from the grid's current selection. Activate therefore updates the
                // selected record with the form's values and Enabled set; with nothing selected it
                // adds a new record.
                chkPopActive.Checked = true;
                Save();
                // Rebinds so the grid shows the changed Enabled state.
                this.grdConnections.DataBind();

                Common.InvalidateCache("ConnectionListKey");
            }
            else if (parameters.ContainsKey("deactivate"))
            {
                // After the disabled record is saved, the selection and the form are cleared, so
                // deactivating leaves the editor empty.
                chkPopActive.Checked = false;
                Save();
                this.grdConnections.DataBind();
                this.grdConnections.Selection.UnselectAll();
                ClearFields();
                Common.InvalidateCache("ConnectionListKey");
            }
        }

        protected void cbpConnectionFields_CallBack(object source, CallbackEventArgsBase e)
        {
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            // Reads the last selected LocationId; with no selection, nothing is loaded.
            if (parameters.ContainsKey("load"))
            {
                ASPxGridView grdConnections = (ASPxGridView)cbpMain.FindControl("PopConnSplitter").FindControl("grdConnections");
                List<object> selectedValues = grdConnections.GetSelectedFieldValues(new string[] { "LocationId" });
                if (selectedValues.Count > 0)
                {
                    Int64 connId = Convert.ToInt64(selectedValues[selectedValues.Count - 1]);
                    LoadFields(connId);
                }
            }
            else if (parameters.ContainsKey("clear"))
            {
                ClearFields();
                txtPopConnName.Focus();
            }
            else if (parameters.ContainsKey("new"))
            {
                ClearFields();

                // NEW is only displayed in the id label. Save decides between add and update from
                // the grid selection, not from this label.
                lblPopConnID.Text = "NEW";
                chkPopActive.Checked = true;
                txtPopConnName.Focus();
            }


        }

        protected void LoadFields(Int64 Id)
        {
            // Fetches the record by id and copies each of its values into the matching editor.
            ImportDataFileFtpLocationAdmin admin = new ImportDataFileFtpLocationAdmin(_ddlService);
            var conn = admin.GetFileFtpLocationById(Id);
            lblPopConnID.Text = Id.ToString();
            this.txtPopConnName.Text = conn.Name;
            this.txtPopAccount.Text = conn.UserName;
            // JSProperties is dictionary-backed, so the key is overwritten when present and added
            // otherwise; adding the same key a second time would throw. The cp-prefixed entry
            // becomes a property of the client-side account editor.
            if (txtPopAccount.JSProperties.ContainsKey("cpIsPassword"))
            {
                txtPopAccount.JSProperties["cpIsPassword"] = 1;
            }
            else
            {
                txtPopAccount.JSProperties.Add("cpIsPassword", 1);
            }


            this.txtPopPwd.Text = conn.Password;
            this.txtPopHost.Text = conn.HostName;
            this.txtPopHostPort.Text = conn.Port;
            this.txtPopDir.Text = conn.FtpFolderName;
            this.txtPopEncryptionType.Text = conn.EncryptionType;
            this.txtPopEncryptionKey.Text = conn.DecryptionKey;
            this.cboMode.Text = conn.Mode;
            this.chkPopUuenCode.Checked = conn.Uuencode;
            this.chkPopZipFlag.Checked = conn.ZipFlag;
            this.chkPopUnZipFirst.Checked = conn.UnzipFirstFlag;
            this.chkPopActive.Checked = conn.Enabled;
            // Runs each required editor's validation against the loaded values, so a stored record
            // with missing data is flagged at once.
            ValidateFields(false);
        }

        protected void ClearFields()
        {
            lblPopConnID.Text = "";
            this.txtPopConnName.Text = "";
            this.txtPopAccount.Text = "";
            this.txtPopPwd.Text = "";
            this.txtPopHost.Text = "";
            this.txtPopHostPort.Text = "";
            this.txtPopDir.Text = "";
            this.txtPopEncryptionType.Text = "";
            this.txtPopEncryptionKey.Text = "";
            // Mode resets to the combo's first item rather than to blank.
            this.cboMode.SelectedIndex = 0;
            this.chkPopUuenCode.Checked = false;
            this.chkPopZipFlag.Checked = false;
            this.chkPopUnZipFirst.Checked = false;
            this.chkPopActive.Checked = false;
            // Resets validity so that a blank form shows no errors.
            ValidateFields(true);
        }

        /// <summary>
        /// Reads the flags set by the last validation of the six required editors; the encryption
        /// fields, mode and check boxes are not part of this check.
        /// </summary>
        protected bool IsValidConnection()
        {
            if (txtPopConnName.IsValid && txtPopAccount.IsValid && txtPopPwd.IsValid && txtPopHost.IsValid && txtPopHostPort.IsValid && txtPopDir.IsValid)
                return true;
            return false;
        }

        /// <summary>
        /// With reset true, the six required editors are marked valid without looking at their
        /// contents; with false, each editor runs its own validation, which updates its IsValid.
        /// </summary>
        protected void ValidateFields(bool reset)
        {
            if (reset)
            {
                txtPopConnName.IsValid = true;
                txtPopAccount.IsValid = true;
                txtPopPwd.IsValid = true;
                txtPopHost.IsValid = true;
                txtPopHostPort.IsValid = true;
                txtPopDir.IsValid = true;
            }
            else
            {
                txtPopConnName.Validate();
                txtPopAccount.Validate();
                txtPopPwd.Validate();
                txtPopHost.Validate();
                txtPopHostPort.Validate();
                txtPopDir.Validate();
            }
        }
        /// <summary>
        /// Writes the form into a connection record and returns its LocationId. With a grid
        /// selection, it reloads the last selected record and overwrites its fields, so anything
        /// the form does not cover keeps its stored value. With no selection, it builds a new
        /// record and returns the id from Add.
        /// </summary>
        protected Int64 Save()
        {
            ImportDataFileFtpLocationAdmin admin = new ImportDataFileFtpLocationAdmin(_ddlService);
            Int64 nLocationId = 0;
            ASPxGridView grdConnections = (ASPxGridView)cbpMain.FindControl("PopConnSplitter").FindControl("grdConnections");
            List<object> selectedValues = grdConnections.GetSelectedFieldValues(new string[] { "LocationId" });

            ImportDataFileFtpLocation datFTP = new ImportDataFileFtpLocation();
            bool isEdit = (selectedValues.Count == 0) ? false : true;
            if (isEdit)
            {
                datFTP.LocationId = Convert.ToInt64(selectedValues[selectedValues.Count - 1]);
                datFTP = admin.GetFileFtpLocationById(datFTP.LocationId);
            }


            datFTP.UnzipFirstFlag = Convert.ToBoolean(this.chkPopUnZipFirst.Checked);
            datFTP.ZipFlag = Convert.ToBoolean(this.chkPopZipFlag.Checked);
            datFTP.Enabled = Convert.ToBoolean(this.chkPopActive.Checked);
            datFTP.Uuencode = Convert.ToBoolean(this.chkPopUuenCode.Checked);
            datFTP.DecryptionKey = this.txtPopEncryptionKey.Text;
            datFTP.EncryptionType = this.txtPopEncryptionType.Text;
            datFTP.FtpFolderName = this.txtPopDir.Text;
            datFTP.HostName = this.txtPopHost.Text;
            datFTP.Mode = this.cboMode.Text;
            datFTP.Name = this.txtPopConnName.Text;
            // The password is replaced only when the editor holds something other than empty or
            // the fixed placeholder text. Leaving the editor untouched on an edit therefore keeps
            // the stored password.
            if (!string.IsNullOrEmpty(this.txtPopPwd.Text) && this.txtPopPwd.Text != "null text password")
            {
                datFTP.Password = this.txtPopPwd.Text;
            }
            datFTP.Port = this.txtPopHostPort.Text;
            datFTP.UserName = this.txtPopAccount.Text;

            if (isEdit)
            {
                admin.Update(datFTP);
                nLocationId = datFTP.LocationId;
            }
            else
            {
                nLocationId = admin.Add(datFTP);
            }

            // Drops the cache entry under ConnectionListKey so the list is rebuilt after this
            // change.
            Common.InvalidateCache("ConnectionListKey");
            return nLocationId;

        }

        /// <summary>
        /// Result codes sent to the client: -2 when a required editor is invalid, otherwise the
        /// saved LocationId; -1 is only the starting value.
        /// </summary>
        protected void cbkSave_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            e.Result = "-1";
            if (!IsValidConnection())
            {
                e.Result = "-2";
                return;
            }

            e.Result = Save().ToString();

        }

        /// <summary>
        /// Needs both a saveAs name and a selected row; without a selection the result stays -1.
        /// </summary>
        protected void cbkSaveAs_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            e.Result = "-1";
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters.ContainsKey("saveAs"))
            {
                if (!IsValidConnection())
                {
                    e.Result = "-2";
                    return;
                }

                ASPxGridView grdConnections = (ASPxGridView)cbpMain.FindControl("PopConnSplitter").FindControl("grdConnections");
                List<object> selectedValues = grdConnections.GetSelectedFieldValues(new string[] { "LocationId" });
                if (selectedValues.Count > 0)
                {
                    ImportDataFileFtpLocationAdmin admin = new ImportDataFileFtpLocationAdmin(_ddlService);
                    Int64 connId = Convert.ToInt64(selectedValues[selectedValues.Count - 1]);
                    // The new record starts from the stored record, not from the form, so unsaved
                    // edits in the editors are not carried over; only Name comes from the
                    // parameter.
                    ImportDataFileFtpLocation conn = admin.GetFileFtpLocationById(connId);

                    ImportDataFileFtpLocation newConn = new ImportDataFileFtpLocation();
                    newConn = conn;

                    newConn.Name = parameters["saveAs"];

                    // Add returns the new record's id, which is sent back as the result.
                    e.Result = admin.Add(newConn).ToString();

                    Common.InvalidateCache("ConnectionListKey");
                }
            }
        }

        /// <summary>
        /// Same flow as cbkSave, except that invalid input leaves the result at -1 instead of -2.
        /// </summary>
        protected void cbkIsDirtySave_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            e.Result = "-1";
            if (!IsValidConnection())
            {
                e.Result.ToString();
                return;
            }

            e.Result = Save().ToString();
        }


    }
}
