namespace TALLENEX.GalveVo.Framework.ContractModel.Security
{
  public interface ISecurity
  {
    #region operations
    /// <summary>
    /// Returns whether a user may perform a secured action.
    /// </summary>
    IsAllowedSecurityResponse IsAllowed(IsAllowedSecurityRequest securityRequest);

		GetAllUserRolesResponse GetAllUserRoles(GetAllUserRolesRequest request);

    #endregion
  }
}
