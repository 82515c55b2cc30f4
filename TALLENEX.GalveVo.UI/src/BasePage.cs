/*
 * Base page that applies the signed-in user's saved theme, registers the shared jQuery, plugin and
 * theme scripts and stylesheets, turns off caching, and lets pages queue inline script to be
 * emitted after the rendered page. Page_PreInit picks the theme and the script includes, and
 * OnInit adds the DevExpress base script and the CSS links. OnPreRender disables caching, and
 * Render writes whatever was added to DynamicScripts during the page's life.
 * CustomizePopupControlAppearance and RegisterCssLink are helpers that derived pages can call.
 */
using System;
using System.Text;
using TALLENEX.GalveVo.Framework.UserProfile;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxPopupControl;
using System.Web.UI;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;


namespace TALLENEX.GalveVo.UI
{
    public class BasePage : System.Web.UI.Page
    {
        /// <summary>
        /// Numeric values are assigned explicitly and do not follow declaration order
        /// (Extensibility is 2000, Visualisation 860), so converting stored integers to members
        /// depends on these exact numbers.
        /// </summary>
        public enum ControlTabType
        {
           SystemAdminDashboard = 100,
           BusinessAdminDashboard = 150,
           UserDashboard = 200,
           Dashboard = 205,
           ChangeTheme = 300,
           RuleDefinition = 320,
           Distribution = 400,
           Exceptions = 600,
           Overrides = 610,
           Composition = 700,
           Matching = 780,
           MatchingManager = 782,
           Acquisition = 800,
           Audit = 820,
           Extensibility = 2000,
           Visualisation = 860,
           Mapping = 880,
           Schedule = 900,
           DistributionSchedule = 901,
           UserAdmin = 950,
           ProcessAdmin = 953,
           About = 960,
           RulesManagement = 980,
           Login = 999,
           Error = 1000,
           ViewLog = 970,
           ViewHistory=977,
           ThreeDVisualization = 7000,
           ThreeDSecurityInput = 8000,
           ActivityEventTasks = 9000,
           MappingReview = 881,
           MappingAdmin = 882,
           SecurityRequestForm = 810
        }

        // Cascade style sheet to link
        protected string CSSLink { get; set; }

        /// <summary>
        /// Backing list, created lazily by DynamicScripts on first access.
        /// </summary>
        private List<string> _dynamicScripts;

        /// <summary>
        /// Scripts added here during the request are written out by Render after the page markup.
        /// Every access returns the same list instance.
        /// </summary>
        public List<string> DynamicScripts
        {
            get
            {
                if (_dynamicScripts == null)
                {
                    _dynamicScripts = new List<string>();
                }
                return _dynamicScripts;
            }
        }

