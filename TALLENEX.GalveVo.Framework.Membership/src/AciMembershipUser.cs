#region

using System.Web.Security;

#endregion

namespace TALLENEX.GalveVo.Framework.Membership
{
    /// <summary>
    ///   A local (default provider) user with the first and last name kept in the membership row.
    /// </summary>
    public class AciMembershipUser : MembershipUser
    {
        public AciMembershipUser(MembershipUser user, string firstName, string lastName)
            : base(user.ProviderName, user.UserName, user.ProviderUserKey, user.Email, user.PasswordQuestion,
                   user.Comment, user.IsApproved, user.IsLockedOut, user.CreationDate, user.LastLoginDate,
                   user.LastActivityDate, user.LastPasswordChangedDate, user.LastLockoutDate)
        {
            FirstName = firstName;
            LastName = lastName;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
