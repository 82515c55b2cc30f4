/*
 * Hosts the exception matching detail control; the page's own load handler does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace TALLENEX.GalveVo.UI
{
    public partial class popExceptionMatchingDetail : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
