/*
 * Asks the service to set one attribute value on a composition row. The row is identified by
 * composition name and view, source row and exception.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
    [DataContract]
    public class UpdateCompositionColumnRequest : BaseRequest
    {
        [DataMember]
        public string CompositionName { get; set; }

        [DataMember]
        public long CompositionViewId { get; set; }

        [DataMember]
        public long SourceRowId { get; set; }

        [DataMember]
        public long ExceptionId { get; set; }

        [DataMember]
        public string CompositionAttributeName { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Because the request inherits from BaseRequest, it also carries UserId and the two
        /// exclude flags alongside this UserName.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
    }
}
