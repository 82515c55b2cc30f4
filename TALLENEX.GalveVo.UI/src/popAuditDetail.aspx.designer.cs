namespace TALLENEX.GalveVo.UI
{
    public partial class popAuditDetail
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected ctlAuditSummary AuditControl;
    }
}
