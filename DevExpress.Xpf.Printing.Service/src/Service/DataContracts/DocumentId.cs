using System.Runtime.Serialization;
namespace DevExpress.Xpf.Printing.Service.DataContracts {
    /// <summary>
    /// Names a stored document; Value is the 32-digit id that DocumentStoreService generates.
    /// </summary>
    [DataContract]
    public class DocumentId {
        public DocumentId(string value) {
            Value = value;
        }
        [DataMember]
        public string Value { get; private set; }
    }
}
