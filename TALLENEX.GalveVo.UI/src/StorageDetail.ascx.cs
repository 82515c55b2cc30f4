/*
 * Lets a page view and edit one storage location for import data: a file system folder, an FTP
 * site or a database table. On every load, Page_Load picks the visible view from
 * StorageLocationType, so the host must set that property before the control loads. The Get
 * methods copy editor values into a new contract object. The Set methods fill the editors from
 * such an object, and the Clear methods reset them. The FTP password and decryption key are sent
 * to the hidden field under "pass" and "decryptKey" rather than into text boxes. The database
 * view's callback panel shows or hides the login editors to match the integrated-security
 * checkbox.
 */
#region directives

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Service.Import;

#endregion directives

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// User control whose public methods are the only way the host reads or writes the storage
    /// settings; its child editors are protected fields bound from the markup.
    /// </summary>
    public class StorageDetail : BaseControl
    {
        #region Public Enumerations

        //----------------------------
        /// <summary>
        /// Location types for storage of link source data. 
        /// </summary>
        public enum StorageLocationTypeEnum
        {
            /// <summary>
            /// These values are used directly as MultiView view indexes in Page_Load, so their
            /// order must match the order of the views inside storageTypeViews: FileSystem 0, Ftp
            /// 1, Database 2.
            /// </summary>
            FileSystem = 0,
            Ftp,
            Database
        }

        /// <summary>
        /// Explicit values fix File at 0 and DatabaseTable at 1 however the members are ordered.
        /// </summary>
        public enum StorageTypeEnum
        { File = 0, DatabaseTable = 1, }
        #endregion Public Enumerations

        #region Public Properties
        /// <summary>
        /// payload data type for storage.  
        /// </summary>
        public StorageTypeEnum StorageType { get; set; }

        //--------------------------------------------------
        public StorageLocationTypeEnum StorageLocationType { get; set; }

        //--------------------------------------------------
        public TALLENEX.GalveVo.UI.ctlFolderSelection FolderBrowser
        {
            get
            {
                // Exposes the folder picker in the file system view so the host page can work with
                // it directly.
                return folderBrowser;
            }
        }

        #endregion Public Properties

        #region Events

        //----------------------------------------------
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included; a value outside the three cases leaves
            // ActiveViewIndex as the markup set it.
            switch (StorageLocationType)
            {
                case StorageLocationTypeEnum.FileSystem:
                    storageTypeViews.ActiveViewIndex = (int)StorageLocationTypeEnum.FileSystem;
                    break;

                case StorageLocationTypeEnum.Ftp:
                    storageTypeViews.ActiveViewIndex = (int)StorageLocationTypeEnum.Ftp;
                    break;

                case StorageLocationTypeEnum.Database:
                    storageTypeViews.ActiveViewIndex = (int)StorageLocationTypeEnum.Database;
                    // Item values are enum members, not strings. SetDatabaseConnectionDetails
                    // matches them with FindByValue, and GetDatabaseConnectionDetails turns the
                    // selected value back into the enum through its name, so both depend on these
                    // values.
                    cbxDatabaseServerType.Items.AddRange(new List<ListEditItem> {
                        new ListEditItem("Sql Server 2005", ImportDatabaseConnection.DatabaseTypeEnum.SqlServer2005 ),
                        new ListEditItem("Sql Server 2008", ImportDatabaseConnection.DatabaseTypeEnum.SqlServer2008 ) });
                    break;
            }
        }

        #endregion Events

        #region Public Methodss

        //---------------------------------------------------
        public ImportDataFileFtpLocation GetFtpLocationDetails()
        {
            // Builds a fresh object on each call, so later edits to the editors do not change an
            // object that was already returned.
            var l = new ImportDataFileFtpLocation();

            l.Name = txtName.Text;
            l.HostName = txtHost.Text;
            l.UserName = txtUser.Text;
            l.Password = txtPassword.Text;
            l.FtpFolderName = txtFolder.Text;
            // Port is copied as raw text; nothing here checks that it is numeric.
            l.Port = txtPort.Text;
            // SelectedItem must not be null here; SetFtpLocationDetails and
            // ClearFtpLocationDetails always leave an item selected in both combo boxes.
            l.EncryptionType = cboEncryptionType.SelectedItem.Value.ToString();
            l.DecryptionKey = txtDecryptionKey.Text;
            l.Mode = cboMode.SelectedItem.Value.ToString();
            l.Uuencode = chbUuenCode.Checked;
            l.ZipFlag = chbZip.Checked;
            l.UnzipFirstFlag = chbUnZipFirst.Checked;
            l.Enabled=chbActivate.Checked;
            
            return l;
        }

        //---------------------------------------------------
        public void SetFtpLocationDetails(ImportDataFileFtpLocation fl)
        {
            // A null location leaves every editor as it was instead of clearing it.
            if (fl == null)
            {
                return;
            }
            txtName.Text = fl.Name;
            txtName.Text = fl.Name;
            txtHost.Text = fl.HostName;
            txtUser.Text = fl.UserName;
            // The password goes into the hidden field, not into txtPassword, while
            // GetFtpLocationDetails reads txtPassword.Text.
            hidValues.Set("pass", fl.Password);
            txtFolder.Text = fl.FtpFolderName;
            txtPort.Text = fl.Port;

            // FindByValue matches the stored string against item values; an unknown or null value
            // falls back to the first item so a selection always exists.
            ListEditItem li = cboEncryptionType.Items.FindByValue(fl.EncryptionType);

            if (li != null)
            {
                cboEncryptionType.SelectedItem = li;
            }
            else
            {
                cboEncryptionType.SelectedIndex = 0;
            }

            // Like the password, the decryption key goes to the hidden field, while the Get
            // methods read txtDecryptionKey.Text.
            hidValues.Set("decryptKey", fl.DecryptionKey);

            li = cboMode.Items.FindByValue(fl.Mode);

            if (li != null)
            {
                cboMode.SelectedItem = li;
            }
            else
            {
                cboMode.SelectedIndex = 0;
            }
            chbUuenCode.Checked = fl.Uuencode;
            chbZip.Checked = fl.ZipFlag;
            chbUnZipFirst.Checked = fl.UnzipFirstFlag;
            chbActivate.Checked = fl.Enabled;
        }

        //-------------------------------------
        public void ClearFtpLocationDetails()
        {
            // Resets to the defaults of a new location; chbActivate starts checked, so a new
            // location is enabled unless the user unchecks it.
            txtName.Text = "";
            txtName.Text = "";
            txtHost.Text = "";
            txtUser.Text = "";
            hidValues.Set("pass", "");
            txtFolder.Text = "";
            txtPort.Text = "";
            cboEncryptionType.SelectedIndex = 0;
            hidValues.Set("decryptKey", "");
            cboMode.SelectedIndex = 0;
            chbUuenCode.Checked = false;
            chbZip.Checked = false;
            chbUnZipFirst.Checked = false;
            chbActivate.Checked = true;
        }

        //-----------------------------------------------------------
        public bool IsFileFtpLocationValid()
        {
            // Each flag is assigned as its own statement, so every empty required field is marked
            // invalid at once rather than stopping at the first.
            txtName.IsValid = txtName.Text.Length > 0;

            txtHost.IsValid = txtHost.Text.Length > 0;
            txtFolder.IsValid = txtFolder.Text.Length > 0;


            //Validate decrypt key
            if (string.IsNullOrEmpty(txtDecryptionKey.Text) && cboEncryptionType.SelectedIndex > 0)
            {
                // Index 0 is the only encryption choice accepted without a key. For example, index
                // 2 with an empty key marks the combo invalid; index 0 with an empty key passes.
                cboEncryptionType.IsValid = false;
            }
            else
            {
                cboEncryptionType.IsValid = true;
            }


            // Combines the flags set above; txtUser, txtPort and txtPassword are not required.
            bool valid = txtName.IsValid && txtHost.IsValid && txtFolder.IsValid && cboEncryptionType.IsValid;

            // Removes the "pass" and "decryptKey" entries only when the form passes, so a failed
            // check keeps them for the next round trip.
            if (valid) hidValues.Clear();

            return valid;
        }

        //------------------------------------
        public ImportDataFileFtpLocation GetFileSystemDetails()
        {
            // Reads the same FTP editors and returns the same type as GetFtpLocationDetails, with
            // the same need for a selection in both combo boxes.
            var l = new ImportDataFileFtpLocation();

            l.Name = txtName.Text;
            l.HostName = txtHost.Text;
            l.UserName = txtUser.Text;
            l.Password = txtPassword.Text;
            l.FtpFolderName = txtFolder.Text;
            l.Port = txtPort.Text;
            l.EncryptionType = cboEncryptionType.SelectedItem.Value.ToString();
            l.DecryptionKey = txtDecryptionKey.Text;
            l.Mode = cboMode.SelectedItem.Value.ToString();
            l.Uuencode = chbUuenCode.Checked;
            l.ZipFlag = chbZip.Checked;
            l.UnzipFirstFlag = chbUnZipFirst.Checked;
            l.Enabled = chbActivate.Checked;

            return l;
        }

        //--------------------------------------
        public void SetFileSystemDetails(ImportDatabaseConnection databaseConn)
        {
        }

        //----------------------------------------
        public ImportDatabaseConnection GetDatabaseConnectionDetails()
        {
            // The selected value is an enum member, so ToString gives its name, for example
            // "SqlServer2008", which Enum.Parse maps back to the member. With no server type
            // selected, as after ClearDatabaseConnectionDetails, SelectedItem is null and this
            // line throws.
            return new ImportDatabaseConnection
            {
                ServerType = (ImportDatabaseConnection.DatabaseTypeEnum)Enum.Parse(typeof(ImportDatabaseConnection.DatabaseTypeEnum), cbxDatabaseServerType.SelectedItem.Value.ToString()),
                ServerName = txtDatabaseServer.Text,
                IntegratedSecurity = chkUseIntegrated.Checked,
            
                DatabaseName = txtDatabaseName.Text,
                TableName = txtTableName.Text,
                UserName = txtDatabaseUserName.Text,
                Password = txtDatabasePassword.Text,
                AppendMode =rdListReplaceAppend.SelectedIndex
            };
        }

        //---------------------------------------------------
        public void SetDatabaseConnectionDetails(ImportDatabaseConnection databaseConn, bool showReplaceAppendList)
        {
            // Null input leaves the editors unchanged.
            if (databaseConn == null)
            {
                return;
            }
            // If no item has the stored server type as its value, FindByValue returns null and the
            // combo ends up with no selection.
            cbxDatabaseServerType.SelectedItem = cbxDatabaseServerType.Items.FindByValue(databaseConn.ServerType);
            txtDatabaseServer.Text = databaseConn.ServerName;
            txtDatabaseName.Text = databaseConn.DatabaseName;
            txtTableName.Text = databaseConn.TableName;
            txtDatabaseUserName.Text = databaseConn.UserName;
            txtDatabasePassword.Text = databaseConn.Password;
            chkUseIntegrated.Checked = databaseConn.IntegratedSecurity;

            // When the list is hidden, its index is forced to 0, so a later
            // GetDatabaseConnectionDetails returns AppendMode 0 whatever the stored value was.
            if (showReplaceAppendList)
            {
                rdListReplaceAppend.ClientVisible = true;
                rdListReplaceAppend.SelectedIndex = databaseConn.AppendMode;
            }
            else
            {
                rdListReplaceAppend.ClientVisible = false;
                rdListReplaceAppend.SelectedIndex = 0;
            }

            // Sets the client-side property cpIsPassword to 1. The key is checked first because
            // Dictionary.Add throws on a key that already exists, which happens when this method
            // runs more than once.
            if (txtDatabaseUserName.JSProperties.ContainsKey("cpIsPassword"))
            {
                txtDatabaseUserName.JSProperties["cpIsPassword"] = 1;
            }
            else
            {
                txtDatabaseUserName.JSProperties.Add("cpIsPassword", 1);
            }
        }

        //-------------------------------------------------------
        // Clear out the connection properties and remove fields.
        //
        public void ClearDatabaseConnectionDetails(bool showReplaceAppendList)
        {
            // Clears the selection outright, so a server type must be chosen again before
            // GetDatabaseConnectionDetails can be called.
            cbxDatabaseServerType.SelectedItem = null;
            txtDatabaseServer.Text = "";
            chkUseIntegrated.Checked = false;

            // Makes the login editors visible again after the callback may have hidden them; the
            // lblLogin and lblPwd labels are left as they were.
            txtDatabaseUserName.Visible = true;

            txtDatabasePassword.Visible = true;
            
            txtDatabaseName.Text = "";
            txtTableName.Text = "";
            txtDatabaseUserName.Text = "";
            txtDatabasePassword.Text = "";

            if (showReplaceAppendList)
            {
                rdListReplaceAppend.ClientVisible = true;
            }
            else
            {
                rdListReplaceAppend.ClientVisible = false;
            }
            // Always resets to the first option, whether or not the list is shown.
            rdListReplaceAppend.SelectedIndex = 0;
        }

        #endregion Public Methodss

        #region Events

        //----------------------------------------
        protected void OnLoginValidation(object sender, ValidationEventArgs e)
        {
            // With integrated security the check passes; otherwise the password must contain a
            // non-blank character, so "   " fails after Trim.
            e.IsValid = chkUseIntegrated.Checked || ((!chkUseIntegrated.Checked) && (txtDatabasePassword.Text.Trim().Length > 0));
        }

        /// <summary>
        /// Server handler for the database view's callback panel; it re-renders the login editors
        /// to match the checkbox state posted with the callback.
        /// </summary>
        protected void cbpDBview_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            CallbackHelper.GetParameters(e.Parameter);

            // The labels and editors are toggled together so no label is left without its field.
            if (chkUseIntegrated.Checked)
            {
                lblLogin.Visible = false;
                txtDatabaseUserName.Visible = false;

                lblPwd.Visible = false;
                txtDatabasePassword.Visible = false;
            }
            else
            {
                lblLogin.Visible = true;
                txtDatabaseUserName.Visible = true;

                lblPwd.Visible = true;
                txtDatabasePassword.Visible = true;
            }
        }
        #endregion Events

        /// <summary>
        /// Carries the "pass" and "decryptKey" values to the browser; SetFtpLocationDetails writes
        /// them and a passing IsFileFtpLocationValid clears them.
        /// </summary>
        protected DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidValues;
        /// <summary>
        /// Its ActiveViewIndex is taken from StorageLocationType, so the view order must stay
        /// aligned with that enum.
        /// </summary>
        protected System.Web.UI.WebControls.MultiView storageTypeViews;
        protected System.Web.UI.WebControls.View filesystemView;
        protected TALLENEX.GalveVo.UI.ctlFolderSelection folderBrowser;
        protected System.Web.UI.WebControls.View ftpView;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtName;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtHost;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtUser;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtPassword;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtFolder;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtPort;
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cboEncryptionType;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtDecryptionKey;
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cboMode;
        protected DevExpress.Web.ASPxEditors.ASPxCheckBox chbUuenCode;
        protected DevExpress.Web.ASPxEditors.ASPxCheckBox chbZip;
        protected DevExpress.Web.ASPxEditors.ASPxCheckBox chbUnZipFirst;
        protected DevExpress.Web.ASPxEditors.ASPxCheckBox chbActivate;

        #region database view controls

        protected System.Web.UI.WebControls.View databaseView;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpDBview;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent4;
        /// <summary>
        /// Filled in Page_Load with two items whose values are
        /// ImportDatabaseConnection.DatabaseTypeEnum members.
        /// </summary>
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cbxDatabaseServerType;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtDatabaseServer;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtDatabaseName;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtTableName;
        protected DevExpress.Web.ASPxEditors.ASPxCheckBox chkUseIntegrated;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblLogin;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtDatabaseUserName;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblPwd;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtDatabasePassword;
        /// <summary>
        /// Its SelectedIndex is read and written as ImportDatabaseConnection.AppendMode.
        /// </summary>
        protected DevExpress.Web.ASPxEditors.ASPxRadioButtonList rdListReplaceAppend;

        #endregion
    }
}
