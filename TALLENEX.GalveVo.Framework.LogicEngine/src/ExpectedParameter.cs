/*
 * Describes one expected rule parameter and converts it to and from pipe-delimited text:
 * description, order, numeric result type and a 1/0 repeating flag, in the field order the parsing
 * constructor reads back.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public class ExpectedParameter: IExpectedParameter
	{
		public string Description { get; set; }
		public int Order { get; set; }
		public ResultType Type { get; set; }
		public bool IsRepeating { get; set; }

		/// <summary>
		/// The input needs at least four fields, and extra fields are ignored; e.g. "Qty|2|1|1"
		/// gives Order 2, Type cast from 1 and IsRepeating true.
		/// </summary>
		public ExpectedParameter(string parameterDef)
		{
// ReSharper disable PossibleNullReferenceException
			string[] items = parameterDef.Split('|');
// ReSharper restore PossibleNullReferenceException
			Description = items[0];
			Order = Convert.ToInt32(items[1]);
			Type = (ResultType)Convert.ToInt32(items[2]);
			IsRepeating = false;
			if (items[3] == "1")
			{
				IsRepeating = true;
			}
		}

		public ExpectedParameter(string description, int order, ResultType type, bool isRepeating)
		{
			Description = description;
			Order = order;
			Type = type;
			IsRepeating = isRepeating;
		}
		public string ToExpectedParameterString()
		{
			return String.Format(@"{0}|{1}|{2}|{3}", Description, Order, (int)Type, GetBoolStr(IsRepeating));
		}
		private static string GetBoolStr(bool value)
		{
			if (value) return @"1";
			return @"0";
				
		}
	}
}
