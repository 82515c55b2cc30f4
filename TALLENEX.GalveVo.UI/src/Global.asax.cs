/*
 * Wires up the ASP.NET application and session lifecycle events, but every handler body is empty,
 * so each event passes through with nothing done here.
 */
using System;
using System.Web;
using System.Web.UI;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Handlers are bound to their events by their method names, which ASP.NET matches by
    /// convention.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {

        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
