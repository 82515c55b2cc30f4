/*
 * Reports whether running a tag rule succeeded and how many records it tagged.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExecuteRuleResponse
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public int NumberOfRecordsTagged { get; set; }
    }
}
