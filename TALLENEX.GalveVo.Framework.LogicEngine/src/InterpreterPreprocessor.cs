/*
 * Substitutes positional placeholders in a script with caller-supplied values, computing the
 * result once at construction and exposing it through PreProcessedExpr next to the untouched
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public class InterpreterPreprocessor
	{
		#region Public Properties

		public string Script
		{
			get;
			private set;
		}

		public IList<object> ReplacementStrings
		{
			get;
			private set;
		}

		public string PreProcessedExpr
		{
			get;
			private set;
		}

		#endregion
		#region Constructors

		public InterpreterPreprocessor(string script, IList<object> replacementStrings)
		{
			this.Script = script;
			this.ReplacementStrings = replacementStrings;
			// The substituted text is ready as soon as the object exists; calling
			// SetPreProcessedExpr again recomputes it from Script.
			this.SetPreProcessedExpr();
		}

		public void SetPreProcessedExpr()
		{
			this.PreProcessedExpr = this.Script;

			// If there are no replacement strings...
			if (this.ReplacementStrings == null || this.ReplacementStrings.Count == 0)
			{
				return; // then we don't have to do anything.
			}

			// Handle the replacements...
			//
			// The method needs to go from the largest reference index to the smallest
			// index - this prevents inadvertently replacing a larger reference that
			// contains a smaller index.
			//
			// Replacements use a "1" base index with a corresponding "%" symbol prefix.
			for (int i = this.ReplacementStrings.Count; i > 0; i--)
			{
				// With twelve values, %12 is replaced before %1, so it is never read as %1
				// followed by 2; a null value becomes an empty string, and a value containing a
				// lower placeholder is itself substituted later.
				this.PreProcessedExpr = this.PreProcessedExpr.Replace("%" + i.ToString(CultureInfo.InvariantCulture), Convert.ToString(this.ReplacementStrings[i - 1]));
			}
		}

		#endregion
	}
}
