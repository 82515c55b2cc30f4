/*
 * Holds a rule's definition: ids, name and label, result and rule types, process, child rules,
 * parameters, keywords, scopes and expected-parameter text. The shorter constructors all chain
 * into the full one, which replaces null lists with empty ones. The copy constructor builds new
 * lists. Execute returns null here and is overridden by concrete rules such as AddRule and
 * ConcatenationRule.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class LogicRule : ILogicRule
    {
        /// <summary>
        /// This is the process name used by built-in rules such as AddRule.
        /// </summary>
        protected internal const string InternalProcessName = "Internal";
        /// <summary>
        /// This version id is used by constructors that do not take one.
        /// </summary>
        private const int NewRuleVersionId = -1;
        /// <summary>
        /// Backing field for Label; an empty value falls back to Name.
        /// </summary>
        private string _label;
        /// <summary>
        /// Null child or parameter lists become empty lists. Keywords are copied into a new list,
        /// so later changes to the caller's list do not reach this rule. InternalKeywords, Sources
        /// and Scopes always start empty, and ExpectedParameterString and Label are left unset.
        /// </summary>
        public LogicRule(int ruleVersionId, int ruleId, string ruleName, ResultType resultType, RuleType ruleType, List<IRuleChild> childRules, List<ILogicParameter> parameters, string process, string subProcess, bool notResult, string data, string note, List<string> keywords, bool enabled, int priority)
        {
            RuleVersionId = ruleVersionId;
            RuleId = ruleId;
            Name = ruleName;
            ResultType = resultType;
            RuleType = ruleType;
            Process = process;
            SubProcess = subProcess;
            InvertResult = notResult;
            // The child list is kept by reference, not copied.
            RulesInSet = childRules;
            if(RulesInSet == null)
            {
                RulesInSet = new List<IRuleChild>();
            }
            Data = data;
            Note = note;
            Enabled = enabled;
            Priority = priority;
            
            if (parameters != null)
            {
                Parameters = parameters;
            }
            else
            {
                Parameters = new List<ILogicParameter>();
            }
            Keywords = new List<string>();
            if(keywords != null)
            {
                foreach (var keyword in keywords)
                {
                    Keywords.Add(keyword);
                }
            }
            InternalKeywords = new List<string>();
            Sources = new List<string>();
            Scopes = new List<long>();
        }
        /// <summary>
        /// Uses NewRuleVersionId (-1) as the version id.
        /// </summary>
        public LogicRule(int ruleId, string ruleName, ResultType resultType, RuleType ruleType, List<IRuleChild> childRules, List<ILogicParameter> parameters, string process, string subProcess, bool notResult, string data, string note, List<string> keywords, bool enabled, int priority) : this(NewRuleVersionId, ruleId, ruleName, resultType, ruleType, childRules, parameters, process, subProcess, notResult, data, note, keywords, enabled, priority)
        {

        }
        /// <summary>
        /// Starts with a new, empty child list.
        /// </summary>
        public LogicRule(int ruleId, string ruleName, ResultType resultType, RuleType ruleType, List<ILogicParameter> parameters, string process, string subProcess, bool notResult, string data, string note, List<string> keywords, bool enabled, int priority) : this(ruleId, ruleName, resultType, ruleType, new List<IRuleChild>(), parameters, process, subProcess, notResult, data, note, keywords, enabled, priority)
        {

        }

        /// <summary>
        /// Sets rule id 0, empty subprocess, data and note, no keywords, enabled, and priority 0.
        /// </summary>
        public LogicRule(string ruleName, ResultType resultType, RuleType ruleType, string process) : this(0, ruleName, resultType, ruleType, new List<IRuleChild>(), new List<ILogicParameter>(), process, "", false, "", "", null, true, 0)
        {
        }


        /// <summary>
        /// Every list is new, but RuleChild items are shared by reference while parameters are
        /// rebuilt as new LogicParameter objects. The foreach casts mean a child that is not a
        /// RuleChild, or a parameter that is not a LogicParameter, throws InvalidCastException.
        /// </summary>
        public LogicRule(LogicRule other)
        {
            RuleVersionId = other.RuleVersionId;
            RuleId = other.RuleId;
            Name = other.Name;
            // Label returns Name when its own value is empty, so the copy stores that resolved
            // text.
            Label = other.Label;
            ResultType = other.ResultType;
            RuleType = other.RuleType;
            Process = other.Process;
            SubProcess = other.SubProcess;
            InvertResult = other.InvertResult;
            RulesInSet = new List<IRuleChild>();
            foreach (RuleChild ruleInSet in other.RulesInSet)
            {
                RulesInSet.Add(ruleInSet);
            }
            Data = other.Data;
            Note = other.Note;
            Enabled = other.Enabled;
            Priority = other.Priority;
            Parameters = new List<ILogicParameter>();
            foreach (LogicParameter parameter in other.Parameters)
            {
                Parameters.Add(new LogicParameter(parameter.Data, parameter.DataType, parameter.ParameterType));
            }
            Keywords = new List<string>();
            foreach (var keyword in other.Keywords)
            {
                Keywords.Add(keyword);
            }
            InternalKeywords = new List<string>(other.InternalKeywords);
            Sources = new List<string>(other.Sources);
            ExpectedParameterString = other.ExpectedParameterString;
            Scopes = new List<long>();
            foreach (var scope in other.Scopes)
            {
                Scopes.Add(scope);
            }
        }

        public int RuleVersionId { get; set; }
        public int RuleId { get; set; }
        /// <summary>
        /// The name can be set only through a constructor.
        /// </summary>
        public string Name { get; private set; }
        
        
        public RuleType RuleType { get; set; }
        public ResultType ResultType { get; set; }
        public bool InvertResult { get; set; }
        public string Data { get; set; } 
        public List<ILogicParameter> Parameters { get; private set; }
        public string Note { get; set; }
        public string Process { get; set; }
        public string SubProcess { get; set; }
        public List<IRuleChild> RulesInSet { get; set; }
        public List<string> Keywords { get; private set; }
        public List<string> InternalKeywords { get; private set; }
        public bool Enabled { get; private set; }
        public int Priority { get; set; }
        
        public List<string> Sources { get; private set; }
        public List<long> Scopes { get; internal set; }

        /// <summary>
        /// Parses ExpectedParameterString again on every read.
        /// </summary>
        public int ExpectedParameterCount
        {
            get { return GetExpectedParameters().Count; }
        }

        public string Label
        {
            get
            {
                if (string.IsNullOrEmpty(_label))
                    return Name;

                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public string ExpectedParameterString { get; set; }
        
        /// <summary>
        /// The base rule returns null; concrete rules override this to compute their result.
        /// </summary>
        public virtual object Execute(IList<object> parameters)
        {
            return null;
        }

        /// <summary>
        /// Parses from the stored string, which SetExpectedParameters builds, so the two round-trip
        /// through ExpectedParametersHelper.
        /// </summary>
        public List<IExpectedParameter> GetExpectedParameters()
        {
            return ExpectedParametersHelper.GetExpectedParameters(ExpectedParameterString);
        }

        public void SetExpectedParameters(List<IExpectedParameter> expectedParameters)
        {
            ExpectedParameterString = ExpectedParametersHelper.GetExpectedParametersString(expectedParameters);
        }

        /// <summary>
        /// Enabled has a private setter, so after construction this method is the only way to
        /// change it.
        /// </summary>
        public void SetEnabled(bool value)
        {
            Enabled = value;
        }


    }
}
