/*
 * Holds a name/value pair and turns a pipe-separated string of name=value entries into a list of
 * such pairs.
 */
using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
	public class ExceptionAttributeValue
	{
		public ExceptionAttributeValue()
		{ }

		public ExceptionAttributeValue(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public string Value { get; set; }

		/// <summary>
		/// Null or empty input returns null, not an empty list. An entry is skipped unless it
		/// splits into exactly two parts, so "a=1|b|c=2=3" yields only a=1.
		/// </summary>
		public static List<ExceptionAttributeValue> GetListFromString(string exceptionAttributeValuesString)
		{
			if (string.IsNullOrEmpty(exceptionAttributeValuesString))
			{
				return null;
			}

			var result = new List<ExceptionAttributeValue>();
			var attributes = exceptionAttributeValuesString.Split('|');
			foreach (var a in attributes)
			{
				var attribute = a.Split('=');
				if (attribute.Length == 2)
				{
					result.Add(new ExceptionAttributeValue(attribute[0], attribute[1]));
				}
			}
			return result;
		}
	}
}
