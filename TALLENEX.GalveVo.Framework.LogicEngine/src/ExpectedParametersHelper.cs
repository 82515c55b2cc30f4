/*
 * Converts between multi-line text of pipe-delimited parameter definitions and a list of expected
 * parameters, one ExpectedParameter per line, and keeps both forms ordered by Order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public static class ExpectedParametersHelper
	{
		public static List<IExpectedParameter> GetExpectedParameters(string expectedParameterString)
		{
			List<IExpectedParameter> expectedParameters = new List<IExpectedParameter>();
			if (String.IsNullOrEmpty(expectedParameterString))
			{
				return expectedParameters;
			}
			char[] arraySplitOperator = { '\r', '\n' };
			// Splitting on CR and LF separately and removing empty entries makes \r\n line breaks,
			// \n line breaks and blank lines all give the same result.
			string[] expectedParamsString = expectedParameterString.Split(arraySplitOperator, StringSplitOptions.RemoveEmptyEntries);
			foreach (string expectedParamString in expectedParamsString)
			{
				expectedParameters.Add(new ExpectedParameter(expectedParamString));
			}
			SortByOrder(expectedParameters);
			return expectedParameters;
		}

		public static string GetExpectedParametersString(List<IExpectedParameter> expectedParameters)
		{
			string expectedParameterString = String.Empty;
			if (expectedParameters.Count == 0)
			{
				return expectedParameterString;
			}
			// The caller's list is sorted in place, so the caller also sees it reordered.
			SortByOrder(expectedParameters);
			expectedParameterString = expectedParameters[0].ToExpectedParameterString();
			for (int i = 1; i < expectedParameters.Count; i++ )
			{
				// Lines are joined with CRLF and no trailing newline, which GetExpectedParameters
				// splits apart again.
				expectedParameterString = String.Format("{0}\r\n{1}", expectedParameterString, expectedParameters[i].ToExpectedParameterString());
			}
			return expectedParameterString;
		}

		private static void SortByOrder(List<IExpectedParameter> expectedParameters)
		{
			expectedParameters.Sort((ep1, ep2) => ep1.Order.CompareTo(ep2.Order));
		}
	}
}
