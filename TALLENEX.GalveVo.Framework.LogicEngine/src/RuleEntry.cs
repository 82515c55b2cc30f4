/*
 * One node of a rule expression: text, value type, rule reference and nested parameter entries.
 * GetRulesInSet flattens the tree into RuleChild items in pre-order, and the package constructor
 * reads it back in that same order. ToString renders the expression as text. Analyse walks the
 * nested parameters to collect attribute and function names, following referenced rules through
 * LogicEngineAdmin.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class RuleEntry : ICloneable
    {
        public string Text { get; set; }

        /// <summary>
        /// Constructors set this field directly so that the Type setter does not clear Parameters.
        /// </summary>
        ParameterType type;
        
        public virtual ParameterType Type
        {
            get { return type; }
            set
            {
                // Assigning the same type keeps the parameters; a different type discards them
                // all.
                if (type == value)
                    return;
                type = value;
                Parameters.Clear();
            }
        }

        public bool ExecuteByRuleName { get; set; }

        public int RuleId { get; set; }

        public List<RuleEntry> Parameters { get; set; }

        /// <summary>
        /// An entry is empty when it is a rule by id with id 0, a rule by name with no text, or an
        /// attribute or database entry with no text. Any other type, such as Number, is never
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get { 
                return (
                            (Type == ParameterType.Rule && !ExecuteByRuleName && RuleId == 0) ||
                            (Type == ParameterType.Rule && ExecuteByRuleName && string.IsNullOrEmpty(Text)) ||
                            (Type == ParameterType.Attribute && string.IsNullOrEmpty(Text)) ||
                            (Type == ParameterType.DataBase && string.IsNullOrEmpty(Text))
                       );
            }

        }

        public RuleEntry(ParameterType type) : this()
        {
            this.type = type;
            ExecuteByRuleName = false;
        }

        public RuleEntry(ParameterType type, string text) : this(type)
        {
            Text = text;
        }

        public RuleEntry(ParameterType type, string text, bool executeByRuleName)
            : this(type, text)
        {
            ExecuteByRuleName = executeByRuleName;
        }

        /// <summary>
        /// Defaults to a Rule entry with empty text and no parameters.
        /// </summary>
        public RuleEntry()
        {
            Text = string.Empty;
            type = ParameterType.Rule;
            Parameters = new List<RuleEntry>();
        }

        /// <summary>
        /// Each entry writes its by-name flag, RuleId, Text (tagged with the entry's Type), its
        /// parameter count, and then each parameter recursively. A rule with two parameters that
        /// have none of their own gives 4 + 4 + 4 = 12 children.
        /// </summary>
        public List<IRuleChild> GetRulesInSet()
        {
            List<IRuleChild> ret = new List<IRuleChild>();
            ret.Add(new RuleChild(BoolOperations.BoolToInt(ExecuteByRuleName).ToString(), ParameterType.Number));
            ret.Add(new RuleChild(RuleId.ToString(), ParameterType.Number));
            ret.Add(new RuleChild(Text, Type));
            ret.Add(new RuleChild(Parameters.Count.ToString(), ParameterType.Number));
            foreach (var parameter in Parameters)
            {
                ret.AddRange(parameter.GetRulesInSet());
            }
            return ret;
        }

        public RuleEntry(RuleDeserializingPackage deserializngPackage)
        {
            Parameters = new List<RuleEntry>();
            ExecuteByRuleName = deserializngPackage.GetNextChildBool();
            RuleId = deserializngPackage.GetNextChildInt();
            Text = deserializngPackage.GetNextChildString();
            // The type comes from the child just read for Text. It is set before any parameters
            // are read, because the setter would clear parameters on a type change.
            Type = deserializngPackage.GetCurrentRuleChild().Type;
            int pcount = deserializngPackage.GetNextChildInt();
            Parameters = new List<RuleEntry>();
            for (int i = 0; i < pcount; i++)
            {
                Parameters.Add(new RuleEntry(deserializngPackage));
            }
        }

        /// <summary>
        /// Numbers are quoted and rules wrap their comma-separated parameters in parentheses. Rule
        /// "Add" with Number "1" and Attribute "x" traces "Add" to "Add(" to "Add('1'" to "Add('1',
        /// x" and gives "Add('1', x)".
        /// </summary>
        public override string ToString()
        {
            string ret = string.Empty;

            if (Type == ParameterType.Number)
                ret = string.Format("{0}{1}", ret, "'");

            ret = string.Format("{0}{1}", ret, Text);

            if (Type == ParameterType.Rule)
                ret = string.Format("{0}{1}", ret, "(");

            for (int i = 0; i < Parameters.Count; i++)
            {

                if(i > 0)
                    ret = string.Format("{0}{1}", ret, ", ");

                ret = string.Format("{0}{1}", ret, Parameters[i]);
            }

            if (Type == ParameterType.Rule)
                ret = string.Format("{0}{1}", ret, ")");

            if (Type == ParameterType.Number)
                ret = string.Format("{0}{1}", ret, "'");

            return ret;
        }

        /// <summary>
        /// Copies the scalar fields and builds the parameter list through CloneParameters.
        /// </summary>
        public object Clone()
        {
            RuleEntry ret = new RuleEntry
            {
                Parameters = Parameters.CloneParameters(),
                RuleId = RuleId,
                Text = Text,
                Type = Type,
                ExecuteByRuleName = ExecuteByRuleName

            };

            return ret;
        }

        /// <summary>
        /// Only the nested parameters are examined, not this entry's own text. The results are
        /// lists that can contain duplicates.
        /// </summary>
        public RuleContents Analyse(LogicEngineAdmin logicEngineAdmin, DDLService ddlService)
        {
           var theseRuleContents = new RuleContents();
           theseRuleContents.AttributeNames = new List<string>();
           theseRuleContents.FunctionNames = new List<string>();

            foreach (var parameter in Parameters)
            {
                if (parameter.Type == ParameterType.Rule)
                {
                    // A positive id names a stored rule, whose contents are analysed through
                    // LogicRuleAnalyser and merged in; an id that is not found adds nothing.
                    if (parameter.RuleId > 0)
                    {
                        var rule = logicEngineAdmin.GetRuleByMasterId(parameter.RuleId);

                        if (rule != null)
                        {
                            var parameterRuleContents = LogicRuleAnalyser.Analyse(logicEngineAdmin, rule, ddlService);
                            theseRuleContents.AttributeNames.AddRange(parameterRuleContents.AttributeNames);
                            theseRuleContents.FunctionNames.AddRange(parameterRuleContents.FunctionNames);
                        }
                    }
                    else
                    {
                        // A rule parameter without a positive id is recorded by its text as a
                        // function name.
                        theseRuleContents.FunctionNames.Add(parameter.Text);
                    }
                }

                //u attribute se pocita s jmenem, nikoliv label, takze rovnou pridame.
                if (parameter.Type == ParameterType.Attribute) 
                {
                    theseRuleContents.AttributeNames.Add(parameter.Text);
                }


                // This check runs for every parameter type, so an Attribute parameter can be added
                // a second time here.
                if (LogicRuleAnalyser.IsAttributeName(parameter.Type, parameter.Text, ddlService))
                {
                    theseRuleContents.AttributeNames.Add(parameter.Text);
                }

                // Recursing into each parameter's own parameters covers the whole tree below this
                // entry.
                var subContents = parameter.Analyse(logicEngineAdmin, ddlService);
                theseRuleContents.AttributeNames.AddRange(subContents.AttributeNames);
                theseRuleContents.FunctionNames.AddRange(subContents.FunctionNames);
            }
            return theseRuleContents;
        }
    }
}
