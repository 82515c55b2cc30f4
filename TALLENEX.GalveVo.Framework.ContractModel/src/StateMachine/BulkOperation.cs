/*
 * Describes one bulk operation offered to a client: an id, a name, a label and its
 * BulkOperationType.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [ServiceKnownType(typeof(BulkOperationType))]
    [DataContract]
    public class BulkOperation
    {
        /// <summary>
        /// A public field, not a property; DataMember still puts it in the serialized contract.
        /// </summary>
        [DataMember]
        public int BulkOperationId;

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Label { get; set; }

        [DataMember]
        public BulkOperationType Type { get; set; }
    }
}
