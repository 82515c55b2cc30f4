/*
 * Helpers that store boolean flags as the numbers 1 and 0.
 */
using System;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class BoolOperations
    {
        public static int BoolToInt(bool b)
        {
            return (b) ? 1 : 0;
        }

        public static bool StringIntToBool(string i)
        {
            // Only "1" counts as true once surrounding whitespace is trimmed.
            return (i.Trim() == "1");
        }
    }
}
