/*
 * Represents a rule whose result is a fixed literal, converted to the rule's declared result type
 * each time it is executed.
 */
using System;
using System.Collections.Generic;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public class LiteralRule : LogicRule
	{
		public LiteralRule(string literalValue, ResultType resultType, List<string> keywords, bool enabled, int priority)
			: this(0, 0, literalValue, literalValue, resultType, "Internal", string.Empty, literalValue, keywords, enabled, priority) { }
		public LiteralRule(int ruleVersionId, int ruleId, string name, string literalValue, ResultType resultType, string process, string subProcess, string note, List<string> keywords, bool enabled, int priority)
			: base(ruleVersionId, ruleId, name, resultType, RuleType.Literal, new List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.IRuleChild>(), null, process, subProcess, false, literalValue, note, keywords, enabled, priority)
		{
		}

		#region Base Rule Overrides
		public override object Execute(IList<object> parameters)
		{
			switch (ResultType)
			{
				case ResultType.Text:
				case ResultType.String:
					return this.Data.ToString();
				case ResultType.Number:
					// Numbers parse with invariant culture, so "3.5" yields 3.5m regardless of
					// machine settings, while dates below use the current culture.
					return Decimal.Parse(this.Data, System.Globalization.CultureInfo.InvariantCulture);
				case ResultType.Date:
					return DateTime.Parse(this.Data);
				default:
					// Parameters are ignored; any other result type throws.
					throw new InvalidOperationException("Invalid result type.");
			}
		}
		#endregion
	}
}
