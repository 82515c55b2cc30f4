// Namespaces that callers import but whose members, as far as the callers show, live elsewhere:
// each holds only this note so that the imports resolve.
namespace TALLENEX.TM.Framework.DAL
{
    /// <summary>
    /// Data-access namespace imported by the service helpers; the data access itself is
    /// TALLENEX.TM.Framework.DDL.SimpleDataAccess and TALLENEX.TM.Utilities.
    /// </summary>
    internal static class NamespaceNote { }
}

namespace TALLENEX.TM.Utilities.Extensions
{
    /// <summary>
    /// Extension-method namespace; the string and reader extensions are in TALLENEX.TM.Utilities.DBUtils
    /// and TALLENEX.TM.Framework.DDL.StringExtensions.
    /// </summary>
    internal static class NamespaceNote { }
}

namespace TALLENEX.TM.Utilities.Logging
{
    /// <summary>
    /// Logging namespace; logging is done by TALLENEX.GalveVo.Utilities.Logging.Manager.
    /// </summary>
    internal static class NamespaceNote { }
}

namespace TALLENEX.TM.Utilities.DBHelper
{
    /// <summary>
    /// Database helper namespace; the helpers are TALLENEX.TM.Utilities.DBUtils.
    /// </summary>
    internal static class NamespaceNote { }
}

namespace TALLENEX.TM.Framework.DDL.Exceptions
{
    internal static class NamespaceNote { }
}

namespace TALLENEX.TM.Framework.DDL.SearchCriteria
{
    internal static class NamespaceNote { }
}

namespace TALLENEX.TM.Framework.DDL.SearchResults
{
    internal static class NamespaceNote { }
}

namespace TALLENEX.TM.Framework.DDL.DDLModules
{
    internal static class NamespaceNote { }
}
