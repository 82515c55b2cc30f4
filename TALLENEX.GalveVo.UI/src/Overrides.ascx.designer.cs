namespace TALLENEX.GalveVo.UI
{
    public partial class ctlOverrides
    {
        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rplOverrides;
        protected global::DevExpress.Web.ASPxCallback.ASPxCallback cbHelper;
        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hParams;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpOverrides;
        protected global::DevExpress.Web.ASPxTabControl.ASPxPageControl pgcEditForm;
        protected global::DevExpress.Web.ASPxClasses.ContentControl ContentControl4;
        protected global::DevExpress.Data.Linq.LinqServerModeDataSource dsOverrides;
        protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gridExportOverrides;
        protected global::DevExpress.Web.ASPxMenu.ASPxMenu mnuToolbar;
        protected global::DevExpress.Web.ASPxMenu.ASPxMenu topMenuActions;
        protected global::DevExpress.Web.ASPxEditors.ASPxCheckBox chkIncExpired;
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel33;
        protected global::DevExpress.Web.ASPxSplitter.ASPxSplitter exceptionSplitter;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl1;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel compExcSummaryCBP;
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView gvwCompositionOverrides;
        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl2;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel compExcDetailsCBP;
        protected OverrideDetail overrideDetail;
        protected global::DevExpress.Web.ASPxMenu.ASPxPopupMenu popMenuComposition;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popup;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cpPopup;
        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent3;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupShowExceptionValue;
        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl7;
        protected global::DevExpress.Web.ASPxEditors.ASPxMemo txtExpValue;
        protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton7;
        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popOverride;
        protected global::DevExpress.Web.ASPxMenu.ASPxPopupMenu popActionMenu;
    }
}
