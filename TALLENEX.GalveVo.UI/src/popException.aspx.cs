/*
 * Popup that, on its first request, copies the "par" and "rule" query values into the hidden field
 * as parentID and ruleID so that later requests and client script can read them. Each page
 * instance also reads the default connection string when it is constructed.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TALLENEX.GalveVo.Utilities.Lookups;

using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Xml.Serialization;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxCallback;
using TALLENEX.GalveVo.Distribution;
using TALLENEX.GalveVo.Framework;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public partial class popException : BasePage
    {
        private readonly string ConnectionString;

        public popException()
        {
            // Read once per page instance, since a new instance is created for each request.
            this.ConnectionString = DDLService.GetDefaultConnectionString();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Keys are stored only when present and only on the first request, so postbacks keep
            // the earlier values.
            if (!this.Page.IsPostBack)
            {
                if (Request.QueryString["par"] != null)
                {
                    hidControls.Set("parentID", Request.QueryString["par"]);
                }
                if (Request.QueryString["rule"] != null)
                {
                    hidControls.Set("ruleID", Request.QueryString["rule"]);
                }
            }
        }
    }
}
