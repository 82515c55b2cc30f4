namespace TALLENEX.GalveVo.UI
{
    public partial class AttributePicker
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lookupContainer;

        protected global::DevExpress.Web.ASPxGridLookup.ASPxGridLookup attributeLookup;
    }
}
