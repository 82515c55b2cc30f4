using System.Runtime.Serialization;
namespace DevExpress.Xpf.Printing.Service.DataContracts {
    /// <summary>
    /// What a client polls while an export runs; Fault is set only when Status is Fault.
    /// </summary>
    [DataContract]
    public class ExportStatus {
        [DataMember]
        public ExportId ExportId { get; set; }
        [DataMember]
        public TaskStatus Status { get; set; }
        [DataMember]
        public int ProgressPosition { get; set; }
        [DataMember]
        public ServiceFault Fault { get; set; }
    }
}
