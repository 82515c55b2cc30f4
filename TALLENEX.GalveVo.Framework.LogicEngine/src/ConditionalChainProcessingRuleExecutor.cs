namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	using System;
	using System.Collections.Generic;

	#region ConditionalChainProcessingRuleExecutor
	/// <summary>
	/// Encapsultates the processing necessary for Conditional Chain Processing 
	/// type rules.
	/// </summary>
	public class ConditionalChainProcessingRuleExecutor
	{
		private LogicRule Rule;
		private ConditionalRule conditionalRule;
		private ExecutionEngine Engine;
		private IList<Object> Parameters;

		/// <summary>
		/// Construct a new ConditionalChainProcessingRuleExecutor
		/// </summary>
		/// <param name="engine">The ExecutionEngine</param>
		/// <param name="rule">The conditional chain processing rule</param>
		/// <param name="parameters">The parameters passed to the conditional chain processing rule</param>
		/// <remarks>
		/// The LogicRule should be of type ConditionalChainProcessing.
		/// </remarks>
		public ConditionalChainProcessingRuleExecutor(ExecutionEngine engine, LogicRule rule, IList<Object> parameters)
		{
			this.Engine = engine;
			this.Rule = rule;
			this.Parameters = parameters;
		}

		/// <summary>
		/// Executes the rule
		/// </summary>
		/// <returns>A value used in another rule or an empty string if a conditional chain
		/// has been processed.</returns>
		public object Process()
		{
			// Convert the rule to a conditional rule
			conditionalRule = new ConditionalRule(Rule);

			// Process the conditions
			ConditionRuleReturn conditionRuleReturn = ProcessConditions();
			
			// If none of the conditions were evaluated then process
			// the default.
			if (!conditionRuleReturn.ConditionEvaluation)
			{
				// Reached both when no condition was in scope and true, and when the last in-scope
				// condition was false. Any value a false return rule produced is then replaced by
				// the default's result.
				conditionRuleReturn.ReturnValue = ProcessDefault();
			}

			// Clears the engine reference after processing, so a second call to Process on this
			// instance cannot reach the engine.
			CleanUp();
			return conditionRuleReturn.ReturnValue;
		}
		/// <summary>
		/// Evaluates each condition in turn, when a result of true is achieved then
		/// that conditions TrueActions are processed and the rule ends.
		/// </summary>
		/// <returns>
		/// A ConditionRuleReturn object
		/// </returns>
		private ConditionRuleReturn ProcessConditions()
		{
			ConditionRuleReturn conditionRuleReturn;
			foreach (ConditionRuleCondition condition in conditionalRule.Conditions)
			{
				// Conditions are tried in list order and the first one whose operator check passes
				// wins. A condition that evaluates false still runs its FalseActions before the
				// next one is tried.
				conditionRuleReturn = this.ProcessCondition(condition);
				if (conditionRuleReturn.ConditionEvaluation) return conditionRuleReturn;
			}
			// Only reached when no condition passed, so the caller falls through to the default.
			return new ConditionRuleReturn() { ReturnValue = null, ConditionEvaluation = false };
		}


		/// <summary>
		/// If the current data is in the condition's scope, evaluates the condition and processes
		/// its True Actions or False Actions, then executes the matching return rule if it has a value.
		/// </summary>
		/// <param name="condition">The ConditionRuleCondition item</param>
		/// <returns>A ConditionRuleReturn with the ConditionEvaluation set to true if the condition 
		/// evaluated to true, otherwise false</returns>
		private ConditionRuleReturn ProcessCondition(ConditionRuleCondition condition)
		{
			// An out-of-scope condition runs no actions and counts as not passed.
			if (IsCurrentDataInScope(condition.Scopes))
			{
				// Check if the condition has evaluated to true.
				if (EvaluateConditionWithConditionOperator(condition.ConditionRule, condition.ConditionOperator))
				{
					//Process the True Actions
					ProcessActions(condition.TrueActions);

					// If there is a true return rule then process it
					if (!condition.TrueReturnRule.IsEmpty)
					{
						return new ConditionRuleReturn() { ReturnValue = this.Engine.Execute(condition.TrueReturnRule), ConditionEvaluation = true };
					}
					else
					{
						return new ConditionRuleReturn() { ReturnValue = null, ConditionEvaluation = true };
					}
				}
				else // The condition rule has evaluated to false
				{
					//Process the False Actions
					ProcessActions(condition.FalseActions);

					// return the ReturnRule to be concatenated into the script
					if (!condition.FalseReturnRule.IsEmpty)
					{
						// ConditionEvaluation stays false here, so the chain carries on to the
						// next condition and this value is discarded.
						return new ConditionRuleReturn() { ReturnValue = this.Engine.Execute(condition.FalseReturnRule), ConditionEvaluation = false };
					}
				}
			}
			return new ConditionRuleReturn() { ReturnValue = null, ConditionEvaluation = false };
		}

		/// <summary>
		/// Evaluates the condition and applies the condition operator to it
		/// </summary>
		/// <param name="conditionRule"></param>
		/// <param name="conditionOperator"></param>
		/// <returns></returns>
		public bool EvaluateConditionWithConditionOperator(RuleEntry conditionRule, ConditionOperator conditionOperator)
		{
			
			// The condition rule must return a bool; any other result makes this cast throw.
			return EvaluateWithConditionOperator((bool)this.Engine.Execute(conditionRule), conditionOperator);
		}

		/// <summary>
		/// Uses the operator to evaluate the condition result.
		/// </summary>
		/// <param name="conditionResult"></param>
		/// <param name="conditionOperator"></param>
		/// <returns></returns>
		public bool EvaluateWithConditionOperator(bool conditionResult, ConditionOperator conditionOperator)
		{
			// IsTrue passes on a true result and IsFalse passes on a false one. Any other operator
			// value never passes.
			if ((ConditionOperator.IsTrue == conditionOperator && conditionResult != false) || (ConditionOperator.IsFalse == conditionOperator && conditionResult == false)) return true;
			return false;
		}
		/// <summary>
		/// Process an collection of action rules
		/// </summary>
		/// <param name="actions"></param>
		private void ProcessActions(ICollection<ConditionRuleAction> actions)
		{
			foreach (ConditionRuleAction action in actions)
			{
				this.Engine.Execute(action);
			}
		}


		/// <summary>
		/// Process the Default Action and Default Return rule for the predicate
		/// </summary>
		/// <returns></returns>
		private object ProcessDefault()
		{
			// Process the default rule actions
			this.ProcessActions(conditionalRule.DefaultActions);

			// Process the default return rule
			return this.Engine.Execute(conditionalRule.DefaultReturnRule);

		}

		/// <summary>
		/// Do any clean up.
		/// </summary>
		private void CleanUp() 
		{
			// N.B Do not dispose of Engine since this is injected
			// and will be passed into other rules!
			this.Engine = null;
		}

		/// <summary>
		/// An empty or null list on either side counts as in scope. Otherwise one shared tag is
		/// enough, e.g. {3,7} against current {7} is in scope.
		/// </summary>
		public bool IsCurrentDataInScope(List<long> scopeTags)
		{
			if (scopeTags == null || scopeTags.Count == 0)
			{
				return true;
			}
			List<long> currentTags = Engine.GetCurrentScopeTags();
			if (currentTags == null || currentTags.Count == 0)
			{
				return true;
			}
			foreach (long tag in scopeTags)
			{
				if (currentTags.Contains(tag)) return true;
			}
			return false;
		}
	}
	#endregion
}
