namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagTypes
    {
        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel Rpnl;

        protected global::DevExpress.Web.ASPxPanel.PanelContent PnlCn;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel TTRPnl;

        protected global::DevExpress.Web.ASPxPanel.PanelContent TTPnlCn;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView TTGv;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel TRPnl;

        protected global::DevExpress.Web.ASPxPanel.PanelContent TPnlCn;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView TGv;
    }
}
