namespace TALLENEX.GalveVo.UI
{
    public partial class MultiColumnGrid
    {
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView gvwMultiColumn;

        protected global::DevExpress.Web.ASPxMenu.ASPxPopupMenu popMenu;
    }
}
