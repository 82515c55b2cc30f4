namespace TALLENEX.GalveVo.UI
{
    public partial class popColumnSelection
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsColumns;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hdnControl;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMain;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent2;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdColumnOrder;
    }
}
