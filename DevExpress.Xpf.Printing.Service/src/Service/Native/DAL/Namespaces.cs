// Namespaces that the files of this part name in using directives but that hold none of the
// types the code uses.
namespace DevExpress.Xpf.Printing.Service.Native.DAL.Persistent {
}
namespace DevExpress.Xpf.Printing.Service.Native.DAL.Collections {
}
namespace DevExpress.Xpf.Printing.Service.Native.DAL.HiddenProperties {
}
