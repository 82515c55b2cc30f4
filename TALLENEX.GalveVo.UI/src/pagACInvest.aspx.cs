/*
 * Hosts the application's tabbed screens: each request resolves a tab id, reads that tab's user
 * controls from adm.spUI_getTabControls, and places them into the pnlTop, pnlLeft, pnlMain,
 * pnlRight and pnlBottom panels inside the cbkMain callback panel. Page_Load picks the tab from
 * the query string, from the hidden field selTab, or from the user's stored default, and on the
 * first request builds menu1 from the user's menu rows. Callbacks on cbkMain change the password,
 * log out, or reload a tab control with a constructor argument through reflection. The tabs loaded
 * in the current and previous requests are kept in session, and OnError uses this so that a
 * request for tab 1000 right after an error falls back to tab 205.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TALLENEX.GalveVo.Framework.Membership;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxMenu;
using System.Reflection;
using System.Linq.Expressions;
using TALLENEX.GalveVo.Distribution.Helpers;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using MenuItem = DevExpress.Web.ASPxMenu.MenuItem;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// The root page for the site.
    /// Acts as a wrapper for user controls that reside in child tabs.
    /// </summary>
    public partial class pagACInvest : BasePage
    {
        #region State

        /// <summary>
        /// Tab shown by the previous completed request, kept in session; it reads as Login when
        /// nothing is stored, including after the session has been cleared.
        /// </summary>
        public ControlTabType LastLoadedTabControl
        {
            get
            {
                if (Session["LastLoadedTabControl"] != null)
                    return (ControlTabType)Session["LastLoadedTabControl"];
                return ControlTabType.Login;
            }
            set { Session["LastLoadedTabControl"] = value; }
        }

        /// <summary>
        /// Control Tab reference that is loaded during the current request. Used not to preserve the statr. 
        /// </summary>
        public ControlTabType CurrentLoadedTabControl
        {
            get
            {
                if (Session["CurrentLoadedTabControl"] != null)
                    return (ControlTabType)Session["CurrentLoadedTabControl"];
                return ControlTabType.Login;
            }
            set { Session["CurrentLoadedTabControl"] = value; }
        }


        #endregion

        /// <summary>
        /// Read once when the page instance is created, then used by GetDataset and GetTabControls
        /// for every query.
        /// </summary>
        private readonly string _connectionString = DDLService.GetDefaultConnectionString();


        /// <summary>
        /// Swaps the failing tab for the controls of tab 1000 and records Error as the last tab,
        /// which Page_Load checks so that a following request with tabid=1000 loads tab 205
        /// instead.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            CurrentLoadedTabControl = ControlTabType.Error;


            LoadUserControl(1000); // Exception tab

            LastLoadedTabControl = ControlTabType.Error;

        }

        protected void Page_Init(object sender, EventArgs e)
        {


        }


        protected void Page_Load(object sender, EventArgs e)
        {
            // Requests that are unauthenticated, or whose session holds no entries (for example
            // after logout clears it), return to default.aspx; inside a DevExpress callback the
            // response is not a page, so RedirectOnCallback is used there.
            if (!Request.IsAuthenticated || Session.Count == 0)
            {
                if (!Page.IsCallback)
                {
                    Response.Redirect("~/default.aspx", true);
                }
                else
                {
                    DevExpress.Web.ASPxClasses.ASPxWebControl.RedirectOnCallback("~/default.aspx");
                } 
            }

            if (!IsPostBack)
            {
                // The menu is built only on the first request, not on postbacks or callbacks.
                BuildMenu(menu1);

                // Users whose name matches ADUserRegEx cannot change their password here, so the
                // item is hidden wherever it sits in logoutMenu's item tree.
                if (SecurityHelper.ADUserRegEx.IsMatch(SessionCommon.UserName))
                {
                    var changePasswordItem = logoutMenu.Items.FindAllRecursive(m => m.Name == "changePasswordItem").FirstOrDefault();
                    if (changePasswordItem != null)
                    {
                        changePasswordItem.Visible = false;
                    }
                }
            }

            // Fallback tab, kept only when the query string asks for tab 1000 right after an error
            // was shown; every other path overwrites it.
            int intTabID = 205;

            if (!(Request.QueryString["tabid"] == "1000" && LastLoadedTabControl == ControlTabType.Error))
            {
                // Precedence: a numeric tabid in the query string wins, then the selTab value in
                // hidPage (which also becomes the user's default), then the stored default.
                // Example: with no tabid and selTab = 42, tab 42 is loaded and 42 is saved as
                // UserDefaultTab.
                if (String.IsNullOrEmpty(Request.QueryString["tabid"]) || !int.TryParse(Request.QueryString["tabid"], out intTabID))
                {
                    if (hidPage.Contains("selTab") && int.TryParse(hidPage.Get("selTab").ToString(), out intTabID))
                    {
                        // Choosing tab 999 wipes every session entry first, and UserDefaultTab is
                        // written after the wipe.
                        if (intTabID == 999)
                        {
                            Session.Clear();

                        }
                        SessionCommon.UserDefaultTab = intTabID;
                    }
                    else
                    {
                        intTabID = SessionCommon.UserDefaultTab;
                    }
                }
            }

            // The id is cast straight to ControlTabType, so an id with no matching enum member is
            // still kept as its numeric value.
            CurrentLoadedTabControl = (ControlTabType)intTabID;

            // InitControl runs on the control from the tab's last row; the cast requires a
            // BaseControl, and a tab with no rows gives null here.
            BaseControl baseControl = (BaseControl)LoadUserControl(intTabID);
            baseControl.InitControl();

            LastLoadedTabControl = CurrentLoadedTabControl;
        }


        /// <summary>
        /// The parameter string is parsed into a dictionary, and only its first key chooses the
        /// action. Any exception is logged and rethrown, so the callback still fails on the client.
        /// </summary>
        protected void cbkMain_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (String.IsNullOrEmpty(e.Parameter))
                return;
            try
            {
                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);
                if (parameters != null && parameters.Count > 0)
                {
                   
                    switch (parameters.Keys.FirstOrDefault())
                    {
                        case "changePassword":
                            // The IsValid flags come from PasswordValidation; the provider is
                            // called only when all three boxes pass, and its result is reported in
                            // popAciMessage either way.
                            if (txtAciCurrentPassword.IsValid && txtAciNewPassword.IsValid && txtAciConfirmNewPassword.IsValid)
                            {
                                bool res = Membership.Provider.ChangePassword(SessionCommon.UserName,
                                                                       txtAciCurrentPassword.Text,
                                                                       txtAciNewPassword.Text);
                                if (res)
                                    lblAciUserActionMessage.Text = "Your password has been changed susscessfully.";
                                else
                                    lblAciUserActionMessage.Text = "Password could not be changed. \r\n Please confirm your current password or alternatively contact your administrator.";

                                popAciMessage.ShowOnPageLoad = true; 
                            }
                           
                            break;
                        case "logout":
                            FormsAuthentication.SignOut();
                            Session.Clear();

                            /* A plain redirect would be lost for the global callback panel,
                             * so the redirect built into DevExpress is used. */
                            DevExpress.Web.ASPxClasses.ASPxWebControl.RedirectOnCallback(@"~/default.aspx");

                            break;
                        default:
                            // Any other first key loads a tab control with an argument; the
                            // dictionary must then hold an integer ctlID and a param entry,
                            // otherwise Convert or the indexer throws and the error is logged and
                            // rethrown.
                            if (parameters.ContainsKey("ctlID"))
                            {
                                int ctlID = Convert.ToInt32(parameters["ctlID"]);
                                string param = parameters["param"].ToString();
                                LoadControlWithParameters(ctlID, param);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Calls the private LoadControl overload, so the string is matched against a constructor
        /// taking a single string on the tab control's base type.
        /// </summary>
        protected void LoadControlWithParameters(int ctlID, string param)
        {
            LoadControl(ctlID, param);
        }

        /// <summary>
        /// Parses "key=value|key=value" into a dictionary and skips empty segments, such as the one
        /// after a trailing '|'. Each segment needs an '=', any text after a second '=' is dropped,
        /// and a repeated key makes Add throw. Example: "ctlID=12|param=x" gives ctlID → 12 and
        /// param → x.
        /// </summary>
        public static Dictionary<string, string> GetParameters(string parameterString)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            string[] keyValues = parameterString.Split('|');
            foreach (string parameter in keyValues)
            {
                if (!String.IsNullOrEmpty(parameter))
                {
                    string[] paramValue = parameter.Split('=');
                    results.Add(paramValue[0], paramValue[1]);
                }
            }
            return results;
        }


        /// <summary>
        /// Empties all five panels, then loads each row's control path through the page's string
        /// LoadControl into the panel named "pnl" + tab_pos, so tab_pos "Main" goes to pnlMain.
        /// Every loaded control gets the tab id as its ID, and the method returns the control from
        /// the last row, or null when the tab has no rows.
        /// </summary>
        private UserControl LoadUserControl(int intTabId)
        {
            DataTable dt = GetTabControls(intTabId);
            UserControl ctl = null;
            // empty all panels
            Panel panel = (Panel)cbkMain.FindControl("pnlTop");
            panel.Controls.Clear();

            panel = (Panel)cbkMain.FindControl("pnlLeft");
            panel.Controls.Clear();


            panel = (Panel)cbkMain.FindControl("pnlMain");
            panel.Controls.Clear();

            panel = (Panel)cbkMain.FindControl("pnlRight");
            panel.Controls.Clear();

            panel = (Panel)cbkMain.FindControl("pnlBottom");
            panel.Controls.Clear();

            foreach (DataRow dataRow in dt.Rows)
            {
                string panelId = "pnl" + dataRow["tab_pos"];
                string controlPath = dataRow["control"].ToString();

                panel = (Panel)cbkMain.FindControl(panelId);

                panel.Controls.Clear(); // trick to fix cb-postback

                ctl = (UserControl)LoadControl(controlPath);
                ctl.ID = intTabId.ToString();
                panel.Controls.Add(ctl);
            }
            return ctl;
        }

        /// <summary>
        /// Loads the tab's controls through LoadUserControl. It then finds a constructor on the
        /// immediate base type of the loaded control, matching the arguments' runtime types, and
        /// runs it on that same instance. GetType is called on each argument, so none may be null.
        /// </summary>
        private UserControl LoadControl(int intTabID, params object[] constructorParameters)
        {
            List<Type> constructorParameterTypes = new List<Type>();

            foreach (object constructorParameter in constructorParameters)
                constructorParameterTypes.Add(constructorParameter.GetType());


            // Rows[0] is read below, so a tab with no rows throws IndexOutOfRangeException.
            DataTable dt = GetTabControls(intTabID);
            string controlPath = dt.Rows[0]["control"].ToString();
            UserControl ctl = LoadUserControl(intTabID);
            ConstructorInfo constructor = ctl.GetType().BaseType.GetConstructor(constructorParameterTypes.ToArray());

            // When no constructor has exactly these parameter types, a MemberAccessException names
            // the base type that was searched.
            if (constructor == null)
            {
                throw new System.MemberAccessException("The requested constructor was not found on : " + ctl.GetType().BaseType.ToString());
            }
         
           // Invoking a ConstructorInfo on an existing object runs the constructor body against
           // ctl itself, so no new control is created.
           constructor.Invoke(ctl, constructorParameters);

            // The panel comes from the first row's tab_pos; it is cleared and receives ctl, whose
            // ID is set to the tab id again.
            string panelId = "pnl" + dt.Rows[0]["tab_pos"];
            Panel panel = (Panel)cbkMain.FindControl(panelId);
            panel.Controls.Clear();
            ctl.ID = intTabID.ToString();
            panel.Controls.Add(ctl);

            return ctl;
        }


        protected DataTable GetDataset(string userId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                DataTable dataTable = new DataTable();
                using (var command = new SqlCommand("adm.spUI_Menu_GetWithPermissions", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add(new SqlParameter("@UserID", SqlDbType.NVarChar, 256)).Value = userId;
                    
                    using (var dataAdapter = new SqlDataAdapter(command))
                    {
                        dataAdapter.Fill(dataTable);
                    }
                }
                return dataTable;
            }
        }

        /// <summary>
        /// Validates the change-password boxes on the server. The new password must meet
        /// SecurityHelper's requirements; the confirmation must meet them and also equal the new
        /// password. Any other box, such as the current password, is always valid.
        /// popChangePassword reopens after the round trip whenever the box being checked is
        /// invalid.
        /// </summary>
        protected void PasswordValidation(object sender, ValidationEventArgs e)
        {
            ASPxTextBox pw = sender as ASPxTextBox;
            string msg = null;
            e.IsValid = true;
            switch (pw.ID)
            {
                case "txtAciNewPassword":
                    e.IsValid = SecurityHelper.CheckPasswordRequirements(pw.Text, out msg);
                    e.ErrorText = msg;
                    break;

                case "txtAciConfirmNewPassword":
                    StringBuilder messageBuilder = new StringBuilder();
                    e.IsValid = SecurityHelper.CheckPasswordRequirements(pw.Text, out msg);
                    // The requirements message and a line break come first, so a mismatch message
                    // appears on its own line below it.
                    messageBuilder.Append(msg).Append("\r\n");

                    if (pw.Text != txtAciNewPassword.Text)
                    {
                        e.IsValid = false;
                        messageBuilder.Append("Passwords do not match.");
                    }
                    e.ErrorText = messageBuilder.ToString();
                    break;
            }

            popChangePassword.ShowOnPageLoad = !e.IsValid;
        }

        

        /// <summary>
        /// Rebuilds the menu from the user's rows sorted by ParentMenuID. A row is nested under its
        /// parent when that parent's MenuID was already added, and otherwise goes to the top level,
        /// starting a group when ParentMenuID is "0". A row whose parent sorts later is therefore
        /// placed at the top level, and a repeated MenuID makes the dictionary Add throw. Example:
        /// rows (10, parent 0) and (11, parent 10) give top-level item 10 with child 11.
        /// </summary>
        protected void BuildMenu(ASPxMenu menu)
        {
            menu.Items.Clear();
            // With no user name the response ends with a redirect location set, and no menu is
            // built.
            if (String.IsNullOrEmpty(SessionCommon.UserName))
            {
                Response.RedirectLocation = "default.aspx";
                Response.End();
                return;
            }
            DataTable menuItems = GetDataset(SessionCommon.UserName);
            DataView menuInDataView = new DataView(menuItems);
            menuInDataView.Sort = "ParentMenuID";
            try
            {
                Dictionary<string, MenuItem> itemDataDictionary = new Dictionary<string, MenuItem>();

                for (int i = 0; i < menuInDataView.Count; i++)
                {
                    DataRow dataRow = menuInDataView[i].Row;

                    MenuItem item = CreateMenuItem(dataRow);

                    string strCurrentItemId = dataRow["MenuID"].ToString();

                    string strParentMenuId = dataRow["ParentMenuID"].ToString();

                    if (itemDataDictionary.ContainsKey(strParentMenuId))
                    {
                        itemDataDictionary[strParentMenuId].Items.Add(item);
                    }

                    else
                    {
                        if (strParentMenuId == "0")
                        {
                            item.BeginGroup = true;
                        }
                        menu.Items.Add(item);
                    }
                    itemDataDictionary.Add(strCurrentItemId, item);
                }
            }

            finally
            {
                if (menuInDataView != null)
                    menuInDataView.Dispose();
            }
            
        }
        
        /// <summary>
        /// Maps one menu row: MenuName becomes the caption, and NavTab becomes the item name that
        /// UnlockMenuItem looks up. A non-empty url opens in a new window. MenuIcon may be DBNull,
        /// but IsAllowed must be a non-null bit, and items that are not allowed are hidden rather
        /// than removed.
        /// </summary>
        static MenuItem CreateMenuItem(DataRow dataRow)
        {
            MenuItem item = new MenuItem();

            item.Text = dataRow["MenuName"].ToString();
            item.Name = dataRow["NavTab"].ToString();
            item.NavigateUrl = dataRow["url"] as string ?? "";
            if (!string.IsNullOrEmpty(dataRow["url"] as string))
                item.Target = "_blank";

            if (!(dataRow["MenuIcon"] is DBNull))
                item.Image.Url = (string)dataRow["MenuIcon"];
            item.Visible = (bool)dataRow["IsAllowed"];

            return item;
        }

        /// <summary>
        /// Returns the tab's rows from adm.spUI_getTabControls; each row gives a control path
        /// ("control") and a panel suffix ("tab_pos"), and the tab id is passed as an integer
        /// parameter.
        /// </summary>
        protected DataTable GetTabControls(int tabId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                DataTable dataTable = new DataTable();
                using (var dataAdapter = new SqlDataAdapter("exec adm.spUI_getTabControls @tabid = @tabid", connection))
                {
                    dataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@tabid", SqlDbType.Int)).Value = tabId;
                    dataAdapter.Fill(dataTable);
                }
                return dataTable;
            }
        }

        /// <summary>
        /// Enables the menu1 item whose Name equals the given NavTab value; nothing happens when no
        /// item matches.
        /// </summary>
        public void UnlockMenuItem(string menuName)
        {
            MenuItem mnuItem = menu1.Items.FindByName(menuName);
            if (mnuItem != null)
                mnuItem.Enabled = true;
        }

        

    }
}
