/*
 * Provides login and security support for the web application. It builds Entity Framework
 * connection strings from the "DefaultConnectionString" entry, reads the caller's address from the
 * current HTTP request and resolves its host name, and writes login attempts to an audit table. It
 * also works out password expiry from an app setting and checks new passwords against the
 * configured membership rules. ValidateUser ties these together: a "PROVIDER\account" name goes to
 * a named membership provider, any other name goes to the default provider, and each outcome is
 * passed to SaveLoginAudit. SaveLoginAudit needs HttpContext.Current and in turn calls
 * GetRequestIp, GetHostName and GetMembershipConnectionString.
 */
#region

using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

#endregion

namespace TALLENEX.GalveVo.Framework.Membership
{
    using Membership = System.Web.Security.Membership;

    /// <summary>
    ///   The Helper Class for membership
    /// </summary>
    public static class SecurityHelper
    {
        #region UserTypeEnum enum

        /// <summary>
        /// Holds only two underlying values. The alias members are equal to GalveVo or
        /// ActiveDirectory, so comparisons and switches cannot tell an alias apart from its target.
        /// </summary>
        public enum UserTypeEnum
        {
            GalveVo,
            ActiveDirectory,
            // The names the web site uses for the same two kinds of user.
            AciUser = GalveVo,
            SbcUser = ActiveDirectory,
            Default = GalveVo,
            Ldap = ActiveDirectory
        }

        #endregion

        #region LoginResultEnum enum

        /// <summary>
        /// Its ToString text ("Success" or "Failure") is what SaveLoginAudit stores in the audit
        /// Status column.
        /// </summary>
        public enum LoginResultEnum
        {
            Success,
            Failure
        }

        #endregion

        /// <summary>
        /// The image patterns accept an extension only when it is all lower case or all upper case,
        /// so "a.Png" fails. The relative pattern also requires a leading slash.
        /// </summary>
        public const string RegexAnyHttpOrHttpsUrl = @"^(http|https)://([^\s]+)/?";
        public const string RegexAnyImageUrlPatern = @"^.*[_a-zA-Z0-9]+\.(png|jpg|jpeg|gif|PNG|JPG|JPEG|GIF)$";
        public const string RegexEmailValidationPattern = @"^([0-9a-zA-Z](['-.\w]*[_0-9a-zA-Z])*@(([0-9a-zA-Z])+([-\w']*[0-9a-zA-Z])*\.)+[a-zA-Z]{2,9})$";
        public const string RegexRelativeImageUrlPatern = @"^/.*[_a-zA-Z0-9]+\.(png|jpg|jpeg|gif|PNG|JPG|JPEG|GIF)$";
        
        /// <summary>
        /// Fallback for GetPasswordExpiryInDays when the app setting is missing or unusable.
        /// </summary>
        public const int DefaultPasswordExpiryInDays = 30;

