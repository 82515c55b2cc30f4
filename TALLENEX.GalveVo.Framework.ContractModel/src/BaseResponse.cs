using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel
{
    /// <summary>
    /// Defines the base response for a web service.  All response messages
    /// must extend this class.
    /// </summary>
    [DataContract]
    public class BaseResponse
    {
        [DataMember]
        public bool Succeeded { get; set; }
    }
}
