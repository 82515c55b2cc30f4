namespace TALLENEX.GalveVo.UI
{
    public partial class popRuleAttributeSelection
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsSourceSchemas;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsLDMSchema;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsSchema;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hdnControl;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControls;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMain;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent6;

        protected global::DevExpress.Web.ASPxNavBar.ASPxNavBar navbarColValueSelectOptions;

        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbkAddToRecentUsed;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSelectSchema;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl3;

        protected global::DevExpress.Web.ASPxEditors.ASPxListBox lstSelectSchema;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSelectSchemaAndClose;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;

        protected global::DevExpress.Web.ASPxEditors.ASPxListBox lstSelectAndCloseSchema;
    }
}
