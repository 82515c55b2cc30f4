/*
 * Response contract that adds one yes-or-no permission answer to the members inherited from
 * BaseResponse.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Security
{
    using System.Runtime.Serialization;

    [DataContract]
    public class IsAllowedSecurityResponse : BaseResponse
    {
        [DataMember]
        public bool Allowed { get; set; }
    }
}
