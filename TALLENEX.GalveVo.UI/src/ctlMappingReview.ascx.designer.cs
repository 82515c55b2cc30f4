namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMappingReview
    {
        protected global::DevExpress.Web.ASPxEditors.ASPxListBox LdmLst;
        protected global::DevExpress.Web.ASPxEditors.ASPxListBox SrcLst;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsLDMSchema;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsSourceSchemas;
        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rplHeader;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent1;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel MainCbPnl;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent2;
        protected global::DevExpress.Web.ASPxSplitter.ASPxSplitter mappingReviewSplitter;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl1;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton cmdClear;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton cmdApply;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpSource;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent4;
        protected global::DevExpress.Web.ASPxNavBar.ASPxNavBar navSearch;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl2;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel MapDtlCbPnl;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent3;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView MapDtlGv;
    }
}
