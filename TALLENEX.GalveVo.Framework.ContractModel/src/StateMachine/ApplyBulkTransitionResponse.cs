/*
 * Adds no members; callers read only the inherited BaseResponse fields.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    public class ApplyBulkTransitionResponse : BaseResponse
    {

    }
}
