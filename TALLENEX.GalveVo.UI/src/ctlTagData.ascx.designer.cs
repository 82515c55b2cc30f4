namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagData
    {
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtTagLabel;
        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cmbTagTypes;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel tagtypeAndDataPanel;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent2;
        protected global::DevExpress.Web.ASPxPanel.ASPxPanel tagValuePanel;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox tbTagData;
        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cmbTagData;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridViewTemplateReplacement updateButton;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridViewTemplateReplacement cancelButton;
    }
}
