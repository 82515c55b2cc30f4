namespace TALLENEX.GalveVo.UI
{
    public partial class popException
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControls;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel pnlFieldSelection;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent3;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cboSeverity;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel2;

        protected global::DevExpress.Web.ASPxEditors.ASPxMemo txtText;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton cmdClose;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton cmdClear;
    }
}
