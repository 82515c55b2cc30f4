/*
 * Wraps an expression-type LogicRule and exposes its fields as properties that read and write
 * straight through to the wrapped instance. It also scans the rule's script to list the attribute
 * and function names the script refers to. GetRuleContents builds a nested calculator for each
 * call. The calculator runs a Scanner over Script, dispatches on each token and collects the names
 * into a new RuleContents.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	using System;
	using System.Collections.Generic;
	using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;


	/// <summary>
	/// Wraps a LogicRule of type Expression
	/// </summary>
	public class ExpressionRule
	{
		private LogicRule baseRule;

		/// <summary>
		/// Constructs an ExpressionRule with a return type
		/// </summary>
		/// <param name="name"></param>
		/// <param name="resultType"></param>
		public ExpressionRule(string name, ResultType resultType)
		{
			this.baseRule = new LogicRule(name, resultType, RuleType.Expression, @"");
		}

		/// <summary>
		/// Constructs an ExpressionRule with a return type of number
		/// </summary>
		/// <param name="name"></param>
		public ExpressionRule(string name)
		{
			this.baseRule = new LogicRule(name, ResultType.Number, RuleType.Expression, @"");
		}
		
		/// <summary>
		/// Constructs an sExpressionRule from a LogicRule - used when generating the LE cache from database rules
		/// </summary>
		/// <param name="lr"></param>
		public ExpressionRule(LogicRule lr)
		{
			// The given LogicRule is kept by reference and not copied, so changes made through
			// this wrapper also show on the caller's rule.
			if (lr.RuleType != RuleType.Expression) throw new System.ArgumentException("ExpressionRule can only be constructed with a logic rule that has RuleType=Expression");
			this.baseRule = lr;
		}

		public string Script
		{
			get { return this.baseRule.Data; }
			set { this.baseRule.Data = value; }
		}

		public string Note
		{
			get { return this.baseRule.Note; }
			set { this.baseRule.Note = value; }
		}

		public string Process
		{
			get { return this.baseRule.Process; }
			set { this.baseRule.Process = value; }
		}

		public string SubProcess
		{
			get { return this.baseRule.SubProcess; }
			set { this.baseRule.SubProcess = value; }
		}

		public ResultType ResultType
		{
			get { return this.baseRule.ResultType; }
			set { this.baseRule.ResultType = value; }
		}

		public string Name
		{
			get { return this.baseRule.Name; }
		}

		public long Scope
		{
			// Gives a single-scope view over Scopes. Reading returns the first entry, or 0 when
			// the list is empty. Setting replaces the whole list, and 0 means no scope; e.g. Scope
			// = 7 leaves Scopes as [7], and Scope = 0 leaves it empty.
			get { return (this.Scopes.Count < 1) ? 0 : this.Scopes[0]; }
			set { this.Scopes.Clear(); if (value != 0) this.Scopes.Add(value); }
		}

		public List<long> Scopes
		{
			get { return this.BaseRule.Scopes; }
		}
		
		public LogicRule BaseRule
		{
			get { return this.baseRule; }
		}

		
		public List<IExpectedParameter> GetExpectedParameters
		{
			get { return this.baseRule.GetExpectedParameters(); }
		}
		public void SetExpectedParameters(List<IExpectedParameter> expectedParameters)
		{
			this.baseRule.SetExpectedParameters(expectedParameters);
		}

		public LogicRule AsLogicRule()
		{
			return this.baseRule;
		}

		public RuleContents GetRuleContents()
		{
			return new ExpressionRuleContentCalculator(this).GetRuleContents();
		}

		private class ExpressionRuleContentCalculator
		{
			private Scanner _scanner;
			private ExpressionRule _rule;
			private RuleContents _ruleContents;

			public ExpressionRuleContentCalculator(ExpressionRule expressionRule)
			{
				_rule = expressionRule;
			}

			public RuleContents GetRuleContents()
			{
				ParseScriptForAttributesAndRules();
				return _ruleContents;
			}

			private void ParseScriptForAttributesAndRules()
			{
				// Check Token Stream for Attribute / Rule
				_scanner = new Scanner(_rule.Script);
				_ruleContents = new RuleContents();
				_ruleContents.AttributeNames = new List<string>();
				_ruleContents.FunctionNames = new List<string>();

				// Tokens other than RULE, UNDERSCORE and ATTRIBUTE are skipped. The handlers may
				// consume the tokens that follow, and this switch then never sees them. Names are
				// appended as they are found, so a repeated name appears more than once.
				for (EToken token = _scanner.GetNextToken(); token != EToken.NONE; token = _scanner.GetNextToken())
				{
					switch (token)
					{
						case EToken.RULE:
							DealWithRuleDotRule();
							break;
						case EToken.UNDERSCORE:
							DealWithUnderscoreRule();
							break;
						case EToken.ATTRIBUTE:
							DealWithAttribute();
							break;
					}
				}
			}

			private void DealWithUnderscoreRule()
			{
				DealWithRule();
			}

			private void DealWithRuleDotRule()
			{
				// A RULE token must be followed by a DOT; otherwise the scan stops with an
				// InterpretationException that names the rule and the unexpected token text.
				EToken nextToken = _scanner.GetNextToken();
				if (nextToken != EToken.DOT)
				{
					throw new InterpretationException(String.Format("In Function {1}: Exected a '.' but got {0}", _scanner.TokenText,_rule.Name));
				}
				DealWithRule();
			}

			private void DealWithRule()
			{
				// Whatever token comes next is taken without a check, and its text is recorded as
				// the function name; e.g. the tokens RULE, DOT and then Total give "Total".
				_scanner.GetNextToken();
				string functionName = _scanner.TokenText;
				_ruleContents.FunctionNames.Add(functionName);
			}

			private void DealWithAttribute()
			{
				_ruleContents.AttributeNames.Add(_scanner.TokenText);
			}

		}

	}
}
