namespace TALLENEX.GalveVo.UI
{
    public partial class popMappingColumnSelection
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hdnControl;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel pnlFieldSelection;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent3;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdColumnOrder;

        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource1;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton cmdClose;
    }
}
