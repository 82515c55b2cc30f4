namespace TALLENEX.GalveVo.UI
{
    public partial class popAuditTrail
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel ASPxRoundPanel1;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent3;
        protected global::DevExpress.Web.ASPxTabControl.ASPxPageControl ASPxPageControl1;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView3;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource3;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView4;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource4;
    }
}
