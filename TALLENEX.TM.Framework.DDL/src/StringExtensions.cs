using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Name matching used by the metadata searches, and quoting of names for T-SQL.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// With exactMatch, true when value equals searchString ignoring case; otherwise when value
        /// contains it ignoring case. A null value never matches.
        /// </summary>
        public static bool ContainsIgnoreCase(this string value, string searchString, bool exactMatch)
        {
            if (value == null || searchString == null)
            {
                return false;
            }
            return exactMatch
                ? string.Equals(value, searchString, StringComparison.OrdinalIgnoreCase)
                : value.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The name in square brackets, with closing brackets doubled, for use in T-SQL; a name
        /// that is already bracketed (e.g. "[ldm].[Customer]") is returned as it is.
        /// </summary>
        public static string ToDatabaseSafeObjectName(this string name)
        {
            if (name == null || (name.StartsWith("[") && name.EndsWith("]")))
            {
                return name;
            }
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// True when value matches (see ContainsIgnoreCase) any of the search strings.
        /// </summary>
        public static bool ContainsAny(this string value, IEnumerable<string> searchStrings, bool exactMatch)
        {
            return searchStrings != null && searchStrings.Any(s => value.ContainsIgnoreCase(s, exactMatch));
        }
    }
}
