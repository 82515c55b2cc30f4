using System.Runtime.Serialization;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel
{
    /// <summary>
    /// Defines the  base request for a web service.  All request messages must extend this class.
    /// </summary>
    [DataContract]
    public class BaseRequest
    {
        /// <summary>
        /// Caller's user id, sent with every request that extends this class.
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public bool ExcludeAttributes { get; set; }

        [DataMember]
        public bool ExcludePrimary { get; set; }
    }
}
