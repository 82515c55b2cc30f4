/*
 * Service contract that answers whether a security request is allowed and returns all the roles of
 * a user.
 */
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Security
{
  [ServiceContract]
  public interface ISecurity
  {
    #region operations
    [OperationContract]
    IsAllowedSecurityResponse IsAllowed(IsAllowedSecurityRequest securityRequest);

		[OperationContract]
		GetAllUserRolesResponse GetAllUserRoles(GetAllUserRolesRequest request);

    #endregion
  }
}