        /// <summary>
        /// The theme must be chosen in PreInit, before ASP.NET applies themes. The user's
        /// UserThemeKey profile setting is used only when a user name is in session, and lookup
        /// failures are logged so the page still renders with its default theme.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(SessionCommon.UserName))
            {
                try
                {
                    var setting = Profile.GetSetting("UserThemeKey", SessionCommon.UserName);
                    if (setting != null)
                    {
                        var theme = setting.StringValue;
                        Page.Theme = theme;
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(ex);
                }
            }

            // Register
            Page.ClientScript.RegisterClientScriptBlock(
                GetType(),
                "DXCurrentThemeCookieName",
                "var DXCurrentThemeCookieName = \"" + Page.Theme + "\";",
                true);

            // The block registered just above exposes the resolved theme name to client script as
            // DXCurrentThemeCookieName. Each include carries a version from SystemConfiguration in
            // its query string, so a changed value gives the browser a new URL instead of a cached
            // file. The keys keep each script from being included twice.
            Page.ClientScript.RegisterClientScriptInclude("jquery", ResolveClientUrl(string.Format("~/Scripts/jquery.min.js?v={0}", SystemConfiguration.JQuery)));
            Page.ClientScript.RegisterClientScriptInclude("jquery-ui", ResolveClientUrl(string.Format("~/Scripts/jquery-ui.min.js?v={0}", SystemConfiguration.JQueryUi)));
            Page.ClientScript.RegisterClientScriptInclude("jquery-layout", ResolveClientUrl(string.Format("~/Scripts/jquery.layout.min.js?v={0}", SystemConfiguration.JQueryLayout)));
            Page.ClientScript.RegisterClientScriptInclude("jquery-cluetip", ResolveClientUrl(string.Format("~/Scripts/jquery.cluetip.js?v={0}", SystemConfiguration.JQueryClueTip)));
            Page.ClientScript.RegisterClientScriptInclude("jquery-hoverIntent", ResolveClientUrl(string.Format("~/Scripts/jquery.hoverIntent.min.js?v={0}", SystemConfiguration.JQueryHoverIntent)));
            Page.ClientScript.RegisterClientScriptInclude("jquery-plugins", ResolveClientUrl(string.Format("~/Scripts/jquery.plugins.js?v={0}", SystemConfiguration.JQueryPlugins)));
            Page.ClientScript.RegisterClientScriptInclude("Utilities", ResolveClientUrl(string.Format("~/Scripts/ThemeUtilities.js?v={0}", SystemConfiguration.ThemeUtilities)));
            Page.ClientScript.RegisterClientScriptInclude("common", ResolveClientUrl(string.Format("~/Scripts/common.js?v={0}", SystemConfiguration.CommonJs)));

        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ASPxWebControl.RegisterBaseScript(Page);
            
            // RegisterCssLink adds to Page.Header.Controls, so the links are only added when the
            // page has a server-side head element.
            if (Page.Header != null)
            {
                RegisterCssLink(ResolveClientUrl(string.Format("~/Scripts/jquery.cluetip.css?v={0}", SystemConfiguration.JQueryClueTip)));
                RegisterCssLink(ResolveClientUrl(string.Format("~/Scripts/common.css?v={0}", SystemConfiguration.CommonJs)));
            }
        }

        private void RegisterScriptUrl(string key, string url)
        {
            Page.ClientScript.RegisterClientScriptInclude(key, Page.ResolveUrl(url));
        }

        public void RegisterCssLink(string url)
        {
            HtmlLink link = new HtmlLink
            {
                EnableViewState = false,
                Href = url
            };
            link.Attributes.Add("type", "text/css");
            link.Attributes.Add("rel", "stylesheet");
            Page.Header.Controls.Add(link);
        }

        public void CustomizePopupControlAppearance(ASPxPopupControl pop)
        {
            // Makes the popup a modal, transparent, borderless panel with no header, padding,
            // shadow or size grip, which opens on left click and closes through its close button.
            pop.Modal = true;
            pop.BackColor = System.Drawing.Color.Transparent;
            pop.Border.BorderWidth = 0;
            pop.ContentStyle.Paddings.Padding = 0;
            pop.ShowHeader = false;
            pop.ShowSizeGrip = ShowSizeGrip.False;
            pop.ShowShadow = false;
            pop.PopupAction = PopupAction.LeftMouseClick;
            pop.CloseAction = CloseAction.CloseButton;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs before base.OnPreRender, so caching is already turned off when the page's own
            // PreRender handlers run.
            WebUtils.DisableCaching();
            base.OnPreRender(e);

        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The queued scripts are written after all of the page's own markup, and only when at
            // least one script was queued.
            base.Render(writer);

            if (DynamicScripts.Count != 0)
            {
                // The id includes the current tick count so each rendered block gets a distinct
                // id. Each queued script goes on its own line, and the block ends with a
                // semicolon.
                StringBuilder strWriter = new StringBuilder(string.Format(@"<script type='text/javascript'id='dxss_{0}' >", DateTime.Now.Ticks));
                foreach (string s in DynamicScripts)
                {
                    strWriter.AppendFormat(" {0} \n ", s);
                }
                strWriter.Append(";</script>");
                writer.Write(strWriter.ToString());
            }
        }
    }
}
