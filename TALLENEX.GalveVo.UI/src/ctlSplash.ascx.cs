/*
 * Code-behind for a splash user control; its load handler does nothing, so everything shown comes
 * from markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlSplash : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
