using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
  [CLSCompliant(true)]
  public enum ParameterType
  {
    /// <summary>
    /// Starts at 1, so 0 is not a valid parameter type.
    /// </summary>
    Static = 1,
    Rule = 2,
    Variable = 3,
    Attribute = 4,
    AttributeName = 5,
    /// <summary>
    /// Need a way to input a literal expression
    /// </summary>
    Expression = 6,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    Action = 7,
    AttributeDataXPath = 8,
    Boolean = 9,
    Calculated = 10,
    ContextParameter = 11,
    CoreFunction = 12,
    DataBase = 13,
    Entity = 14,
    FixedValue = 15,
    FreeText = 16,
    Html = 17,
    Input = 18,
    InputValue = 19,
    InputValueList = 20,
    Keyword = 21,
    LDM = 22,
    Literal = 23,
    Logic = 24,
    LogicAttributeSource = 25,
    LookupValue = 26,
    Number = 27,
    Parameter = 28,
    Property = 29,
    /// <summary>
    /// A reference to an attribute (a direct map's source attribute): the engine reads it as an Attribute.
    /// </summary>
    ReferenceAttribute = Attribute,
    Result = 31,
    RuleException = 32,
    RuleName = 33,
    RuleReference = 34,
    RuleValue = 35,
    /// <summary>
    /// A column that reads an attribute by its four-part name (the column picker's AttributeName entry): the
    /// composition loads it and takes its ldm type.
    /// </summary>
    SqlExpression = AttributeName,
    StaticValue = 37,
    SubRule = 38
  }
}
