/*
 * Data contract that pairs a match action's integer id with its name.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract]
    public class MatchAction
    {
        [DataMember]
        public int MatchActionId { get; set; }

        [DataMember]
        public string MatchActionName { get; set; }
    }
}
