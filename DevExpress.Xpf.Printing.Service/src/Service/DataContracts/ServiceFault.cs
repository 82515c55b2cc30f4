using System.Runtime.Serialization;
namespace DevExpress.Xpf.Printing.Service.DataContracts {
    /// <summary>
    /// The error that stopped a document build or an export, as the client sees it.
    /// </summary>
    [DataContract]
    public class ServiceFault {
        [DataMember]
        public string Message { get; set; }
    }
}
