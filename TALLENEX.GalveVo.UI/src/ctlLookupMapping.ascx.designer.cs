namespace TALLENEX.GalveVo.UI
{
    public partial class ctlLookupMapping
    {
        protected global::System.Web.UI.WebControls.ObjectDataSource SchObjDs;

        protected global::System.Web.UI.WebControls.ObjectDataSource LupObjDs;

        protected global::System.Web.UI.WebControls.ObjectDataSource LupValObjDs;

        protected global::System.Web.UI.WebControls.ObjectDataSource SysLupObjDs;

        protected global::System.Web.UI.WebControls.ObjectDataSource SysLupValObjDs;

        protected global::DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel Rpnl;

        protected global::DevExpress.Web.ASPxHiddenField.ASPxHiddenField hLookups;

        protected global::DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel CbPnl;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox SchCbo;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView Gv;
    }
}
