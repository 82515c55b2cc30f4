/*
 * Drives a login page that has a second panel for changing an expired password, plus a grid link
 * template and a small data holder. A login click first clears any earlier forms ticket and
 * session. ValidateUserAndRedirect then checks the credentials through SecurityHelper, fills
 * SessionCommon and redirects on success. When an AciUser's password has expired, the user name
 * goes into session and the change-password panel replaces the login panel. Its apply button
 * changes the password through the membership provider and then repeats the same validation with
 * the new password, with session keys carrying this state across postbacks.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Framework.Membership;
using System.Text;
using DevExpress.Web.ASPxGridView;
using System.Drawing;
using System.Data.Linq;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Distribution.Helpers;
using TALLENEX.GalveVo.Service.Distribution;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Schedule.Helpers;
using TALLENEX;
using DevExpress.Web.ASPxClasses;

namespace TALLENEX.GalveVo.UI
{
    public class GridCellHeaderNewButtonTemplate : ITemplate
    {
        public string ClientSideClick { get; set; }
        public string Tooltip { get; set; }

        public string Text { get; set; }

        public GridCellHeaderNewButtonTemplate()
        {
        }   
 
        /// <summary>
        /// Builds a bold dark-blue link whose NavigateUrl "javascript:;" keeps the browser from
        /// navigating, so a click only runs the ClientSideClick script. The container must be a
        /// GridViewDataItemTemplateContainer, or the cast throws InvalidCastException.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            GridViewDataItemTemplateContainer templateContainer = (GridViewDataItemTemplateContainer)container;
            
            ASPxHyperLink templateHeaderButton = new ASPxHyperLink
            { Text = Text };

            templateHeaderButton.ClientSideEvents.Click = ClientSideClick;
            templateHeaderButton.ToolTip = Tooltip;
            templateHeaderButton.NavigateUrl = "javascript:;";
            templateHeaderButton.ForeColor = Color.DarkBlue;
            templateHeaderButton.Font.Bold = true;
            templateHeaderButton.Cursor = "pointer";
            container.Controls.Add(templateHeaderButton);
        }
    }

    public class UserTreeView
    {
        public string ParentId { get; set; }
        public string UserId { get; set; }
        public string ImageName { get; set; }
        public string UserName { get; set; }
    }

    public partial class _Default : BasePage
    {
        #region Members
        /// <summary>
        /// Compiled, case-insensitive pattern that a ReturnUrl query value must fully match before
        /// the login redirects to it; otherwise the user goes to the fixed landing page.
        /// </summary>
        private readonly Regex _returnUrlPattern = new Regex("^([\\/a-zA-Z0-9\\-\\.])+\\.[a-zA-Z]{2,4}/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$", RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Session key holding the user name between the expired-password login and the later
        /// postback of the change-password form.
        /// </summary>
        private const string TempUserNameKey = "TempUserNameKey";
        private const string ShowChangePasswordPanelKey = "ShowChangePasswordPanelKey";
        private bool? _showChangePassword = false;
        #endregion

        #region Properties
        public bool? ShowChangePassword
        {
            get { return _showChangePassword; }
            set { _showChangePassword = value; }
        }
        #endregion

        #region Events
        protected void Page_Load(object sender, EventArgs e)
        {
           
            // On the first GET the flag is cleared, so a panel state left by an earlier visit in
            // the same session is not restored.
            if (!Page.IsPostBack)
            {
                Session[ShowChangePasswordPanelKey] = null;
            }
            // "as bool?" yields null for a missing or non-bool value, and any stored bool, true or
            // false, counts as set and shows the change-password panel.
            _showChangePassword = Session[ShowChangePasswordPanelKey] as bool?;

            if (_showChangePassword != null)
            {
                pnlChangePassword.Visible = true;
                pnlLogin.Visible = false;            
            }          
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Swaps the login panel for the change-password panel and widens the popup to 390 pixels.
        /// It states the password's age in whole days counted from the UTC last-change date, so a
        /// change made 95 days and 20 hours ago reads "95 days".
        /// </summary>
        private void LoadChangePasswordData(MembershipUser userInfo)
        {
            pnlChangePassword.Visible = true;
            pnlLogin.Visible = false;

            popLogin.Width = Unit.Pixel(390);
            lblExpiredMessage.Text = "It has been " + DateTime.UtcNow.Subtract(userInfo.LastPasswordChangedDate).Days + " days since you've last changed your password. You must change your password before you can sign into ACInvest.";
        }

        #region Change Password Event

        /// <summary>
        /// Runs only when all three password boxes passed validation. The user name comes from the
        /// session value stored by the expired-login branch. After a successful change the same
        /// validation runs with the new password, so a successful sign-in redirects away from this
        /// page.
        /// </summary>
        protected void BtnApplyChangePwd_Click(object sender, EventArgs e)
        { 
        if (txtAciCurrentPassword.IsValid && txtAciNewPassword.IsValid && txtAciConfirmNewPassword.IsValid)
        {
            var result = Membership.Provider.ChangePassword(Session[TempUserNameKey] as string, txtAciCurrentPassword.Text, txtAciNewPassword.Text);
               
            if (result)
            {
                Session[ShowChangePasswordPanelKey] = null;
                ValidateUserAndRedirect(Session[TempUserNameKey] as string, txtAciNewPassword.Text);
            }
            else
            {
                lblChangePasswordStatus.Text = "Password could not be changed. Please confirm your current password or alternatively contact your administrator.";
            }
        }
    }

    /// <summary>
    /// Shared server validation handler for the password boxes, with the case chosen by the
    /// sender's ID; boxes with other IDs stay valid. The sender must be an ASPxTextBox, because the
    /// result of the "as" cast is dereferenced.
    /// </summary>
    protected void PasswordValidation(object sender, ValidationEventArgs e)
    {
        var passwordTextBox = sender as ASPxTextBox;

        string errorText = null;
        e.IsValid = true;

        switch (passwordTextBox.ID)
        {
            case "txtAciNewPassword":
                e.IsValid = SecurityHelper.CheckPasswordRequirements(passwordTextBox.Text, out errorText);
                e.ErrorText = errorText;
                break;
            case "txtAciConfirmNewPassword":               
                var sb = new StringBuilder();
                e.IsValid = SecurityHelper.CheckPasswordRequirements(passwordTextBox.Text, out errorText);
                // The requirement error and the mismatch message are joined with a line break, so
                // a confirm value that is both too weak and different from the new password shows
                // both messages.
                sb.Append(errorText).Append("\r\n");
                if (passwordTextBox.Text != this.txtAciNewPassword.Text)
                {
                    e.IsValid = false;
                    sb.Append("Passwords do not match.");
                }
                e.ErrorText = sb.ToString();
                break;
            default:
                break;
        }

        // Each call overwrites ShowOnPageLoad, so the popup state left after a postback comes from
        // whichever box was validated last.
        popChangePassword.ShowOnPageLoad = !(e.IsValid);
    }
        #endregion

        #region Verify User

        /// <summary>
        /// Either fills the session and sets the forms cookie, or shows the failure. The switch has
        /// no default branch, so a user type other than AciUser or SbcUser leaves the page
        /// unchanged and sets no cookie.
        /// </summary>
        protected void ValidateUserAndRedirect(string userName, string password)
        {
            SecurityHelper.UserTypeEnum userType; bool isExpired;
            object providerUserKey; MembershipUser authenticatedUser; string returnMessage;

            var result = SecurityHelper.ValidateUser(userName, password, out userType, out isExpired, out providerUserKey, out authenticatedUser, out returnMessage);
            var returnUrl = Request.QueryString["ReturnUrl"];

            switch (userType)
            {
                case SecurityHelper.UserTypeEnum.AciUser:

                    if (result)
                    {
                        SessionCommon.UserId = authenticatedUser.ProviderUserKey;
                        SessionCommon.UserName = authenticatedUser.UserName;
                        SessionCommon.ProviderName = authenticatedUser.ProviderName;
                        SessionCommon.AuthenticatedUser = authenticatedUser;
                        SessionCommon.AuthenticatedUserType = userType;

                        hidControl.Set("valid", true);

                        // RedirectFromLoginPage issues a non-persistent forms cookie and sends the
                        // user to the ReturnUrl. Without a matching ReturnUrl, the cookie is set
                        // directly and Response.Redirect with true ends the current response.
                        if (!string.IsNullOrEmpty(returnUrl) && _returnUrlPattern.IsMatch(returnUrl))
                        {
                            FormsAuthentication.RedirectFromLoginPage(userName, false);
                        }
                        else
                        {
                            FormsAuthentication.SetAuthCookie(userName, false);
                            Response.Redirect("pagACInvest.aspx", true);
                        }
                      
                    }
                    else
                    {
                        txtMessage.Text = returnMessage;
                        // Only an expired password with a returned user leads to the
                        // change-password form; any other failure marks the hidden field invalid
                        // and abandons the session.
                        if (authenticatedUser != null && isExpired)
                        {
                            MembershipUser userInfo = Membership.GetUser(userName, false);
                            Session[TempUserNameKey] = userName;
                            LoadChangePasswordData(userInfo);
                        }
                        else
                        {
                            hidControl.Set("valid", false);
                            Session.Abandon();
                        }
                    }
                    break;
                case SecurityHelper.UserTypeEnum.SbcUser:

                    if (result)
                    {
                        SessionCommon.UserId = authenticatedUser.ProviderUserKey;
                        SessionCommon.UserName = authenticatedUser.ProviderName + "\\" + authenticatedUser.UserName;
                        SessionCommon.ProviderName = authenticatedUser.ProviderName;
                        SessionCommon.AuthenticatedUser = authenticatedUser;
                        SessionCommon.AuthenticatedUserType = userType;

                        hidControl.Set("valid", true);

                        if (!string.IsNullOrEmpty(returnUrl) && _returnUrlPattern.IsMatch(returnUrl))
                        {
                            FormsAuthentication.RedirectFromLoginPage(userName, false);
                        }
                        else
                        {
                            FormsAuthentication.SetAuthCookie(userName, false);
                            Response.Redirect("pagACInvest.aspx", true);
                        }
                    }
                    else
                    {
                        // SbcUser failures never offer the change-password form, because isExpired
                        // is not checked in this branch.
                        txtMessage.Text = returnMessage;                       
                        hidControl.Set("valid", false);
                        Session.Abandon();
                    }
                    break;               
            }
        }

        protected void BtnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // Signing out first drops any earlier forms ticket and session values before new
                // ones are written. The name is lower-cased before validation, so "UserA" and
                // "usera" are validated as the same name.
                SignOut();
                ValidateUserAndRedirect(tbLogin.Text.ToLower(),tbPassword.Text);
            }
            catch (Exception ex)
            {
                // Any exception raised during validation or redirect is logged here rather than
                // shown to the user.
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #endregion

        /// <summary>
        /// Session.Clear empties the items but keeps the session itself, unlike Session.Abandon in
        /// the failure branches, so values written right after this call stay available.
        /// </summary>
        private void SignOut()
        {
            FormsAuthentication.SignOut();
            Session.Clear();
        }

        #endregion
    }

}
