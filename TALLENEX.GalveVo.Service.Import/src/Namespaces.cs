// Namespaces that callers import but whose members, as far as the callers show, live elsewhere:
// each holds only this note so that the imports resolve.
namespace TALLENEX.GalveVo.Service.Import.MetaData
{
    /// <summary>
    /// Metadata namespace imported by the flat-file readers; the column description they build,
    /// MetaColumn, is in TALLENEX.GalveVo.Service.Import.ImportFlatFile.
    /// </summary>
    internal static class NamespaceNote { }
}

namespace TALLENEX.GalveVo.Utilities.DDL
{
    /// <summary>
    /// DDL namespace imported by the Bloomberg parsers; the DDL objects are in
    /// TALLENEX.TM.Framework.DDL.
    /// </summary>
    internal static class NamespaceNote { }
}
