namespace TALLENEX.GalveVo.UI
{
    public partial class popMaintainConnections
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsFTPLocs;
        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hdnControl;
        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControls;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMain;
        protected global::DevExpress.Web.ASPxSplitter.ASPxSplitter PopConnSplitter;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl LHSPane;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdConnections;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl RHSpane;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpConnectionFields;
        protected global::DevExpress.Web.ASPxPanel.ASPxPanel pnlConnectionDetails;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent9;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel8;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblPopConnID;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblPopConnName;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopConnName;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnPopConnCancel;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnPopConnSave;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnPopConnSaveAs;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnUse;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblAccount;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopAccount;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopPwd;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblHost;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopHost;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel3;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopHostPort;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel4;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopDir;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel2;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopEncryptionType;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel5;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopEncryptionKey;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel6;
        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cboMode;
        protected global::DevExpress.Web.ASPxEditors.ASPxCheckBox chkPopUuenCode;
        protected global::DevExpress.Web.ASPxEditors.ASPxCheckBox chkPopZipFlag;
        protected global::DevExpress.Web.ASPxEditors.ASPxCheckBox chkPopUnZipFirst;
        protected global::DevExpress.Web.ASPxEditors.ASPxCheckBox chkPopActive;
        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbkSave;
        protected global::DevExpress.Web.ASPxMenu.ASPxPopupMenu popConnMenu;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupSaveAs;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl4;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel7;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtSaveAsName;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton3;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton4;
        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbkSaveAs;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl saveWarnpopup;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl7;
        protected global::DevExpress.Web.ASPxLoadingPanel.ASPxLoadingPanel lpWarnMessage;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblWarnMessage;
        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbkIsDirtySave;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl errpopup;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel errmessage;
    }
}
