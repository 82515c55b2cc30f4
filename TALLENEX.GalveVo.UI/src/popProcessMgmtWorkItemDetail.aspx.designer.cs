namespace TALLENEX.GalveVo.UI
{
    public partial class popProcessMgmtWorkItemDetail
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpWorkItemDetail;
        protected global::DevExpress.Web.ASPxPanel.PanelContent cbpWorkItemDetailControlContent;
    }
}
