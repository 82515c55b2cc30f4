/*
 * Requests every mapping rule set; only the BaseRequest fields are sent.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetAllRuleSetsRequest : BaseRequest
    {
    }
}
