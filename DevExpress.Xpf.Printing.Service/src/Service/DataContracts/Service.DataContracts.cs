/*
 * Defines the task states used for both stored documents and exports; the DataContract and
 * EnumMember attributes let each state be serialized in service messages.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.Xpf.Printing.Service.ConfigSections;
using DevExpress.Xpf.Printing.Service.HostServices;
using System.Runtime.Serialization.Json;
using DevExpress.Xpf.Printing.Service.Native;
using DevExpress.Data.Utils;

namespace DevExpress.Xpf.Printing.Service.DataContracts {
	[DataContract]
	public enum TaskStatus {
		[EnumMember]
		Fault,
		[EnumMember]
		InProgress,
		[EnumMember]
		Complete,
	}
}
