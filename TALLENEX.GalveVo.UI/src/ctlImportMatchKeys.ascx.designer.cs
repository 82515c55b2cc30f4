namespace TALLENEX.GalveVo.UI
{
    public partial class ctlImportMatchKeys
    {
        protected global::System.Web.UI.WebControls.ObjectDataSource dsGetRules;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsImportMatchingRules;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsEntities;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsScope;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsMatchStatuses;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsSourceAttributesForSelection;
        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControl;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMatching;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent123;
        protected global::DevExpress.Web.ASPxSplitter.ASPxSplitter ASPxSplitter1;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl1;
        protected global::DevExpress.Web.ASPxPanel.ASPxPanel pnlFinder;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent6;
        protected global::DevExpress.Web.ASPxPanel.ASPxPanel pnlSearchFields;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent7;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtName;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel21;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtId;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton menuSearch;
        protected global::DevExpress.Web.ASPxPanel.ASPxPanel pnlResults;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent8;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdRuleList;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl2;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpRuleDetail;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent2;
        protected global::DevExpress.Web.ASPxTabControl.ASPxPageControl pagMatching;
        protected global::DevExpress.Web.ASPxClasses.ContentControl ContentControl3;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton menuSave;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel7;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtRuleId;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel8;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtMatchingName;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel11;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtkeywords;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel9;
        protected global::DevExpress.Web.ASPxEditors.ASPxMemo txtMatchNotes;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpRefreshAttributeText;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent4;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdMatchRules;
        protected global::DevExpress.Web.ASPxClasses.ContentControl ContentControl1;
        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel ASPxRoundPanel1;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent5;
        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbkAssignSourceTable;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupNewRule;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl5;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblName;
        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtRuleName;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnNewOk;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton6;
        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbkNewRule;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSelectAttributes;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpRefreshAttributes;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent1;
        protected global::DevExpress.Web.ASPxEditors.ASPxDropDownEdit cboAttributes;
    }
}
