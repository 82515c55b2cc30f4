namespace TALLENEX.GalveVo.UI
{
    public partial class ctlViewAudit
    {
        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rplHeader;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent1;
        protected global::DevExpress.Web.ASPxSplitter.ASPxSplitter ASPxSplitter1;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl LHSPane;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpViewLogSearch;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent2;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;
        protected global::DevExpress.Web.ASPxEditors.ASPxDropDownEdit cboProcess;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel2;
        protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit cboFromDate;
        protected global::DevExpress.Web.ASPxEditors.ASPxTimeEdit cboFromTime;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel3;
        protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit cboToDate;
        protected global::DevExpress.Web.ASPxEditors.ASPxTimeEdit cboToTime;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel4;
        protected global::DevExpress.Web.ASPxEditors.ASPxDropDownEdit cboSeverity;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton cmdClear;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton cmdApply;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpViewLogs;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grd;
        protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter grid_Exporter;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource2;
    }
}
