/*
 * Returns the new group's id, with Succeeded inherited from BaseResponse.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class AddMappingRuleGroupResponse : BaseResponse
    {
        [DataMember]
        public long GroupId { get; set; }
    }
}
