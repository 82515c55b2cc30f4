namespace TALLENEX.GalveVo.UI
{
    public partial class popRuleFixedValueEntry
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hdnControl;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMain;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent6;

        protected global::DevExpress.Web.ASPxNavBar.ASPxNavBar navbarColValueSelectOptions;
    }
}
