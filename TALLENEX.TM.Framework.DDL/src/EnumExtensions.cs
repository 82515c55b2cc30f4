using System;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Names of enum values, as callers store them in keywords and show them in lists.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The member name of the value, for example MapDescription.Direct gives "Direct".
        /// </summary>
        public static string GetName(this Enum value)
        {
            return Enum.GetName(value.GetType(), value);
        }
    }
}
