/*
 * Extends the SQL membership provider so that each user also carries a first and last name, stored
 * in the firstname and lastname columns of adm.aspnet_membership. Creating and updating a user
 * always goes through the base provider first, and the two names are written afterwards by a
 * separate command. GetUser reads the names back and wraps the base user in an AciMembershipUser.
 * Each name query opens its own connection from the DefaultConnectionString entry, separate from
 * the calls made by the base provider.
 */
#region

using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.Security;

#endregion

namespace TALLENEX.GalveVo.Framework.Membership
{
    /// <summary>
    ///   The result of <see cref="AciMembershipProvider.CreateAciUser" />; the values are those of
    ///   <see cref="MembershipCreateStatus" />.
    /// </summary>
    public enum AciMembershipCreateStatus
    {
        /// <summary>
        /// Every member takes its number from MembershipCreateStatus, which lets CreateAciUser cast
        /// the base status straight across, so keep each pair equal when editing.
        /// </summary>
        Success = MembershipCreateStatus.Success,
        InvalidUserName = MembershipCreateStatus.InvalidUserName,
        InvalidPassword = MembershipCreateStatus.InvalidPassword,
        InvalidQuestion = MembershipCreateStatus.InvalidQuestion,
        InvalidAnswer = MembershipCreateStatus.InvalidAnswer,
        InvalidEmail = MembershipCreateStatus.InvalidEmail,
        DuplicateUserName = MembershipCreateStatus.DuplicateUserName,
        DuplicateEmail = MembershipCreateStatus.DuplicateEmail,
        UserRejected = MembershipCreateStatus.UserRejected,
        InvalidProviderUserKey = MembershipCreateStatus.InvalidProviderUserKey,
        DuplicateProviderUserKey = MembershipCreateStatus.DuplicateProviderUserKey,
        ProviderError = MembershipCreateStatus.ProviderError
    }

    /// <summary>
    ///   The default membership provider of the site: the SQL membership provider, whose users also
    ///   carry a first and last name (columns firstname, lastname of adm.aspnet_membership).
    /// </summary>
    public class AciMembershipProvider : SqlMembershipProvider
    {
        /// <summary>
        /// The user is matched on userid, which is the ProviderUserKey of the base MembershipUser.
        /// </summary>
        private const string SelectNamesCommand =
            "SELECT firstname, lastname FROM adm.aspnet_membership WHERE userid = @userid";

        private const string UpdateNamesCommand =
            "UPDATE adm.aspnet_membership SET firstname = @firstname, lastname = @lastname WHERE userid = @userid";

        /// <summary>
        /// The base provider creates the account and sets the status, and the names and comment are
        /// then saved through this class's UpdateUser override.
        /// </summary>
        public MembershipUser CreateAciUser(string username, string password, string email, string firstName,
            string lastName, string comment, string passwordQuestion, string passwordAnswer, bool isApproved,
            object providerUserKey, out AciMembershipCreateStatus status)
        {
            MembershipCreateStatus createStatus;
            var user = CreateUser(username, password, email, passwordQuestion, passwordAnswer, isApproved,
                                  providerUserKey, out createStatus);
            // The status is copied before the null check, so a caller whose creation failed still
            // learns the reason, for example DuplicateUserName.
            status = (AciMembershipCreateStatus)createStatus;
            if (user == null)
            {
                return null;
            }

            // The comment is set here because the base CreateUser takes no comment, and UpdateUser
            // stores it together with the names.
            var aciUser = new AciMembershipUser(user, firstName, lastName) { Comment = comment };
            // The account already exists by this point, so an exception thrown here reaches the
            // caller while the created user stays in place.
            UpdateUser(aciUser);
            return aciUser;
        }

        /// <summary>
        /// A user without a name row is still returned, with both names null.
        /// </summary>
        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            var user = base.GetUser(username, userIsOnline);
            if (user == null)
            {
                return null;
            }

            using (var connection = OpenConnection())
            using (var command = new SqlCommand(SelectNamesCommand, connection))
            {
                command.Parameters.AddWithValue("@userid", user.ProviderUserKey);
                using (var reader = command.ExecuteReader())
                {
                    // Only the first row is read, and "as string" turns a DBNull column into null.
                    return reader.Read()
                               ? new AciMembershipUser(user, reader["firstname"] as string, reader["lastname"] as string)
                               : new AciMembershipUser(user, null, null);
                }
            }
        }

        /// <summary>
        /// A plain MembershipUser only gets the base update. Only an AciMembershipUser also has its
        /// names written.
        /// </summary>
        public override void UpdateUser(MembershipUser user)
        {
            base.UpdateUser(user);

            var aciUser = user as AciMembershipUser;
            if (aciUser == null)
            {
                return;
            }

            using (var connection = OpenConnection())
            using (var command = new SqlCommand(UpdateNamesCommand, connection))
            {
                // AddWithValue cannot take a null value, so a missing name is stored as DBNull,
                // which clears the column.
                command.Parameters.AddWithValue("@firstname", (object)aciUser.FirstName ?? DBNull.Value);
                command.Parameters.AddWithValue("@lastname", (object)aciUser.LastName ?? DBNull.Value);
                command.Parameters.AddWithValue("@userid", aciUser.ProviderUserKey);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The connection is returned already open, and the caller owns it and must dispose it.
        /// </summary>
        private static SqlConnection OpenConnection()
        {
            var connection =
                new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
