namespace TALLENEX.GalveVo.UI
{
    public partial class popExceptionMatchingDetail
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected ctlExceptionMatchingDetail ExceptionMatchingDetail;
    }
}
