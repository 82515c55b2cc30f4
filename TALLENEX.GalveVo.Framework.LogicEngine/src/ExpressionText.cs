/*
 * Builds an expression string piece by piece. Booleans are written in lower case, and pieces are
 * separated by a single space except at the start or after a double quote.
 */
using System.Diagnostics;
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	[DebuggerDisplay("text = {text}")]
	public class ExpressionText
	{
		public string text = string.Empty;

		public void AddToExpression(object expr) 
		{
			object doubleQuote = @"""";
			if (expr is bool)
			{
				expr = expr.ToString().ToLower();
			}
			if (this.text == string.Empty)
			{
				this.text += expr;
			}
			else if (this.text.Substring(this.text.Length-1,1) == (string)doubleQuote)
			{
				this.text += expr;
			}
			else if (expr == doubleQuote)
			{
				this.text += expr;
			}
			else
			{
				this.text += " " + expr;
			}
		}

		public void AddToExpression(object expr, ContractModel.LogicEngine.DataTypes.ResultType resultType) 
		{
			object doubleQuote = @"""";
			if (expr is bool)
			{
				expr = expr.ToString().ToLower();
			}
			// A String result type is always wrapped in quotes and appended with no leading space;
			// e.g. text x plus abc gives x"abc".
			if (resultType == ContractModel.LogicEngine.DataTypes.ResultType.String)
			{
				this.text += string.Format(@"""{0}""", expr);
			}
			else if (this.text == string.Empty)
			{
				this.text += expr;
			}
			else if (this.text.Substring(this.text.Length-1,1) == (string)doubleQuote)
			{
				this.text += expr;
			}
			else if (expr == doubleQuote)
			{
				this.text += expr;
			}
			else
			{
				this.text += " " + expr;
			}
		}

		public string ExprText
		{
			get { return this.text; }
		}
	}
}
