using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Net.Mail;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Service.Override;
using DevExpress.Web;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.RulesManagement;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Summary description for popRuleWizard
    /// </summary>
    public partial class popRuleWizard : BasePage
    {
        /// <summary>
        /// The default connection string to the Metadata database
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// Function is called when the page loads.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #region Event Handlers
        /// <summary>
        /// Function is used to register the client scripts used by the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Includes are emitted in the order they are registered, so prototype.js must stay
            // first because the script.aculo.us files below build on it. ResolveClientUrl turns
            // the "~" path into a URL relative to this page. A second include registered under the
            // same key and type is ignored.
            this.Page.ClientScript.RegisterClientScriptInclude("prototype", this.ResolveClientUrl("~/Scripts/prototype.js"));
            this.Page.ClientScript.RegisterClientScriptInclude("effects", this.ResolveClientUrl("~/Scripts/effects.js"));
            this.Page.ClientScript.RegisterClientScriptInclude("scriptaculous", this.ResolveClientUrl("~/Scripts/scriptaculous.js"));
            // dragdrop.js uses the effects loaded above, so it must stay after effects.js.
            this.Page.ClientScript.RegisterClientScriptInclude("dragdrop", this.ResolveClientUrl("~/Scripts/dragdrop.js"));
            // ToolTips.js is registered last, after the Prototype-based scripts, so any use it
            // makes of them finds them loaded.
            this.Page.ClientScript.RegisterClientScriptInclude("ToolTips", this.ResolveClientUrl("~/Scripts/ToolTips.js"));
        }

        #endregion
    }
}
