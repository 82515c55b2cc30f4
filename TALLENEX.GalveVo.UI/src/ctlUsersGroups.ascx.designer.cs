namespace TALLENEX.GalveVo.UI {
    public partial class ctlUsersGroups {
        protected DevExpress.Web.ASPxTabControl.ASPxPageControl pagCtrlUsersAndGroups;
        protected DevExpress.Web.ASPxGridView.ASPxGridView gridViewUsers;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceUsers;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceRoles;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel pngGroups;
        protected DevExpress.Web.ASPxEditors.ASPxComboBox comUserId111;
        protected DevExpress.Web.ASPxGridView.ASPxGridView grdUserGroup;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSrcUsersGroups;
        protected DevExpress.Web.ASPxTreeList.ASPxTreeList treeGroups;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceGroup;
    }
}
