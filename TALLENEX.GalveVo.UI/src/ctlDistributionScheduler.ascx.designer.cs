namespace TALLENEX.GalveVo.UI
{
    public partial class ctlDistributionScheduler
    {
        protected global::System.Web.UI.WebControls.ObjectDataSource dsPlans;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsPlanTasks;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsFIDs;

        protected global::System.Web.UI.WebControls.ObjectDataSource dsFDDs;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControls;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rpnlHeader;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent3;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMain;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PanelContent6;

        protected global::DevExpress.Web.ASPxSplitter.ASPxSplitter distributionScheduleSplitter;

        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl LHSPane;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdPlanList;

        protected global::DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl1;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpPlanDetails;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl headerBox;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblPlanId;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblPlanName;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView grdTasks;

        protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gridExporter;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupNewSchedulePlan;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbkNewSchedulePlan;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel6;

        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtNewPlanName;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popEditSchedulePlan;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl6;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblPopId;

        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtPopText;

        protected global::DevExpress.Web.ASPxMenu.ASPxPopupMenu popMenu;
    }
}
