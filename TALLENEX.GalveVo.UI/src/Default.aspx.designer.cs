namespace TALLENEX.GalveVo.UI
{

    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControl;
        protected global::DevExpress.Web.ASPxEditors.ASPxHyperLink ASPxHyperLink1;
        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbkDefault;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popLogin;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl2;
        protected global::System.Web.UI.WebControls.Panel pnlLogin;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblUsername1;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox tbLogin;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblPass1;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox tbPassword;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel txtMessage;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnLogin;
        protected global::System.Web.UI.WebControls.Panel pnlChangePassword;
        protected global::DevExpress.Web.ASPxLoadingPanel.ASPxLoadingPanel fakeLoadingPanel;
        protected global::DevExpress.Web.ASPxPanel.ASPxPanel pnlChangePasswordHeader;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblExpiredTitleTitle;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblExpiredMessage;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtAciCurrentPassword;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtAciNewPassword;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtAciConfirmNewPassword;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblChangePasswordStatus;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnApplyChangePwd;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnCloseChangePwd;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popChangePassword;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
    }
}
