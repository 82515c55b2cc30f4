/*
 * A rule the logic engine runs: ids and version, rule and result types, its data, parameters,
 * child rules, keywords, sources and scopes. Execute takes a positional list of untyped arguments
 * and returns an untyped result. Expected parameters are read and replaced through a method pair
 * rather than a property, and Enabled has no setter, so it only changes through SetEnabled.
 */
using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
  public interface ILogicRule
  {
		int RuleVersionId { get; set; }
    int RuleId { get; set; }
    string Name { get; }
    RuleType RuleType { get; set; }
    ResultType ResultType { get; set; }
    Boolean InvertResult { get; set; }
    string Data { get; set; }
    List<ILogicParameter> Parameters { get; }
    String Note { get; set; }
    String Process { get; set; }
    String SubProcess { get; set; }
    List<IRuleChild> RulesInSet { get; set; }
    List<String> Keywords { get; }
    List<String> InternalKeywords { get; }
    bool Enabled { get; }
    int Priority { get; set; }
		List<string> Sources { get; }
		List<long> Scopes {get;} 
		int ExpectedParameterCount { get; }
		string Label { get; set; }
		string ExpectedParameterString { get; set; }

    Object Execute(IList<Object> parameters);
    List<IExpectedParameter> GetExpectedParameters();
    void SetExpectedParameters(List<IExpectedParameter> expectedParameters);
    void SetEnabled(bool value);
  }
}