        /// <summary>
        /// Matches "name\account", where each part holds only letters, digits, hyphens or
        /// underscores. For "corp\jsmith", group 1 is "corp" (the provider name) and group 2 is
        /// "jsmith". Because the whole string must match, Replace with "$1" or "$2" leaves just
        /// that group.
        /// </summary>
        public static readonly Regex ADUserRegEx =
            new Regex(
                @"^([A-Za-z0-9\-_]+)\\([A-Za-z0-9\-_]+)$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Wraps the plain SQL connection string in an Entity Framework string that points at the
        /// embedded MembershipModel metadata resources. If the config entry is missing, the indexer
        /// returns null, and the exception that follows is logged and rethrown.
        /// </summary>
        public static string GetMembershipConnectionString()
        {
            try
            {
                var defaultConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;

                return string.Format("metadata=res://*/MembershipModel.csdl|res://*/MembershipModel.ssdl|res://*/MembershipModel.msl;provider=System.Data.SqlClient;provider connection string=\"{0}\"", defaultConnectionString);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Same construction as GetMembershipConnectionString, but it points at the RoleModel
        /// metadata used by the UserRole entities.
        /// </summary>
        public static string GetRoleConnectionString()
        {
            try
            {
                var defaultConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;

                return string.Format("metadata=res://*/RoleModel.csdl|res://*/RoleModel.ssdl|res://*/RoleModel.msl;provider=System.Data.SqlClient;provider connection string=\"{0}\"", defaultConnectionString);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns "" both outside a web request and when REMOTE_ADDR is absent, so callers get an
        /// empty string rather than null.
        /// </summary>
        public static string GetRequestIp()
        {
            try
            {
                if (HttpContext.Current == null)
                {
                    return "";
                }

                return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"] ?? "";
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        #region IP Address

        /// <summary>
        /// Returns true only when the text parses and the result is an IPv4 or IPv6 address. On
        /// false, ipAddress still holds whatever IPAddress.TryParse produced.
        /// </summary>
        public static Boolean TryParseIpAddress(string inputAddress, out IPAddress ipAddress)
        {
            var isValid = false;
            if (IPAddress.TryParse(inputAddress, out ipAddress))
            {
                switch (ipAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        isValid = true;
                        break;
                    case AddressFamily.InterNetworkV6:
                        isValid = true;
                        break;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Has three outcomes. Unparseable input, including the "" from GetRequestIp, gives null. A
        /// failed DNS lookup is logged and gives "". Otherwise it returns the resolved name.
        /// </summary>
        public static String GetHostName(String rawIpAddress)
        {
            string hostName = null;

            try
            {
                IPAddress ipAddress;

                if (TryParseIpAddress(rawIpAddress, out ipAddress))
                {
                    hostName = Dns.GetHostEntry(ipAddress).HostName;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return "";
            }

            return hostName;
        }

        /// <summary>
        /// Unlike the string overload, this has no catch, so DNS failures reach the caller.
        /// </summary>
        public static string GetHostName(IPAddress ipAddress)
        {
            return Dns.GetHostEntry(ipAddress).HostName;
        }

        public static IPHostEntry GetHostEntry(IPAddress ipAddress)
        {
            return Dns.GetHostEntry(ipAddress);
        }

        #endregion

        /// <summary>
        /// Adds one LoginAudit row per call, with the time in UTC and the host name resolved by
        /// reverse DNS while the request waits. Exceptions from building or saving the row are
        /// logged and turned into false, so a failed audit does not stop a login.
        /// </summary>
        public static bool SaveLoginAudit(string userName, LoginResultEnum loginStatus)
        {
            var result = false;
            try
            {
                // Both the URL and the IP come from the request, so without a context it logs a
                // synthetic error and writes nothing.
                if (HttpContext.Current == null)
                {
                    var nullReferenceEx =
                        new NullReferenceException("Current Http Context is null.");

                    LoggingManager.LogGalveVoSystemError(nullReferenceEx);
                    return false;
                }

                using (var context = new MembershipModelContainer(GetMembershipConnectionString()))
                {
                    var requestIp = GetRequestIp();

                    LoginAudit auditorEntity = new LoginAudit
                        {
                            UserName = userName,
                            IpAddress = requestIp,
                            Url = HttpContext.Current.Request.RawUrl,
                            LoginDate = DateTime.UtcNow,
                            Status = loginStatus.ToString(),
                            HostName = GetHostName(requestIp),
                        };

                    context.LoginAudits.AddObject(auditorEntity);
                    context.SaveChanges();
                }

                result = true;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Missing, non-numeric, zero or negative settings fall back to 30. For example, "45" gives
        /// 45, while "0" or "abc" gives 30.
        /// </summary>
        public static int GetPasswordExpiryInDays()
        {
            var passwordExpiryConfigValueRaw = ConfigurationManager.AppSettings["PasswordExpiryInDays"];
            int passwordExpiryValue;

            var canRetrieveConfigValue = (int.TryParse(passwordExpiryConfigValueRaw, out passwordExpiryValue));

            var isValidPasswordExpiryValue = (canRetrieveConfigValue && passwordExpiryValue > 0);
            return isValidPasswordExpiryValue ? passwordExpiryValue : DefaultPasswordExpiryInDays;
        }

        /// <summary>
        /// Adds the expiry days straight to LastPasswordChangedDate. IsPasswordExpired compares
        /// against local time instead, so the two can differ near the boundary.
        /// </summary>
        public static DateTime GetExpiryDate(MembershipUser usrInfo)
        {
            return usrInfo.LastPasswordChangedDate.AddDays(GetPasswordExpiryInDays());
        }

        public static bool IsPasswordExpired(MembershipUser usrInfo)
        {
            int inDays;

            // Workaround for Daylight savings Time Conversion.
            var currentDateTime = DateTime.UtcNow;
            // Compares local "now" with LastPasswordChangedDate as stored, giving elapsed days
            // that may include a fraction.
            var ts = currentDateTime.ToLocalTime().Subtract(usrInfo.LastPasswordChangedDate);
            // Convert.ToInt32 rounds to the nearest whole number (ties to even) rather than
            // truncating. So 30.4 days becomes 30, which is not expired, and 30.6 days becomes 31,
            // which is expired once the limit is 30.
            inDays = Convert.ToInt32(ts.TotalDays);

            if (inDays > GetPasswordExpiryInDays())
            {
                return true;
            }
            return false;
        }

        public static MembershipUser GetMembershipUser(string userName)
        {
            UserTypeEnum userType;
            return GetMembershipUser(userName, out userType);
        }

        /// <summary>
        /// A plain name is looked up in the default provider. A "provider\account" name is looked
        /// up only in a provider whose name matches case-insensitively and is not the default
        /// provider. If no such provider exists, the result is null. The Any call stops after the
        /// first matching provider, so only that one is queried.
        /// </summary>
        public static MembershipUser GetMembershipUser(string userName, out UserTypeEnum userType)
        {
            MembershipUser membershipUser = null;

            var matchAdUsername = ADUserRegEx.IsMatch(userName);
            if (!matchAdUsername)
            {
                // Its a regular username
                userType = UserTypeEnum.GalveVo;
                membershipUser = Membership.GetUser(userName, true);
            }
            else
            {
                userType = UserTypeEnum.ActiveDirectory;
                var providerName = ADUserRegEx.Replace(userName, "$1");
                var samAccountName = ADUserRegEx.Replace(userName, "$2");
                var membershipProviders = Membership.Providers.Cast<MembershipProvider>();
                if (membershipProviders.Any(a => a.Name.ToLower() == providerName.ToLower()
                    && a.Name != Membership.Provider.Name)
                    && membershipProviders.Where(w => w.Name.ToLower() == providerName.ToLower()
                    && w.Name != Membership.Provider.Name).Any(a =>
                    {
                        membershipUser = a.GetUser(samAccountName, true);
                        return true;
                    }))
                {
                }
            }
            return membershipUser;
        }

        /// <summary>
        /// Every out parameter gets a value. errorMessage stays null on success unless the password
        /// has expired, and providerUserKey and authenticatedUser are null whenever no user was
        /// validated.
        /// </summary>
        public static bool ValidateUser(string rawUsername, string password, out UserTypeEnum userType,
            out bool isExpired, out object providerUserKey, out MembershipUser authenticatedUser,
            out string errorMessage)
        {
            userType = UserTypeEnum.GalveVo;

            var isValid = false;
            isExpired = false;

            MembershipUser currentUser = null;
            object userId = null;
            errorMessage = null;

            var matchAdUsername = ADUserRegEx.IsMatch(rawUsername);
            if (!matchAdUsername)
            {
                userType = UserTypeEnum.GalveVo;

                // Checks the credentials first. Expiry is handled afterwards, so a correct
                // password with an expired age still counts as a successful login in the audit,
                // but the method returns false.
                var reallyIsValid = Membership.ValidateUser(rawUsername, password);
                if (reallyIsValid)
                {
                    // Passing true marks the user as online, which updates their last-activity
                    // time in the provider.
                    currentUser = Membership.GetUser(rawUsername, true);
                    isValid = !IsPasswordExpired(currentUser);
                    userId = currentUser.ProviderUserKey;
                    SaveLoginAudit(currentUser.UserName, LoginResultEnum.Success);

                    if (currentUser != null && !currentUser.IsLockedOut)
                    {
                        // The expiry message is set only when the account is not locked out. A
                        // locked-out user with an expired password gets isExpired false.
                        if (IsPasswordExpired(currentUser))
                        {
                            errorMessage = "Your password has expired.";
                            isExpired = true;
                        }
                    }
                }
                else
                {
                    isValid = false;
                    // Passing false looks the user up without touching their activity time. This
                    // value only picks the message; it is overwritten with currentUser (null here)
                    // at the end.
                    authenticatedUser = Membership.GetUser(rawUsername, false);
                    if (authenticatedUser != null && authenticatedUser.IsLockedOut)
                    {
                        errorMessage = "Invalid credentials. Please contact your administrator.";
                        SaveLoginAudit(rawUsername, LoginResultEnum.Failure);
                    }
                    else
                    {
                        errorMessage = "Invalid Username and Password.";
                        SaveLoginAudit(rawUsername, LoginResultEnum.Failure);
                    }
                }
            }
            else
            {
                userType = UserTypeEnum.ActiveDirectory;
                var providerName = ADUserRegEx.Replace(rawUsername, "$1");
                var samAccountName = ADUserRegEx.Replace(rawUsername, "$2");

                var membershipProviders = Membership.Providers.Cast<MembershipProvider>();
                // Tries each matching non-default provider in turn, and Any stops at the first one
                // that accepts the password. This path does not check password expiry, and the
                // audit records the full "provider\account" name.
                if (membershipProviders.Any(a => a.Name.ToLower() == providerName.ToLower()
                    && a.Name != Membership.Provider.Name)
                    && membershipProviders.Where(w => w.Name.ToLower() == providerName.ToLower()
                    && w.Name != Membership.Provider.Name).Any(a =>
                    {
                        if (a.ValidateUser(samAccountName, password))
                        {
                            isValid = true;
                            currentUser = a.GetUser(samAccountName, true);
                            userId = currentUser.ProviderUserKey;
                            SaveLoginAudit(rawUsername, LoginResultEnum.Success);
                            return true;
                        }
                        return false;
                    }))
                {
                }
                else
                {
                    // Reached both when no provider has the given name and when every matching
                    // provider rejects the password.
                    errorMessage = "Invalid Username and Password.";
                    SaveLoginAudit(rawUsername, LoginResultEnum.Failure);
                }
            }

            authenticatedUser = currentUser;
            providerUserKey = userId;

            return isValid;
        }

        /// <summary>
        /// All three checks run, and each failure overwrites errorMessage, so only the last failing
        /// rule is reported. For example, with a minimum length of 7 and one required symbol, "abc"
        /// fails both checks and reports only the symbol rule. A null password throws on the Length
        /// access.
        /// </summary>
        public static bool CheckPasswordRequirements(String password, out String errorMessage)
        {
            var isValidPassword = true;
            errorMessage = null;

            isValidPassword = true;

            // Check the password is long enough
            if (password.Length < Membership.MinRequiredPasswordLength)
            {
                isValidPassword = false;
                errorMessage = "Password is too short. Minimum required password is: " +
                               Membership.MinRequiredPasswordLength;
            }

            // Check there is enough non-alphanumeric characters
            var nonAlphanumericChars = 0;
            // Counts anything that is not a letter or digit, including spaces and punctuation.
            for (int i = 0; i < password.Length; i++)
            {
                if (!char.IsLetterOrDigit(password, i))
                {
                    nonAlphanumericChars++;
                }
            }

            if (nonAlphanumericChars < Membership.MinRequiredNonAlphanumericCharacters)
            {
                isValidPassword = false;
                errorMessage = "Password does not contain the minimum non alphanumeric characters. " +
                               "Minimum required non alphanumeric characters for the password is: " +
                               Membership.MinRequiredNonAlphanumericCharacters;
            }

            // When the configured expression is empty, the regular-expression check is skipped.
            if (Membership.PasswordStrengthRegularExpression.Length > 0)
            {
                // Check the new password matches the required regular expression
                if ((!Regex.IsMatch(password, Membership.PasswordStrengthRegularExpression)))
                {
                    isValidPassword = false;
                    errorMessage = "Password doesn't fulfill password strength policy. Password format should be like: " +
                                   Membership.PasswordStrengthRegularExpression;
                }
            }

            return isValidPassword;
        }
    }
}
