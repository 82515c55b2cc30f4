namespace TALLENEX.GalveVo.UI
{
    public partial class ctl3DVisualization
    {
        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rpl3dVisualization;

        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbHelper;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hParams;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpVisualization;

        protected global::DevExpress.Web.ASPxSplitter.ASPxSplitter VizSplitter;

        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl3;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel lhsCBP;

        protected global::DevExpress.Web.ASPxTabControl.ASPxPageControl schemaTypeTabs;

        protected global::DevExpress.Web.ASPxClasses.ContentControl sourcesContent;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnAddSrcEntity;

        protected global::DevExpress.Web.ASPxTreeList.ASPxTreeList srcTree;

        protected global::DevExpress.Web.ASPxClasses.ContentControl LDMContent;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnAddEntity;

        protected global::DevExpress.Web.ASPxTreeList.ASPxTreeList ldmTree;

        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl2;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel contentCBP;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblVisID;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblVisName;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblFocusEntity;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnSave;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddeSwitchViews;

        protected global::System.Web.UI.WebControls.MultiView mView;

        protected global::System.Web.UI.WebControls.View browseView;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel browseFocusEntRP;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddeSwitchSrc;

        protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gvwFocusEntityGridExport;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView gvwFocusEntityGrid;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel relEntRP;

        protected global::DevExpress.Web.ASPxEditors.ASPxListBox lbxRelEntities;

        protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gvwRelatedEntityGridExport;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView gvwRelatedEntityGrid;

        protected global::System.Web.UI.WebControls.View designView;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel designViewCBP;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblDesignFocusEntity;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel designTransferCBP;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdAttributes;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnMoveAllItemsToRight;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnMoveSelectedItemsToRight;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnMoveSelectedItemsToLeft;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnMoveAllItemsToLeft;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView designGrid;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton6;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton7;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblDesignRelatedEntity;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel relatedDesignTransferCBP;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdRelatedEntities;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdRelatedAttributes;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnRelatedMoveAllItemsToRight;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnRelatedMoveSelectedItemsToRight;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnRelatedMoveSelectedItemsToLeft;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnRelatedMoveAllItemsToLeft;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView relatedDesignGrid;

        protected global::System.Web.UI.WebControls.View searchView;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel searchRP;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddeDefaultSrc;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView searchGrid;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnClear;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnAddNewRow;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnSearch;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popAddSchemaEntity;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl3;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cbxPopSchema;

        protected global::DevExpress.Web.ASPxEditors.ASPxListBox lbPopEntity;

        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopVisualizationName;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popAddVisualization;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;

        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtVisualizationName;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl errpopup;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl7;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel errmessage;
    }
}
