using System.Runtime.Serialization;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Response for data contract used to fetch entites of interest for a given target entity
    /// </summary>
    [DataContract()]
    public class GetSourceEntitiesOfInterestResponse : BaseResponse
    {
        /// <summary>
        /// List of all the source entities
        /// </summary>
        [DataMember()]
        public List<EntityView> SourceEntities { get; set;}
    }

}
