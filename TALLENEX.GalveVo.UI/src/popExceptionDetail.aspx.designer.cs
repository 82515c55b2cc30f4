namespace TALLENEX.GalveVo.UI
{
    public partial class popExceptionDetail
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsSourceSchemas;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsLDMSchema;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControls;

        protected global::DevExpress.Web.ASPxNavBar.ASPxNavBar navbarColValueSelectOptions;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cboSeverity;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel2;

        protected global::DevExpress.Web.ASPxEditors.ASPxMemo txtMessage;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel3;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpAttRefresh;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent6;

        protected global::DevExpress.Web.ASPxEditors.ASPxListBox lstAttributes;

        protected global::DevExpress.Web.ASPxEditors.ASPxHyperLink hypDeleteAtt;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btn;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl c_popSelectSchema;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl3;

        protected global::DevExpress.Web.ASPxEditors.ASPxListBox lstSelectSchema;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsSchema;
    }
}
