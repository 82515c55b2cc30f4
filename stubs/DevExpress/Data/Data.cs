// Stands in for DevExpress.Data and DevExpress.Utils shared enums (sort order, summary type, default boolean)
// and for the namespaces the callers name with using directives only.
using System;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.Data.Utils
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Data.PivotGrid
{
    public enum PivotSummaryType { Count, Sum, Min, Max, Average }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    /// <summary>Argument checks.</summary>
    public static class Guard
    {
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

    }
}

namespace DevExpress.Utils.Menu
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.XtraGrid
{
    /// <summary>How a column sorts: by its value or by its display text.</summary>
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }
}
