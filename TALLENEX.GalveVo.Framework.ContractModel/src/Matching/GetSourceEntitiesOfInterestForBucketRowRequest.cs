using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Request for data contract used to fetch entites of interest for a given target entity
    /// </summary>
    [DataContract()]
    public class GetSourceEntitiesOfInterestForBucketRowRequest : BaseRequest
    {
        /// <summary>
        /// The target entity whos source entities are to be fetched
        /// </summary>
        [DataMember()]
        public long EntityId { get; set; }

        /// <summary>
        /// Schema id of the bucket id
        /// </summary>
        [DataMember()]
        public long SchemaId { get; set; }

        /// <summary>
        /// Bucket id of the bucket row for which we need source entities of interest
        /// </summary>
        [DataMember()]
        public long BucketId { get; set; }

        /// <summary>
        /// Acid of the bucket row for which we need source entities of interest
        /// </summary>
        [DataMember()]
        public long AcId { get; set; }
    }
}
