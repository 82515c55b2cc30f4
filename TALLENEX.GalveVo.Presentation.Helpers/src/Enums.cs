/*
 * Generic helpers that list an enum's members, either straight from its values or by parsing each
 * declared name back into a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public static class Enums
    {
	    public static IEnumerable<T> GetValues<T>()
	    {
		    return Enum.GetValues(typeof (T)).Cast<T>();
	    }

	    public static IEnumerable<T> GetNames<T>()
	    {
		    return Enum.GetNames(typeof (T)).Select(n => (T) Enum.Parse(typeof (T), n));
	    }
    }
}
