using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetRulesRequest : BaseRequest
    {
        /// <summary>
        /// list of destination composition attributes
        /// </summary>
        [DataMember]
        public List<string> DestinationList { get; set; }


        /// <summary>
        /// list of source attributes
        /// </summary>
        [DataMember]
        public List<string> SourceList { get; set; }

        /// <summary>
        /// flag used to show the list of unmapped source attributes
        /// </summary>
        [DataMember]
        public bool ShowUnmappedSourceAttributes { get; set; }

        /// <summary>
        /// flag used to show the list of unmapped destination attributes
        /// </summary>
        [DataMember]
        public bool ShowUnmappedDestinationAttributes { get; set; }
    }
}
