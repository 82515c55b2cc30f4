using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
        /// <summary>
        /// Request for data contract which is used to fetch override match details for particular override
        /// </summary>
        [DataContract()]
        public class GetMatchDelailsForOverrideRequest : BaseRequest
        {
            /// <summary>
            /// Identifies the override whose match details are returned.
            /// </summary>
            [DataMember()]
            public long OverrideId{ get; set; }

            /// <summary>
            /// When true the target side of the override is returned instead of the source side.
            /// </summary>
            [DataMember()]
            public bool Target { get; set; } // To get target data of override. 
        }
}
