namespace TALLENEX.GalveVo.UI
{
    public partial class popOverwriteHistory
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblSelectedField;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel2;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblValue;

        protected global::DevExpress.Web.ASPxNavBar.ASPxNavBar navDetails;
    }
}
