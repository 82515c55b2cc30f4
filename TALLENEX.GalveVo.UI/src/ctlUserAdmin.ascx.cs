/*
 * Administers membership users through a three-tab page control: one tab edits account details,
 * one assigns roles and one browses login audits. Each tab has its own user tree, and the node
 * picked in each tree plus the active tab index live in session. InitControl clears that state
 * when the control is freshly shown, ReloadPersistedMembers restores it on every load, and
 * LoadContent then rebinds only the active tab. Client callbacks send a parameter string whose
 * first key picks the action, such as creating, editing, disabling, unlocking or resetting a user,
 * or loading or saving role assignments, and each action ends by reloading the panel it changed.
 * Role assignments are rows of user name and role id, keyed by the plain name for the default
 * provider and by provider name, backslash and user name for any other provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Framework.Membership;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Framework.UserProfile;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Web.Core.Controls.Extensions;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxTabControl;
using DevExpress.Web.ASPxTreeList;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlUserAdmin : BaseControl
    {
        /// <summary>
        /// Session keys for the selected node of each tab's tree and for the active tab index. Each
        /// request reads them back in ReloadPersistedMembers, because the fields below start empty
        /// on every new control instance.
        /// </summary>
        public const string ActiveUserMgmtUserKey = "ActiveUserMgmtUserKey";
        public const string ActiveRoleMgmtUserKey = "ActiveRoleMgmtUserKey";
        public const string ActiveLoginAuditUserKey = "ActiveLoginAuditUserKey";
        public const string ActiveTabIndexKey = "ActiveTabIndexKey";
        /// <summary>
        /// User fetched from the membership provider during this request. Callback handlers and
        /// LoadUsers fill it, and it is not written to session.
        /// </summary>
        private AciMembershipUser _currentAciUser = null;
        
        
        /// <summary>
        /// Selected node of each tab's tree. Each one is restored from its session key at load and
        /// updated when a node is picked or auto-selected.
        /// </summary>
        private UserTreeView _currentUserMgtmUserNode;
        private UserTreeView _currentRoleMgtmUserNode;
        private UserTreeView _currentLoginAuditMgtmUserNode;
        
        public AciMembershipUser CurrentAciUser
        {
            get { return _currentAciUser; }
            set { _currentAciUser = value; }
        }
        
        /// <summary>
        /// Values are cast straight from pgcUserMgmt.ActiveTabIndex, so their order must match the
        /// tab order: 0 is user management, 1 is roles and 2 is login audit.
        /// </summary>
        public enum UserViewEnum
        {
            UserManagement,
            RoleManagemt,
            LoginAudit,
        }

        /// <summary>
        /// True only when InitControl ran its reset in this request. LoadUsers reads it to decide
        /// whether to auto-select the first user again.
        /// </summary>
        private bool _isFirstTime;

        /// <summary>
        /// Resets the tab and node state only when the control is newly shown, and keeps it across
        /// postbacks made while this control is already the loaded tab.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();
            
            // A postback on the already-loaded admin tab returns here, so the session selections
            // made by earlier callbacks survive and _isFirstTime stays false.
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.UserAdmin && IsPostBack)
            {
                return;
            }

            _isFirstTime = true;

            // Back to the first tab with no remembered nodes, so LoadUsers will pick the first
            // user of the tree.
            Session[ActiveTabIndexKey] = 0;
            Session[ActiveUserMgmtUserKey] = null;
            Session[ActiveRoleMgmtUserKey] = null;
            Session[ActiveLoginAuditUserKey] = null;
        }
        
        /// <summary>
        /// Restores session state before anything binds, so LoadContent and the callback handlers
        /// that run after Load see the same selections as the previous request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ReloadPersistedMembers();

            // Outside the page control's own callback, the active tab's tree is bound here. The
            // callback panel handlers rely on this, since FindNodeByKeyValue needs a bound tree. A
            // tab-change callback skips this and is rebound by PgcUserMgmtActiveTabChanged.
            if (!pgcUserMgmt.IsCallback)
            {
                LoadContent(false);
            }
        }

        /// <summary>
        /// Server validator shared by the new-password and confirm-password boxes. It checks the
        /// configured Membership password policy and gathers every failed rule into one error text,
        /// rather than stopping at the first.
        /// </summary>
        protected void PasswordValidation(object sender, ValidationEventArgs e)
        {
            ASPxTextBox text = sender as ASPxTextBox;
            StringBuilder validationMessage = new StringBuilder();

            // Starts valid, and each failed rule below flips it and appends one line. A password
            // can therefore report length, symbol and pattern failures together.
            e.IsValid = true;
            // With a minimum length of 8, for example, "abc!" (length 4) fails here and still goes
            // on to the symbol and pattern checks.
            if (text.Text.Length < Membership.MinRequiredPasswordLength)
            {
                e.IsValid = false;
                validationMessage.Append("Password is too short. Minimum required password is: " + Membership.MinRequiredPasswordLength).Append("\r\n");
            }

            // Counts each char for which char.IsLetterOrDigit is false. "abc!" counts 1, so a
            // policy requiring 2 non-alphanumeric characters rejects it.
            int countNonAlphaNumericChars = 0;
            for (int i = 0; i < text.Text.Length; i++)
            {
                if (!char.IsLetterOrDigit(text.Text, i)) countNonAlphaNumericChars++;
            }

            if (countNonAlphaNumericChars < Membership.MinRequiredNonAlphanumericCharacters)
            {
                e.IsValid = false;
                validationMessage.Append("Password does not contain the minimum non alphanumeric characters. Minimum required non alphanumeric characters for the password is: " + Membership.MinRequiredNonAlphanumericCharacters).Append("\r\n");
            }
            
            // The pattern check runs only when a strength expression is configured. An empty
            // expression skips it.
            if (Membership.PasswordStrengthRegularExpression.Length > 0 && !Regex.IsMatch(text.Text, Membership.PasswordStrengthRegularExpression))
            {
                e.IsValid = false;
                validationMessage.Append("Password doesn't fulfill password strength policy. Password format should be like: " + Membership.PasswordStrengthRegularExpression).Append("\r\n");
            }

            // Only the confirm box gets the extra match check against the first password box, so a
            // mismatch is reported on the confirm field.
            switch (text.ID)
            {
                case "txtNewUserPwd":
                    break;
                case "txtNewUserConfirmPwd":
                    if (text.Text != txtNewUserPwd.Text)
                    {
                        e.IsValid = false;
                        validationMessage.Append("Passwords do not match.").Append("\r\n");
                    }
                    break;
            }

            e.ErrorText = validationMessage.ToString();
            // Reopens the new-user popup when validation fails, so the errors appear in the dialog
            // the user typed into.
            popUserMgmtNewUser.ShowOnPageLoad = !e.IsValid;
        }

        /// <summary>
        /// Copies each remembered node out of session into its field, and leaves a field untouched
        /// when its key is null. The active tab index is set only when the stored value parses as
        /// an int.
        /// </summary>
        private void ReloadPersistedMembers()
        {
            if (Session[ActiveUserMgmtUserKey] != null)
            {
                _currentUserMgtmUserNode = (Session[ActiveUserMgmtUserKey] as UserTreeView);
            }
            if (Session[ActiveRoleMgmtUserKey] != null)
            {
                _currentRoleMgtmUserNode = (Session[ActiveRoleMgmtUserKey] as UserTreeView);
            }
            if (Session[ActiveLoginAuditUserKey] != null)
            {
                _currentLoginAuditMgtmUserNode = (Session[ActiveLoginAuditUserKey] as UserTreeView);
            }
            int tabIndex;
            if (Session[ActiveTabIndexKey] != null && int.TryParse(Session[ActiveTabIndexKey].ToString(), out tabIndex))
            {
                pgcUserMgmt.ActiveTabIndex = tabIndex;
            }
        }
        
        /// <summary>
        /// Binds the tree of the active tab and loads the matching right-hand panel. reloadUserData
        /// decides whether the role grid's selection is rebuilt from the stored assignments or kept
        /// as posted by the client.
        /// </summary>
        private void LoadContent(bool reloadUserData)
        {
            // Tab indexes outside the three enum values match no case, and nothing is bound.
            switch ((UserViewEnum)pgcUserMgmt.ActiveTabIndex)
            {
                    
                case UserViewEnum.UserManagement:
                    LoadUsers(treeUserMgmt, UserViewEnum.UserManagement, _currentUserMgtmUserNode);

                    
                    
                    
                    break;
                    
                case UserViewEnum.RoleManagemt:
                    // LoadUsers may already have loaded roles for an auto-selected user with
                    // reload off. The call below then loads them again with the caller's
                    // reloadUserData flag.
                    LoadUsers(treeUserRolesMgmt2, UserViewEnum.RoleManagemt, _currentRoleMgtmUserNode);

                    
                    // Role assignments are loaded only when a role node has been restored or
                    // auto-selected before this branch runs.
                    if (_currentRoleMgtmUserNode == null)
                    {
                        break;
                    }
                    // GetMembershipUser reports whether the name belongs to the default or a
                    // non-default provider, and that decides the key format
                    // LoadAssignedRolesByUser matches against.
                    SecurityHelper.UserTypeEnum userType;
                    var user = SecurityHelper.GetMembershipUser(_currentRoleMgtmUserNode.UserName, out userType);
                    if (user != null)
                    {
                        LoadAssignedRolesByUser(user, userType, reloadUserData);
                    }

                    break;
                    

                    
                case UserViewEnum.LoginAudit:
                    LoadUsers(treeLoginAuditMgmt, UserViewEnum.LoginAudit, _currentLoginAuditMgtmUserNode);
                    // With no remembered node, a null name is passed, and LoadLoginAuditsByUser
                    // then shows every audit row.
                    LoadLoginAuditsByUser(_currentLoginAuditMgtmUserNode != null ? _currentLoginAuditMgtmUserNode.UserName : null);
                    
                    break;
                    

                    
            }
            
        }
        
        /// <summary>
        /// Callback for the new-user dialog. Only the "newUser" key is handled. Errors are logged
        /// and rethrown to the callback caller.
        /// </summary>
        protected void CbpUserAdminCallBack(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
            {
                return;
            }

            try
            {
                // Only the first key of the parsed parameters is used to pick the action. Any
                // other keys in the same callback are ignored.
                var parameters = CallbackHelper.GetParameters(e.Parameter);
                if (parameters != null)
                {
                    if (parameters.Count > 0)
                    {
                        switch (parameters.Keys.FirstOrDefault())
                        {
                            case "newUser":

                                // The password validators have already run by this point. A
                                // failure in either box stops the create, and the popup stays open
                                // with their messages.
                                if (!txtNewUserPwd.IsValid || !txtNewUserConfirmPwd.IsValid)
                                {
                                    return;
                                }
                                
                                var createStatus = AciMembershipCreateStatus.Success;
                                var newAciUser = ((AciMembershipProvider)Membership.Provider).CreateAciUser(
                                    txtNewUserLogin.Text,
                                    txtNewUserPwd.Text,
                                    txtNewUserEmail.Text,
                                    txtNewUserFirstName.Text,
                                    txtNewUserLastName.Text,
                                    null,
                                    null,
                                    null,
                                    true,
                                    null,
                                    out createStatus);
                                // The result popup is shown whether creation succeeds or fails.
                                // Only its text differs.
                                lblUserActionMessage.Font.Bold = true;
                                popUserActionMessage.HeaderText = "Create New User";
                                popUserActionMessage.ShowOnPageLoad = true;
                                if (createStatus == AciMembershipCreateStatus.Success)
                                {
                                    lblUserActionMessage.Text = "User: " + newAciUser.UserName + " created successfully.";
                                    // Points the user tree's current node at the new account under
                                    // the root id "-2", the same parent GetUsers gives every
                                    // membership user.
                                    _currentUserMgtmUserNode = new UserTreeView()
                                                                   {
                                                                       UserId = newAciUser.ProviderUserKey.ToString(),
                                                                       UserName = newAciUser.UserName,
                                                                       ParentId = "-2",
                                                                   };
                                    // Because the current node is now set, LoadUsers on this
                                    // postback skips auto-selection, and LoadUserDetails then
                                    // fills the panel with the new account.
                                    LoadContent(false);
                                    LoadUserDetails(newAciUser as AciMembershipUser);
                                }
                                else
                                {
                                    // The failure text shows the provider's status value, so the
                                    // reason can be read without the log.
                                    lblUserActionMessage.Text = "Failed to create user.\r\n Reson: " +
                                                                createStatus;
                                }

                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown, so the callback still fails on the client.
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
            
        }
        
        protected void CbpUserMgmtNavCallBack(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            
        }
        
        /// <summary>
        /// Turns a key that no longer matches a tree node into an exception. The outer catch of the
        /// content callback logs and rethrows it.
        /// </summary>
        private void EnsureNode(TreeListNode node)
        {
            if (node == null)
            {
                throw new Exception("Node not found.");
            }
        }
        
        private void CreateNewUser()
        {
            
        }
        
        private void ResetPassword()
        {
            
        }
        
        private void UpdateUserDetails()
        {
            
        }
        
        /// <summary>
        /// Main callback for the detail, role and audit panels. The first parameter key picks the
        /// action. Most actions need a node already remembered for the tab, re-read the user from
        /// the provider, apply the change and reload the panel from fresh provider data.
        /// </summary>
        protected void CbpUserMgmtContentCallBack(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
            {
                return;
            }

            try
            {
                var parameters = CallbackHelper.GetParameters(e.Parameter);
                if (parameters != null)
                {
                    if (parameters.Count > 0)
                    {
                        switch (parameters.Keys.FirstOrDefault())
                        {
                            // The parameter value is the tree key of the clicked node. The node's
                            // bound UserTreeView is kept both in the field and in session, so
                            // later actions such as update or unlock know which user they target.
                            case "loadUserDetails":

                                if (!string.IsNullOrEmpty(parameters["loadUserDetails"]))
                                {
                                    var selectedUserNode = treeUserMgmt.FindNodeByKeyValue(parameters["loadUserDetails"]);
                                    EnsureNode(selectedUserNode);
                                    _currentUserMgtmUserNode = selectedUserNode.DataItem as UserTreeView;
                                    Session[ActiveUserMgmtUserKey] = _currentUserMgtmUserNode;
                                    // If the provider finds no user with the node's name, the
                                    // details panel is left as it was.
                                    var user = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                    if (user != null)
                                    {
                                        _currentAciUser = user;
                                        LoadUserDetails(user);
                                    }
                                }
                                break;

                            // The user is re-fetched by name instead of reusing an earlier object.
                            // Only first name, last name and email are copied from the text boxes.
                            case "updateUserDetails":

                                if (_currentUserMgtmUserNode == null)
                                {
                                    return;
                                }
                                _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                if (_currentAciUser == null)
                                {
                                    return;
                                }
                                _currentAciUser.FirstName = txtFirstName.Text;
                                _currentAciUser.LastName = txtLastName.Text;
                                _currentAciUser.Email = txtEmail.Text;
                                Membership.Provider.UpdateUser(_currentAciUser);
                                // Read back after the update, so the panel shows what the provider
                                // stored rather than what was typed.
                                _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                LoadUserDetails(_currentAciUser);
                                break;

                            // One command both disables and enables. It flips IsApproved, and
                            // LoadUserDetails then relabels the button to the opposite action.
                            case "disable":

                                if (_currentUserMgtmUserNode == null)
                                {
                                    return;
                                }
                                _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                if (_currentAciUser == null)
                                {
                                    return;
                                }
                                _currentAciUser.IsApproved = !_currentAciUser.IsApproved;
                                Membership.Provider.UpdateUser(_currentAciUser);
                                _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                LoadUserDetails(_currentAciUser);
                                break;
                            
                            // Clears the lockout through the provider by user name, then reloads,
                            // so the unlock button and locked status follow the new IsLockedOut
                            // value.
                            case "unlock":

                                if (_currentUserMgtmUserNode == null)
                                {
                                    return;
                                }
                                _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                if (_currentAciUser == null)
                                {
                                    return;
                                }
                                Membership.Provider.UnlockUser(_currentAciUser.UserName);
                                _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                LoadUserDetails(_currentAciUser);

                                break;
                            // Selecting a user in the roles tree rebuilds the grid selection from
                            // stored assignments (reload on), dropping any unsaved checkbox
                            // changes.
                            case "loadRoleDetails":

                                if (!string.IsNullOrEmpty(parameters["loadRoleDetails"]))
                                {
                                    var selectedUserNode = treeUserRolesMgmt2.FindNodeByKeyValue(parameters["loadRoleDetails"]);
                                    EnsureNode(selectedUserNode);
                                    _currentRoleMgtmUserNode = selectedUserNode.DataItem as UserTreeView;
                                    if (_currentRoleMgtmUserNode == null)
                                    {
                                        return;
                                    }
                                    Session[ActiveRoleMgmtUserKey] = _currentRoleMgtmUserNode;

                                    // Default-provider users and non-default-provider users are
                                    // looked up the same way here, and userType tells how their
                                    // assignment rows are keyed.
                                    SecurityHelper.UserTypeEnum userType;
                                    var user = SecurityHelper.GetMembershipUser(_currentRoleMgtmUserNode.UserName, out userType);
                                    if (user != null)
                                    {
                                        LoadAssignedRolesByUser(user, userType, true);
                                    }
                                }
                                break;

                            // Reconciles the grid's checked roles with the stored rows for the
                            // current user. Failures are caught here, logged and shown in the
                            // roles popup instead of being rethrown.
                            case "saveRoleDetails":

                                try
                                {
                                    if (_currentRoleMgtmUserNode == null)
                                    {
                                        return;
                                    }

                                    SecurityHelper.UserTypeEnum userType;
                                    var user = SecurityHelper.GetMembershipUser(_currentRoleMgtmUserNode.UserName, out userType);
                                    if (user != null)
                                    {
                                        string userName = null;
                                        
                                        switch (userType)
                                        {
                                            case SecurityHelper.UserTypeEnum.Default:
                                                userName = user.UserName;
                                                break;
                                            case SecurityHelper.UserTypeEnum.Ldap:
                                                userName = user.ProviderName + "\\" + user.UserName;
                                                break;
        
                                        }
                                        
                                        // Every role is visited once. All with a lambda that
                                        // always returns true works as a foreach, and the context
                                        // tracks the adds and deletes until the single
                                        // SaveChanges.
                                        using (var context = new RoleModelContainer(SecurityHelper.GetRoleConnectionString()))
                                        {
                                            context.Roles.AsEnumerable().All(a =>
                                                                  {
                                                                      // Example: stored roles 1 and 2, grid checked 2 and
                                                                      // 3. Role 3 is added, role 1 is deleted and role 2
                                                                      // is left alone.
                                                                      if (gvwRoles.Selection.IsRowSelectedByKey(a.roleid))
                                                                      {
                                                                          if (context.UserRoles.Any(
                                                                              aa =>
                                                                              aa.username == userName &&
                                                                              aa.roleid == a.roleid) == false)
                                                                          {
                                                                              context.UserRoles.AddObject(new UserRole()
                                                                                                              {
                                                                                                                  roleid =
                                                                                                                      a.
                                                                                                                      roleid,
                                                                                                                  username
                                                                                                                      =
                                                                                                                      userName,
                                                                                                              });
                                                                          }
                                                                      }
                                                                      else
                                                                      {
                                                                          // An unchecked role is deleted only if a row for it
                                                                          // exists, and only the first matching row is
                                                                          // removed.
                                                                          if (context.UserRoles.Any(
                                                                              aa =>
                                                                              aa.username == userName &&
                                                                              aa.roleid == a.roleid))
                                                                          {
                                                                              context.UserRoles.DeleteObject(
                                                                                  context.UserRoles.FirstOrDefault(
                                                                                      f =>
                                                                                      f.username == userName &&
                                                                                      f.roleid == a.roleid));
                                                                          }
                                                                      }
                                                                      return true;
                                                                  });
                                            // All adds and deletes for this user are written in
                                            // one SaveChanges call. The success popup follows only
                                            // if it returns.
                                            context.SaveChanges();
                                            popUserRolesMessage.ShowOnPageLoad = true;
                                            lblUserRolesMessage.Text = "Role assignments have been saved successfully.";
                                        }
                                        // Rebinds the role grid with reload off, so the selection
                                        // the user just saved stays as posted.
                                        LoadAssignedRolesByUser(user, userType, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Errors from lookup or save end here, logged, with a failure
                                    // message in the roles popup. They are not rethrown.
                                    LoggingManager.LogGalveVoSystemError(ex);
                                    popUserRolesMessage.ShowOnPageLoad = true;
                                    lblUserRolesMessage.Text = "Role assignments save has failed.";
                                }
                                break;

                            // Remembers the clicked audit-tree node and filters the audit grid to
                            // that node's name. Session is written before the null check, so a
                            // node without a bound item clears the stored selection.
                            case "loadLoginAuditDetails":

                                if (!string.IsNullOrEmpty(parameters["loadLoginAuditDetails"]))
                                {
                                    var selectedUserNode = treeLoginAuditMgmt.FindNodeByKeyValue(parameters["loadLoginAuditDetails"]);
                                    EnsureNode(selectedUserNode);
                                    _currentLoginAuditMgtmUserNode = selectedUserNode.DataItem as UserTreeView;
                                    Session[ActiveLoginAuditUserKey] = _currentLoginAuditMgtmUserNode;
                                    if (_currentLoginAuditMgtmUserNode == null)
                                    {
                                        return;
                                    }
                                    LoadLoginAuditsByUser(_currentLoginAuditMgtmUserNode.UserName);
                                }
                                break;
                            // Resets the current user's password through the provider with a null
                            // password answer, and shows the generated password in the action
                            // popup.
                            case "resetPassword":

                                try
                                {
                                    if (_currentUserMgtmUserNode == null)
                                    {
                                        return;
                                    }
                                    _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                    if (_currentAciUser == null)
                                    {
                                        return;
                                    }
                                    // The provider picks the new password. Each catch below
                                    // handles one kind of provider refusal with its own popup
                                    // text.
                                    var newPwd = Membership.Provider.ResetPassword(_currentAciUser.UserName, null);
                                    lblUserActionMessage.Text = "Password reset succeeded. The new password is:\r\n" + newPwd;
                                    lblUserActionMessage.Font.Bold = true;
                                    popUserActionMessage.HeaderText = "Password Reset";
                                    popUserActionMessage.ShowOnPageLoad = true;
                                    _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                                    LoadUserDetails(_currentAciUser);
                                }
                                catch (NotSupportedException ex)
                                {
                                    // NotSupportedException is reported with its message in the
                                    // popup, and the callback returns.
                                    lblUserActionMessage.Text = "An error has occurred resetting the password: " + ex.Message + "." +
                                                         "Please check your values and try again.";
                                    popUserActionMessage.ShowOnPageLoad = true;
                                    return;
                                }
                                catch (MembershipPasswordException)
                                {
                                    // MembershipPasswordException means the provider rejected the
                                    // answer sent with the request, which here is always null.
                                    lblUserActionMessage.Text = "Invalid password answer. Please reenter the answer and try again.";
                                    popUserActionMessage.ShowOnPageLoad = true;
                                    return;
                                }
                                catch (ProviderException)
                                {
                                    // ProviderException is shown as an unknown user name, logged,
                                    // and then falls through to the break.
                                    lblUserActionMessage.Text = "The specified user name does not exist. Please check your value and try again.";
                                    popUserActionMessage.ShowOnPageLoad = true;
                                    LoggingManager.LogGalveVoSystemError(new NullReferenceException("The specified user name does not exist. Please check your value and try again."));
                                }
                                catch (Exception ex)
                                {
                                    // Any other error is logged and rethrown, and the outer catch
                                    // of this handler logs it as well before rethrowing.
                                    LoggingManager.LogGalveVoSystemError(ex);
                                    throw;
                                }
                                break;
                        }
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
        /// Sends every visible node's level to the client as cpKeyData, keyed by node key, so
        /// client script can look up a node's depth before sending a callback.
        /// </summary>
        protected void TreeUserMgmtCustomJSProperties(object sender, TreeListCustomJSPropertiesEventArgs e)
        {
            ASPxTreeList tree = sender as ASPxTreeList;
            
            Hashtable keyData = new Hashtable();
            foreach (TreeListNode node in tree.GetVisibleNodes())
            {
                keyData[node.Key] = node.Level;
            }

            e.Properties["cpKeyData"] = keyData;
        }
        
        protected void TreeUserMgmtCustomCallback(object sender, TreeListCustomCallbackEventArgs e)
        {
            
        }
        
        /// <summary>
        /// Builds the flat node list for a tree. The branch is chosen by the page control's active
        /// tab index. Children name their parent through ParentId, and the root node carries id
        /// "-2".
        /// </summary>
        protected List<UserTreeView> GetUsers(UserViewEnum userView)
        {
            // Any tab index outside the three cases falls to the null return at the end, and
            // LoadUsers then binds the tree to nothing.
            switch ((UserViewEnum)pgcUserMgmt.ActiveTabIndex)
            {
                    

                case UserViewEnum.UserManagement:

                    using (var context = new MembershipModelContainer(SecurityHelper.GetMembershipConnectionString()))
                    {
                        // The root's ParentId equals its own id "-2". Every membership user below
                        // gets ParentId "-2" and so sits under this root.
                        var userList = new List<UserTreeView>()
                                       {
                                           new UserTreeView()
                                               {
                                                   ParentId = "-2",
                                                   UserId = "-2",
                                                   UserName = "GalveVo Users",
                                               },
                                       };
                        // AsEnumerable pulls all membership rows into memory. aspnet_Users is read
                        // inside the using block while the context is still open.
                        context.MembershipEntities.AsEnumerable().All(a=>
                                                        {
                                                            userList.Add(new UserTreeView()
                                                                           {
                                                                               ParentId = "-2",
                                                                               UserId = a.UserId.ToString(),
                                                                               UserName = a.aspnet_Users.UserName,
                                                                           });
                                                            return true;
                                                        });
                        return userList;
                    }

                // Same list as the user tab, plus one group of users for each membership provider
                // other than the default one.
                case UserViewEnum.RoleManagemt:

                    using (var context = new MembershipModelContainer(SecurityHelper.GetMembershipConnectionString()))
                    {
                        var userList = new List<UserTreeView>()
                                       {
                                           new UserTreeView()
                                               {
                                                   ParentId = "-2",
                                                   UserId = "-2",
                                                   UserName = "GalveVo Users",
                                               },
                                       };
                        context.MembershipEntities.AsEnumerable().All(a =>
                                                       {
                                                           userList.Add(new UserTreeView()
                                                                            {
                                                                                ParentId = "-2",
                                                                                UserId = a.UserId.ToString(),
                                                                                UserName = a.aspnet_Users.UserName,
                                                                            });
                                                           return true;
                                                       });


                        // Any provider whose name differs from Membership.Provider counts as a
                        // non-default provider here.
                        var providers = Membership.Providers.Cast<MembershipProvider>();
                        if (providers.Any(a => a.Name != Membership.Provider.Name))
                        {
                            var ldapProviders = providers.Where(w=>w.Name != Membership.Provider.Name);
                            ldapProviders.All(m =>
                                           {
                                               // Only the first page of up to 1000 users is read
                                               // from each provider, and totalRecords is not
                                               // consulted, so larger directories are cut off at
                                               // 1000.
                                               var totalRecords = 0;
                                               var users =
                                                   m.GetAllUsers(0, 1000, out totalRecords).Cast
                                                       <MembershipUser>();
                                               // Each provider gets a group node whose id and
                                               // parent both equal the provider name. A provider
                                               // named "corp" shows as "CORP Ldap Users".
                                               userList.Add(new UserTreeView()
                                                                {
                                                                    ParentId = m.Name,
                                                                    UserId = m.Name,
                                                                    UserName = m.Name.ToUpper() + " Ldap Users",
                                                                });
                                               users.All(a =>
                                                            {
                                                                userList.Add(new UserTreeView()
                                                                                 {
                                                                                     ParentId = m.Name,
                                                                                     UserId =
                                                                                         a.ProviderUserKey.ToString(),
                                                                                     UserName = m.Name + "\\" +
                                                                                                a.UserName,
                                                                                 });
                                                                return true;
                                                            });
                                               return true;
                                           });
                        }
                        return userList;
                    }

                // Audit tree: an "All Users" root and one child for each distinct user name found
                // in the audit rows. Name and id are the same string.
                case UserViewEnum.LoginAudit:
                    
                    using (var context = new MembershipModelContainer(SecurityHelper.GetMembershipConnectionString()))
                    {
                        var userList = new List<UserTreeView>()
                                       {
                                           new UserTreeView()
                                               {
                                                   ParentId = "-2",
                                                   UserId = "-2",
                                                   UserName = "All Users",
                                               },
                                       };
                        // Distinct runs in the query before AsEnumerable, so each name appears
                        // once however many audit rows it has.
                        context.LoginAudits.Select(u => u.UserName).Distinct().AsEnumerable().All(a=>
                                                       {
                                                           userList.Add(new UserTreeView()
                                                                            {
                                                                                ParentId = "-2",
                                                                                UserId = a,
                                                                                UserName = a,
                                                                            });
                                                           return true;
                                                       });
                        return userList;
                    }
                    
            }
            return null;
        }

        /// <summary>
        /// Binds a tree and, unless a node is already remembered on a later postback, auto-selects
        /// the first user and loads its panel, storing that node in session.
        /// </summary>
        protected void LoadUsers(ASPxTreeList tree, UserViewEnum userView, UserTreeView userNode)
        {
            tree.DataSource = GetUsers(userView);

            tree.DataBind();
            
            // A tree without nodes only has its selection cleared.
            if (tree.Nodes == null)
            {
                tree.UnselectAll();
                return;    
            }

            // On a postback after the first request, a remembered node keeps its data. The tree
            // selection is cleared, and the panel is filled by whatever loads the remembered user.
            if (IsPostBack && _isFirstTime == false && userNode != null)
            {
                tree.UnselectAll();
                return;
            }
            
            // Reached on the first request, or whenever no node is remembered: the first user
            // under the first top node becomes the current one for this tab.
            switch (userView)
            {
                    
                case UserViewEnum.UserManagement:
                    // ExpandFirstNode returns null when the first top node has no children, so an
                    // empty user list leaves the details panel unfilled.
                    _currentUserMgtmUserNode = ExpandFirstNode(tree);
                    if (_currentUserMgtmUserNode == null)
                    {
                        return;
                    }
                    
                    Session[ActiveUserMgmtUserKey] = _currentUserMgtmUserNode;
                    // The tree name is resolved through the default membership provider only. A
                    // name with no matching user stops here.
                    _currentAciUser = Membership.GetUser(_currentUserMgtmUserNode.UserName) as AciMembershipUser;
                    if (_currentAciUser == null)
                    {
                        return;
                    }
                    LoadUserDetails(_currentAciUser);
                    
                    break;
                    
                case UserViewEnum.RoleManagemt:
                    // In the roles tab the auto-selected user is resolved through SecurityHelper,
                    // so the first child may also be found when it belongs to another provider.
                    _currentRoleMgtmUserNode = ExpandFirstNode(tree);
                    if (_currentRoleMgtmUserNode == null)
                    {
                        return;
                    }
                    
                    Session[ActiveRoleMgmtUserKey] = _currentRoleMgtmUserNode;

                    SecurityHelper.UserTypeEnum userType;
                    var user = SecurityHelper.GetMembershipUser(_currentRoleMgtmUserNode.UserName, out userType);
                    if (user != null)
                    {
                        // Reload is off here. When called from LoadContent for this tab, the roles
                        // are loaded again right after with the caller's flag.
                        LoadAssignedRolesByUser(user, userType, false);
                    }
                    
                    
                    break;

                case UserViewEnum.LoginAudit:
                    // The audit tab stores and filters by the first distinct audit user name.
                    _currentLoginAuditMgtmUserNode = ExpandFirstNode(tree);
                    if (_currentLoginAuditMgtmUserNode == null)
                    {
                        return;
                    }
                    
                    Session[ActiveLoginAuditUserKey] = _currentLoginAuditMgtmUserNode;
                    LoadLoginAuditsByUser(_currentLoginAuditMgtmUserNode.UserName);
                    break;
            }
        }
        
        /// <summary>
        /// Expands the first visible node and selects its first child. The child's UserTreeView is
        /// returned only when that child reports Level 2, and in every other case the result is
        /// null.
        /// </summary>
        private UserTreeView ExpandFirstNode(ASPxTreeList navTree)
        {
            // GetVisibleNodes lists nodes in display order, so this is the first top-level node,
            // the root of the user list.
            var selectedNode = navTree.GetVisibleNodes().FirstOrDefault();
            if (selectedNode == null)
            {
                return null;
            }

            selectedNode.Expanded = true;
            if (selectedNode.HasChildren)
            {
                // The selection is moved to this child even when the method then returns null for
                // it.
                TreeListNode firstChild = selectedNode.ChildNodes.Cast<TreeListNode>().FirstOrDefault();

                navTree.UnselectAll();
                firstChild.Selected = true;
                firstChild.Focus();
                var userNode = firstChild.DataItem as UserTreeView;
                if (userNode == null)
                {
                    return null;
                }
                // The child node stays selected and focused even when the level check fails, but
                // no current user is set from it.
                if (firstChild.Level == 2)
                {
                    return userNode;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Binds every role to the grid and, when reloadAsignments is true, replaces the grid
        /// selection with the roles stored for the user. With it false, the selection posted by the
        /// client is left as it is.
        /// </summary>
        protected void LoadAssignedRolesByUser(MembershipUser user, SecurityHelper.UserTypeEnum userType, bool reloadAsignments)
        {
            string userNameByContext = null;
            switch (userType)
            {
                case SecurityHelper.UserTypeEnum.Default:
                    userNameByContext = user.UserName;
                    rplRoles.HeaderText = "User Roles - " + user.UserName;
                    break;
                case SecurityHelper.UserTypeEnum.Ldap:
                    userNameByContext = user.ProviderName + "\\" +  user.UserName;
                    rplRoles.HeaderText = "User Roles - " + userNameByContext;
                    break;
            }
            
            using (var context = new RoleModelContainer(SecurityHelper.GetRoleConnectionString()))
            {
                // DataBind runs inside the using block, so the roles query is read while the
                // context is still open.
                gvwRoles.DataSource = context.Roles;
                gvwRoles.DataBind();
                if (reloadAsignments)
                {
                    // Clears first, so roles removed from storage do not stay checked. Each stored
                    // row for the user then selects its role id.
                    gvwRoles.Selection.UnselectAll();
                    if (context.UserRoles.Any(a => a.username == userNameByContext))
                    {
                        context.UserRoles.Where(a => a.username == userNameByContext).AsEnumerable().All(a =>
                                                  {
                                                      gvwRoles.Selection.SelectRowByKey(a.roleid);
                                                      return true;
                                                  });
                    }
                }
            }
        }

        /// <summary>
        /// A null name makes LoadLoginAuditsByUser bind every audit row.
        /// </summary>
        protected void LoadAllLoginAudits()
        {
            LoadLoginAuditsByUser(null);
        }

        /// <summary>
        /// Binds the audit grid to every row for an empty or null name, or otherwise to rows whose
        /// name matches after lower-casing and trimming both sides, so " User1" matches "user1".
        /// </summary>
        protected void LoadLoginAuditsByUser(string userName)
        {
            using (var context = new MembershipModelContainer(SecurityHelper.GetMembershipConnectionString()))
            {
                gvwLoginAudit.DataSource = !string.IsNullOrEmpty(userName) ? context.LoginAudits.Where(w => w.UserName.ToLower().Trim() == userName.ToLower().Trim()) : context.LoginAudits;
                gvwLoginAudit.KeyboardSupport = true;
                // "Id" is the grid's row key, and columns are generated from the audit row's
                // properties.
                gvwLoginAudit.KeyFieldName = "Id";
                gvwLoginAudit.AutoGenerateColumns = true;
                gvwLoginAudit.DataBind();

                // Layout handling is keyed by the user-admin tab name and the signed-in user, the
                // same key GridClientLayout saves and loads with.
                var isDefaultLayout = gvwLoginAudit.IsDefaultLayout(BasePage.ControlTabType.UserAdmin.ToString(), SessionCommon.UserName);
                if (!isDefaultLayout)
                    gvwLoginAudit.StoreDefaultLayoutForClearing();
            }
        }

        protected void LoadLdapUsers()
        {
        }

        protected void LoadUsersFromAudits()
        {
            
        }

        /// <summary>
        /// Fills the details panel and the state of its buttons from one membership user. A null
        /// user leaves every field as it was.
        /// </summary>
        protected void LoadUserDetails(AciMembershipUser user)
        {
            if (user == null)
            {
                return;
            }
            rplUserDetails.HeaderText = "User Details - " + user.UserName;
            rplUserDetails.HeaderStyle.Font.Bold = true;
            txtFirstName.Text = user.FirstName;
            txtLastName.Text = user.LastName;
            txtEmail.Text = user.Email;
            txtAccountCreateDate.Text = user.CreationDate.ToString();
            txtLastLoginDate.Text =  user.LastLoginDate.ToString();
            txtLastActivityDate.Text = user.LastActivityDate.ToString();
            txtLastPasswordChanged.Text = user.LastPasswordChangedDate.ToString();
            // A lockout date whose year is 1754 is shown as an empty box. Any other year is shown
            // as the date.
            txtLastLockout.Text = user.LastLockoutDate.Year != 1754 ? user.LastLockoutDate.ToString() : "";
            // The expiry date comes from SecurityHelper and is compared with local now. Past dates
            // turn the text red and show the expired marker.
            var expDate = SecurityHelper.GetExpiryDate(user);
            txtExpiryDate.Text = expDate.ToString();
            if (expDate < DateTime.UtcNow.ToLocalTime())
            {
                txtExpiryDate.ForeColor = Color.Red;
            }
            // The button label always names the opposite of the current approval state, matching
            // the "disable" callback that flips IsApproved.
            if (user.IsApproved)
            {
                btnDisableAccount.Text = "Disable Account";
                txtAccountDisabledStatus.Visible = false;
            }
            else
            {
                btnDisableAccount.Text = "Enable Account";
                txtAccountDisabledStatus.Visible = true;
            }
            btnDisableAccount.ClientEnabled = true;
            // Unlock is offered only to a locked-out account. The disable button is enabled
            // whenever a user is loaded.
            if (user.IsLockedOut)
            {
                btnUnlockUser.ClientEnabled = true;
                txtAccountLockedStatus.Visible = true;
            }
            else
            {
                btnUnlockUser.ClientEnabled = false;
                txtAccountLockedStatus.Visible = false;
            }
            txtAccountExpiredStatus.Visible = expDate < DateTime.UtcNow.ToLocalTime();
        }

        /// <summary>
        /// Stores the new tab index for ReloadPersistedMembers, then rebinds with reload on, so the
        /// role grid shows stored assignments rather than a stale selection.
        /// </summary>
        protected void PgcUserMgmtActiveTabChanged(object source, TabControlEventArgs e)
        {
            if (e.Tab != null)
            {
                Session[ActiveTabIndexKey] = e.Tab.Index;
                LoadContent(true);
            }
        }

        #region Grid Events

        /// <summary>
        /// Saves or loads the grid's client layout under the user-admin tab name and the signed-in
        /// user, so each user keeps their own column layout.
        /// </summary>
        protected void GridClientLayout(object sender, ASPxClientLayoutArgs e)
        {
            ASPxGridView grid = sender as ASPxGridView;
            if (e.LayoutMode == ClientLayoutMode.Saving)
            {
                grid.SaveLayout(BasePage.ControlTabType.UserAdmin.ToString(), "", SessionCommon.UserName);
            }
            else
            {
                grid.LoadLayout(BasePage.ControlTabType.UserAdmin.ToString(), "", SessionCommon.UserName);
            }
        }

        /// <summary>
        /// Stores the filter only at the moment the auto filter builds its criteria, under the same
        /// tab and user key RestoreFilter reads.
        /// </summary>
        protected void GridProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
        {
            ASPxGridView grid = sender as ASPxGridView;

            if (e.Kind == GridViewAutoFilterEventKind.CreateCriteria)
            {
                grid.SaveLastFilter(BasePage.ControlTabType.UserAdmin.ToString(), SessionCommon.UserName);
            }
        }

        /// <summary>
        /// Reads back the last filter saved by GridProcessColumnAutoFilter for this tab and user.
        /// </summary>
        private void RestoreFilter(ASPxGridView grid)
        {
            grid.LoadLastFilter(BasePage.ControlTabType.UserAdmin.ToString(), SessionCommon.UserName);
        }

        #endregion

        /// <summary>
        /// Exports the login-audit grid from the toolbar. The menu ID picks the exporter, and the
        /// item name picks the format written to the response.
        /// </summary>
        protected void ToolbarItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            ASPxMenu menu = source as ASPxMenu;
            string format = "";
            DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter exporter = null;

            // Only "FocusEntityToolbar" maps to an exporter. Clicks from any other menu return
            // below without output.
            switch (menu.ID)
            {
                case "FocusEntityToolbar":
                    exporter = gvwLoginAuditExport;
                    // The file name is "LoginAudit_" followed by the local date and time in
                    // yyyyMMdd_HHmmss form, so repeated exports get distinct names.
                    format = "LoginAudit_" + DateTime.UtcNow.ToLocalTime().ToString("yyyyMMdd_HHmmss");
                    break;
            }

            if (exporter == null)
                return;

            // Each export case sets landscape orientation, an 8pt Verdana default font and the
            // file name before writing. PDF also narrows the margins and keeps group row
            // expansion.
            switch (e.Item.Name)
            {
                case "ExportToExcel":
                    exporter.Landscape = true;
                    exporter.Styles.Default.Font.Name = "Verdana";
                    exporter.Styles.Default.Font.Size = new FontUnit("8pt");
                    exporter.FileName = format;
                    exporter.WriteXlsToResponse();
                    break;
                case "ExportToExcel2007":
                    exporter.Landscape = true;
                    exporter.Styles.Default.Font.Name = "Verdana";
                    exporter.Styles.Default.Font.Size = new FontUnit("8pt");
                    exporter.FileName = format;
                    exporter.WriteXlsxToResponse();
                    break;
                case "ExportToCSV":
                    exporter.Landscape = true;
                    exporter.Styles.Default.Font.Name = "Verdana";
                    exporter.Styles.Default.Font.Size = new FontUnit("8pt");
                    exporter.FileName = format;
                    exporter.WriteCsvToResponse();
                    break;
                case "ExportToPDF":
                    exporter.Landscape = true;
                    exporter.LeftMargin = 1;
                    exporter.RightMargin = 1;
                    exporter.TopMargin = 1;
                    exporter.BottomMargin = 1;
                    exporter.PreserveGroupRowStates = true;
                    exporter.Styles.Default.Font.Name = "Verdana";
                    exporter.Styles.Default.Font.Size = new FontUnit("8pt");
                    exporter.FileName = format;
                    exporter.WritePdfToResponse();
                    break;
                // Filter and column-chooser items need no server work, so they do nothing here.
                case "Filter":
                    break;
                case "ColumnsChooser":
                    break;
            }
        }

    }
}
