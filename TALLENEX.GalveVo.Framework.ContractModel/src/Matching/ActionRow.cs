/*
 * Records one match action between a source row and a destination row, with the rule ids involved.
 * DestinationBucketId and OverrideId are nullable, so either may be absent.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    public class ActionRow
    {
        public MatchActionType Action { get; set; }

        public long SourceRowId { get; set; }

        public long DestinationRowId { get; set; }

        public long? DestinationBucketId { get; set; }

        public long MatchingRuleId { get; set; }

        public long MatchRuleId { get; set; }

        public long? OverrideId { get; set; }

        public long SourceBucketId { get; set; }
    }
}
