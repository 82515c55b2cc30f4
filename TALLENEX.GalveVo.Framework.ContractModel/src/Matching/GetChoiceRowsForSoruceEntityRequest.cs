/*
 * Asks for choice rows of a destination entity. The matching rule id, the IgnoreMatchingScope flag
 * and the source entity id qualify the request when one source is matched against several targets.
 */
using System.Runtime.Serialization;
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetChoiceRowsForSoruceEntityRequest : BaseRequest
    {
        [DataMember]
        public Int64 DestinationEntityId { get; set; }

        #region Used when one source is being matched agains multiple targets
        [DataMember()]
        public long MatchingRuleId { get; set; }
        [DataMember()]
        public Boolean IgnoreMatchingScope { get; set; }       
        [DataMember]
        public Int64 SourceEntityId { get; set; } 
        #endregion
    }
}
