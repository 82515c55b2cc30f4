/*
 * Page declaring two grids with SqlDataSource controls inside a page control; Page_Load is empty,
 * so no server code runs beyond BasePage.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace TALLENEX.GalveVo.UI
{
    public partial class popAuditTrail : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
