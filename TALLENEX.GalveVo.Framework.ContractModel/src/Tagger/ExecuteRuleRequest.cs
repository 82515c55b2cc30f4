/*
 * Asks for one tag rule, identified by its id, to be executed.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExecuteRuleRequest
    {
        [DataMember]
        public long TagRuleId { get; set; }
    }
}
