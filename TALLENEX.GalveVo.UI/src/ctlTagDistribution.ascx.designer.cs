namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagDistribution
    {
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1;
    }
}
