namespace TALLENEX.GalveVo.UI
{
    public partial class ctlAuditSummary
    {
        protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gridExporter;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView gvwAuditItemGridView;

        protected global::System.Web.UI.WebControls.SqlDataSource AuditInterfaceDataSource;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popup;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cpPopup;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent3;
    }
}
