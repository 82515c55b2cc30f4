/*
 * Asks for all user roles and needs only the BaseRequest members.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Security
{
    public class GetAllUserRolesRequest:BaseRequest
    {
    }
}
