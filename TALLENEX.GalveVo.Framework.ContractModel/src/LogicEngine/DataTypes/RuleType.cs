using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
	/// <summary>
	/// Determines Authorizable Rule Types
	/// </summary>
  [CLSCompliant(true)]
  public enum RuleType
  {
    /// <summary>
    /// Gaps at 4, 22, 28 and 33 are unassigned; keep explicit numbers because rule types are
    /// persisted and exchanged by value. MatchingRule and MatchRule, and ImportMatchingRule and
    /// ImportMatchRule, are separate values and must not be merged.
    /// </summary>
    Conditional = 0,
    StandAlone = 1,
    ForwardChain = 2,
    GetVariable = 3,
    SqlStoredProcedure = 5,
    SqlStatement = 6,
    ExternalAssembly = 7,
    /// <summary>
    /// This Rule will evaluate an sql expression e.g. @RuleParameter1 = @RuleParameter1
    /// </summary>
    Expression = 8,
    Internal = 9,
    Mapping = 10,
    Literal = 11,
    SetVariable = 12,
    InList = 13,
    ConditionalChain = 14,
    MatchingRule = 15,
    MatchRule = 16,
    CompositionRule = 17,
    IsMissing = 18,
    IsZero = 19,
    IsNegative = 20,
    IsStale = 21,
		Multiply = 23,
		Exception = 24,
		PreviousValue = 25,
		Divide = 26,
		Average = 27,
		VarianceCheck = 29,
		DeltaPreviousCheck = 30,
		IsLengthValid = 31,
    RuleEntry = 32,
    ImportMatchingRule = 34,
    ImportMatchRule = 35,
    BuiltIn = 36,
    NthPreviousValue = 37,
    /// <summary>
    /// Added for callers from 38 on; the gaps 4, 22, 28 and 33 stay unassigned. Attribute is the type the
    /// rules manager (022) lists as the conditional rules of an attribute, which the rule builder saves as
    /// Conditional, so it shares that value.
    /// </summary>
    Attribute = Conditional,
    /// <summary>
    /// The conditional rules the rule builder saves (ConditionalRule, as Conditional), whose conditions the analyser walks.
    /// </summary>
    AttributeConditions = Conditional,
    BusinessRule = 40,
    CompositionColumnRule = 41,
    CompositionTransformation = 42,
    Constant = 43,
    ConstantRule = 44,
    External = 45,
    FeedMappingTransformation = 46,
    Filter = 47,
    FrameworkCombine = 48,
    Function = 49,
    FunctionSection = 50,
    ImportTransformationRule = 51,
    InternalDynamicRule = 52,
    MatchingTransformation = 53,
    NamedRule = 54,
    Normal = 55,
    NumericRule = 56,
    ParameterRule = 57,
    Reference = 58,
    ScheduledLog = 59,
    Scheduling = 60,
    SignalRule = 61,
    Simple = 62,
    SingleValue = 63,
    StoredProcedureWithoutResultSet = 64,
    TransformationRule = 65,
    UserDefinedRule = 66,
    Validate = 67,
    Value = 68,
    /// <summary>
    /// A rule whose three children name its condition, true and false rules (the engine's ExecuteConditionalRule).
    /// </summary>
    ConditionalRule = 69
  }
}
