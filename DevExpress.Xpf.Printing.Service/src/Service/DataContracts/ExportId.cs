using System.Runtime.Serialization;
namespace DevExpress.Xpf.Printing.Service.DataContracts {
    /// <summary>
    /// Names one export job; Value is the 32-digit id that DocumentExportService generates.
    /// </summary>
    [DataContract]
    public class ExportId {
        [DataMember]
        public string Value { get; set; }
    }
}
