namespace TALLENEX.GalveVo.UI
{
    public partial class pagACInvest
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidPage;
        protected global::DevExpress.Web.ASPxMenu.ASPxMenu menu1;
        protected global::DevExpress.Web.ASPxMenu.ASPxMenu logoutMenu;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbkMain;
        protected global::System.Web.UI.WebControls.Panel pnlTop;
        protected ctlSplash splashscreen;
        protected global::System.Web.UI.WebControls.Panel pnlLeft;
        protected global::System.Web.UI.WebControls.Panel pnlMain;
        protected global::System.Web.UI.WebControls.Panel pnlRight;
        protected global::System.Web.UI.WebControls.Panel pnlBottom;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpChangePassword;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popChangePassword;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtAciCurrentPassword;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtAciNewPassword;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtAciConfirmNewPassword;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnApplyChangePwd;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnCloseChangePwd;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popAciMessage;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl5;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblAciUserActionMessage;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnAciMessageClose;
    }
}
