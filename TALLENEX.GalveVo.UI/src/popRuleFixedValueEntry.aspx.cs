/*
 * Code-behind for a popup page that passes its launch settings from the query string to client
 * script. On the first request, Page_Load copies the known query values into the hidden field. On
 * every load, it builds the callback panel's client Init handler from the parent popup name and
 * return method, but only when both pass IsScriptMemberPath. Callbacks on that panel carry
 * pipe-delimited key~value text, which GetParameters turns into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Linq;
using DevExpress.Data.Linq.Helpers;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxDataView;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.ASPxHiddenField;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxNavBar;
using DevExpress.Web.ASPxPageControl;
using DevExpress.Web.ASPxPanel;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.DataRequest;


namespace TALLENEX.GalveVo.UI
{
    public partial class popRuleFixedValueEntry : BasePage
    {

        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();
        string __parentPopupName;
        string __parentReturnJSMethod;

        public string ParentPopupName { get { return __parentPopupName; } set { if (__parentPopupName == value) { return; } __parentPopupName = value; } }
        public string  ParentReturnJSMethod { get { return __parentReturnJSMethod; } set { if (__parentReturnJSMethod == value) { return; } __parentReturnJSMethod = value; } }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Copied only on the initial request, so later postbacks and callbacks do not refresh
            // these hidden values.
            if (!Page.IsPostBack)
            {
                if (Request.QueryString["colID"] != null)
                {
                    hdnControl.Set("colID", Request.QueryString["colID"]);
                }                
                if (Request.QueryString["CVID"] != null)
                {
                    hdnControl.Set("CVID", Request.QueryString["CVID"]);
                }
                if (Request.QueryString["rulescope"] != null)
                {
                    hdnControl.Set("rulescope", Request.QueryString["rulescope"]);
                }                
                if (Request.QueryString["proc"] != null)
                {
                    hdnControl.Set("proc", Request.QueryString["proc"]);
                }
                if (Request.QueryString["coltype"] != null)
                {
                    hdnControl.Set("coltype", Request.QueryString["coltype"]);
                }
                if (Request.QueryString["parentPopup"] != null)
                {
                    hdnControl.Set("parentPopup", Request.QueryString["parentPopup"]);
                }
                if (Request.QueryString["returnJSMethod"] != null)
                {
                    // The hidden-field key differs from the query name: returnJSMethod is stored
                    // as parentReturnJSMethod.
                    hdnControl.Set("parentReturnJSMethod", Request.QueryString["returnJSMethod"]);
                }

            }

            // Read on every load, not just the first, so the Init script below is also set on
            // postbacks.
            __parentPopupName = Request.QueryString["parentPopup"];
            __parentReturnJSMethod = Request.QueryString["returnJSMethod"];
            //Fill in the client callback function at init stage
            if (!string.IsNullOrEmpty(__parentReturnJSMethod) && !string.IsNullOrEmpty(__parentPopupName)
                && IsScriptMemberPath(__parentReturnJSMethod) && IsScriptMemberPath(__parentPopupName))
            {
                // Both values are placed unquoted into the script, so each must be a plain member
                // path. With returnJSMethod=onPicked and parentPopup=popList, the handler sets
                // s.cpParentReturnMethod=onPicked and s.cpParentPopup=window.parent.popList.
                // Doubled braces become literal braces in string.Format.
                cbpMain.ClientSideEvents.Init = string.Format("function(s,e){{s.cpParentReturnMethod={0};s.cpParentPopup=window.parent.{1};}}", __parentReturnJSMethod, __parentPopupName);
            }
            
            
        }

        /// <summary>
        /// Accepts identifiers joined by dots, each starting with a letter, underscore or $.
        /// "a.b$1" passes; "a..b" and "f()" fail. The \z anchor also rejects a trailing newline.
        /// </summary>
        private static bool IsScriptMemberPath(string value)
        {
            return Regex.IsMatch(value, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*\z");
        }

        /// <summary>
        /// Splits on '|', skips empty segments, then splits each segment on '~', so
        /// "colID~5||CVID~7" gives colID=5 and CVID=7. A segment without '~' or a repeated key
        /// throws, and any text after a second '~' is dropped.
        /// </summary>
        public static Dictionary<string, string> GetParameters(string parameterString)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string[] strArray = parameterString.Split('|');

            string[] keyValue;
            foreach (string s in strArray)
            {
                if (!String.IsNullOrEmpty(s))
                {
                    keyValue = s.Split('~');
                    parameters.Add(keyValue[0], keyValue[1]);
                }
            }

            return parameters;

        }

        protected void cbpMain_CallBack(object source, CallbackEventArgsBase e)
        {
            // An empty callback parameter ends the callback before any parsing.
            if (e.Parameter.Length == 0)
                return;

            Dictionary<string, string> myparameters = GetParameters(e.Parameter);

        }
    }
}
