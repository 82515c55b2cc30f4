using DevExpress.Xpo.DB;
using DevExpress.XtraPrinting;
using DevExpress.Xpo;
using DevExpress.Xpf.Printing.Service.ConfigSections;
using DevExpress.Xpf.Printing.Service.DataContracts;
using System.ServiceModel;
using System.Runtime.ExceptionServices;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpf.Printing.Service.Native;
using DevExpress.XtraPrinting.Drawing;
using System.Drawing.Imaging;
using DevExpress.Xpo.Metadata.Helpers;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.Xpf.Printing.Service.Native.DAL.Persistent;
using DevExpress.Xpf.Printing.Service.Native.Services;
using System.ServiceModel.Description;
using System.Runtime.Serialization.Json;
using DevExpress.Xpf.Printing.Service.Common;

namespace DevExpress.Xpf.Printing.Service.HostServices {
}
