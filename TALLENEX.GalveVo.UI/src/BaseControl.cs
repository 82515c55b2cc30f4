/*
 * Base class for user controls that collects JavaScript snippets in DynamicScripts during the
 * request and writes them as one inline script block after the control's own markup. It also
 * registers script includes and blocks on the page, styles a DevExpress popup as a bare modal box,
 * and offers virtual hooks (InitControl, SaveChanges, the dirty-save callback) for subclasses to
 * override.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxClasses.Internal;


namespace TALLENEX.GalveVo.UI
{
    public class BaseControl : UserControl
    {
        public const string DefaultThemeName = "Office2003Blue";

        /// <summary>
        /// Created lazily by the DynamicScripts getter. Entries must be added before Render runs,
        /// because anything added later is never written.
        /// </summary>
        private List<string> _dynamicScripts;
        public List<string> DynamicScripts
        {
            get
            {
                if (_dynamicScripts == null)
                    _dynamicScripts = new List<string>();
                return _dynamicScripts;
            }
        }

        protected string CSSLink
        {
            set { }
        }

        /// <summary>
        /// Returns the fixed theme constant; no cookie is read.
        /// </summary>
        protected string GetThemeCookieName()
        {
            return DefaultThemeName;
        }

        public virtual void InitControl()
        {
        }

        public virtual bool SaveChanges()
        {
            return true;
        }

        public virtual void cbkIsDirtySave_Callback(object source, CallbackEventArgs e)
        {
        }

        #region Register Client Script

        /// <summary>
        /// ResolveUrl turns app-relative paths such as "~/x.js" into client paths. A key already
        /// registered on the page is not added again.
        /// </summary>
        protected void RegisterScriptInclude(string key, string url)
        {
            this.Page.ClientScript.RegisterClientScriptInclude(key, this.Page.ResolveUrl(url));
        }

        protected void RegisterScript(string key, string script)
        {
            // The key is scoped to the control's runtime type, so different derived controls can
            // reuse the same key.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), key, script);
        }

        private void RegisterCSSLink(string url)
        {
            var link = new System.Web.UI.HtmlControls.HtmlLink();
            this.Page.Header.Controls.Add(link);
            link.EnableViewState = false;
            link.Attributes.Add("type", "text/css");
            link.Attributes.Add("rel", "stylesheet");
            link.Href = url;
        }

        #endregion

        /// <summary>
        /// Strips header, border, padding, shadow and size grip. With PopupAction and CloseAction
        /// set to None, no built-in user action shows or hides the popup.
        /// </summary>
        public void CustomizePopupControlAppearance(ASPxPopupControl pop)
        {
            pop.Modal = true;
            pop.BackColor = Color.Transparent;
            pop.Border.BorderWidth = Unit.Pixel(0);
            pop.ContentStyle.Paddings.Padding = Unit.Pixel(0);
            pop.ShowHeader = false;
            pop.ShowSizeGrip = DevExpress.Web.ASPxPopupControl.ShowSizeGrip.False;
            pop.ShowShadow = false;
            pop.PopupAction = PopupAction.None;
            pop.CloseAction = CloseAction.None;
        }


        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            // Nothing is written when the list is empty. Otherwise the snippets share one script
            // element whose id includes the current tick count, and a final semicolon closes the
            // last statement.
            if (DynamicScripts.Count != 0)
            {
                var script = new StringBuilder(string.Format("<script type='text/javascript'id='dxss_{0}' >", DateTime.Now.Ticks));
                foreach (var str in DynamicScripts)
                {
                    script.AppendFormat(" {0} \n ", str);
                }
                script.Append(";</script>");

                writer.Write(script.ToString());
            }
        }
    }
}
