/*
 * Walks a logic rule and collects the names of the functions and attributes it references into one
 * RuleContents. Analyse branches on rule type: attribute-condition rules are rebuilt as a
 * ConditionalRule, and each condition, its true and false return entries and actions, and the
 * default return and actions are visited; other rules are visited through their RulesInSet
 * children. Stored or named sub-rules are fetched through LogicEngineAdmin and analysed
 * recursively, and AnalyseRuleEntry and AnalyseLimbActions call back into Analyse for them.
 * IsAttributeName checks dotted static text against the DDLService schema metadata. Names are
 * appended to shared lists, so repeats are kept rather than merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.TM.Framework.DDL;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Provides the analysis function for logic rules.
    /// </summary>
    public static class LogicRuleAnalyser
    {
        /// <summary>
        /// Analyses a logic rule returning any functions used by the rule
        /// </summary>
        /// <param name="logicEngineAdmin">The logicenginedmin object used to retrieve information about the rule.</param>
        /// <param name="logicRule">The rule to analyse</param>
        /// <param name="ddlService">The ddlService object that represents the metadata of entities and attributes.</param>
        /// <returns>The number and name of functions, attributes/properties</returns>
        public static RuleContents Analyse(
            LogicEngineAdmin logicEngineAdmin,
            LogicRule logicRule,
            DDLService ddlService)
        {
            // Both lists start empty, so callers can AddRange the result without null checks even
            // when nothing is found.
            var ruleContents = new RuleContents { AttributeNames = new List<string>(), FunctionNames = new List<string>() };            

            if (logicRule.RuleType == RuleType.AttributeConditions)
            {
                var conditionalRule = new ConditionalRule(logicRule);

                foreach (var condition in conditionalRule.Conditions)
                {
                    RuleContents subRuleContents;

                    // A positive RuleId marks a condition that points at a stored rule. Both that
                    // rule's recursive contents and the entry's own analysis are merged, so the
                    // entry's analysis is added directly here and the stored rule's contents at
                    // the merge below.
                    if (condition.ConditionRule.RuleId > 0)
                    {
                        // A missing master id adds nothing from the stored rule; the entry itself
                        // is still analysed.
                        var rule = logicEngineAdmin.GetRuleByMasterId(condition.ConditionRule.RuleId);
                        subRuleContents = rule != null
                            ? Analyse(logicEngineAdmin, rule, ddlService)
                            : new RuleContents { AttributeNames = new List<string>(), FunctionNames = new List<string>() };
                        var directRuleContents = condition.ConditionRule.Analyse(logicEngineAdmin, ddlService);
                        ruleContents.FunctionNames.AddRange(directRuleContents.FunctionNames);
                        ruleContents.AttributeNames.AddRange(directRuleContents.AttributeNames);
                    }
                    else
                    {
                        // With no stored rule, only the entry's own analysis is used. A Rule-type
                        // entry also records its text as a function name through subRuleContents,
                        // which is merged below.
                        subRuleContents = condition.ConditionRule.Analyse(logicEngineAdmin, ddlService);
                        if (condition.ConditionRule.Type == ParameterType.Rule)
                        {
                            subRuleContents.FunctionNames.Add(condition.ConditionRule.Text);
                        }
                    }

                    ruleContents.FunctionNames.AddRange(subRuleContents.FunctionNames);
                    ruleContents.AttributeNames.AddRange(subRuleContents.AttributeNames);                    

                    // The false limb is visited before the true limb; this order only affects the
                    // order of names in the lists.
                    AnalyseRuleEntry(ruleContents, condition.FalseReturnRule, logicEngineAdmin, ddlService);
                    AnalyseLimbActions(ruleContents, condition.FalseActions, logicEngineAdmin, ddlService);

                    AnalyseRuleEntry(ruleContents, condition.TrueReturnRule, logicEngineAdmin, ddlService);
                    AnalyseLimbActions(ruleContents, condition.TrueActions, logicEngineAdmin, ddlService);
                }

                // The default return entry and actions are analysed once, after all conditions, in
                // the same way as a condition limb.
                AnalyseRuleEntry(ruleContents, conditionalRule.DefaultReturnRule, logicEngineAdmin, ddlService);
                AnalyseLimbActions(ruleContents, conditionalRule.DefaultActions, logicEngineAdmin, ddlService);
            }
            else
            {
                // Each child is run through all three checks independently. A Rule child's name is
                // not added as a function here; it shows up only if the nested rule itself has the
                // Function subprocess, through the recursive call. A Rule child whose name is not
                // found adds nothing.
                foreach (RuleChild ruleChild in logicRule.RulesInSet)
                {
                    if (ruleChild.Type == ParameterType.Rule)
                    {
                        var nestedRule = logicEngineAdmin.GetRuleByName(ruleChild.Text);
                        if (nestedRule != null)
                        {
                            var nestedContents = Analyse(logicEngineAdmin, nestedRule, ddlService);

                            ruleContents.FunctionNames.AddRange(nestedContents.FunctionNames);
                            ruleContents.AttributeNames.AddRange(nestedContents.AttributeNames);
                        }
                    }

                    if (ruleChild.Type == ParameterType.ContextParameter)
                    {
                        ruleContents.AttributeNames.Add(ruleChild.Text);
                    }

                    // Property children always pass this check; Static children pass only when
                    // their text resolves to a known schema attribute.
                    if (IsAttributeName(ruleChild.Type, ruleChild.Text, ddlService))
                    {
                        ruleContents.AttributeNames.Add(ruleChild.Text);
                    }
                }

                //Expression rules have specific items to return.
                if (logicRule.RuleType == RuleType.Expression)
                {
                    // Expression rules also contribute names that ExpressionRule extracts itself,
                    // on top of what the children gave.
                    var expressionRule = new ExpressionRule(logicRule);
                    var directRuleContents = expressionRule.GetRuleContents();

                    ruleContents.AttributeNames.AddRange(directRuleContents.AttributeNames);
                    ruleContents.FunctionNames.AddRange(directRuleContents.FunctionNames);
                }
                // A rule in the Function subprocess lists its own name, so a parent that nests it
                // by name records it as a function. The early return gives the same result as
                // falling through.
                if (logicRule.SubProcess == "Function")
                {
                    ruleContents.FunctionNames.Add(logicRule.Name);
                    return ruleContents;
                }
            }

            return ruleContents;
        }

        internal static bool IsAttributeName(ParameterType type, string text, DDLService ddlService)
        {
            // Property entries count as attributes without any metadata lookup.
            if (type == ParameterType.Property) return true;

            if (type == ParameterType.Static)
            {
                // string as constants are split with dots as delimters
                var pottentialAttributeNameParts = text.Split('.');

                // check wether 3 or 4 parts
                if (pottentialAttributeNameParts.Length < 3 || pottentialAttributeNameParts.Length > 4)
                    return false;

                // check schema name
                if (ddlService.Schemas.FirstOrDefault(s => s.Name == pottentialAttributeNameParts[0]) == null)
                    return false;

                // check entity name
                var pottentialEntityName = pottentialAttributeNameParts.Length == 3
                                               ? pottentialAttributeNameParts[1]
                                               : pottentialAttributeNameParts[2];
                // The Schemas indexer is only reached after the FirstOrDefault check above has
                // found the schema. Example: "Sales.Order.Total" has 3 parts, so the schema is
                // Sales, the entity is Order and the attribute is Total. With 4 parts, parts [2]
                // and [3] are used instead, and part [1] is never checked.
                if (
                    ddlService.Schemas[pottentialAttributeNameParts[0]].Entities.FirstOrDefault(
                        e => e.Name == pottentialEntityName) == null)
                    return false;

                // check attribute name
                var pottentialAttributeName = pottentialAttributeNameParts.Length == 3
                                                  ? pottentialAttributeNameParts[2]
                                                  : pottentialAttributeNameParts[3];
                // Any unknown schema, entity or attribute name leads to false rather than an
                // exception.
                if (
                    ddlService.Schemas[pottentialAttributeNameParts[0]].Entities[pottentialEntityName].Attributes.
                        FirstOrDefault(a => a.Name == pottentialAttributeName) == null)
                    return false;

                // its an attribute name
                return true;
            }

            // Every other parameter type, including ContextParameter, is not treated as an
            // attribute here; callers add context parameters separately.
            return false;
        }

        /// <summary>
        /// Every parameter of every action in a limb is analysed as a rule entry, and the results
        /// are merged into the caller's lists.
        /// </summary>
        private static void AnalyseLimbActions(
            RuleContents ruleContents,
            List<ConditionRuleAction> limbActions,
            LogicEngineAdmin logicEngineAdmin, DDLService ddlService)
        {
            foreach (var action in limbActions)
            {
                foreach (var parameter in action.Parameters)
                {
                    AnalyseRuleEntry(ruleContents, parameter, logicEngineAdmin, ddlService);
                }
            }
        }

        /// <summary>
        /// Results are added straight into ruleContents. The Rule, ContextParameter and attribute
        /// checks are separate ifs, but no entry type satisfies more than one of them, so no entry
        /// is added twice.
        /// </summary>
        private static void AnalyseRuleEntry(
            RuleContents ruleContents,
            RuleEntry ruleEntry,
            LogicEngineAdmin logicEngineAdmin, DDLService ddlService)
        {
            if (ruleEntry.Type == ParameterType.Rule)
            {
                RuleContents entryAnalysis;
                // An embedded rule contributes the recursive contents of the stored rule it points
                // to, if found, as well as its own analysis. A rule named by text instead records
                // that text as a function name.
                if (ruleEntry.RuleId > 0) // Embedded rule
                {
                    var rule = logicEngineAdmin.GetRuleByMasterId(ruleEntry.RuleId);
                    if (rule != null)
                    {
                        var subRuleContents = Analyse(logicEngineAdmin, rule, ddlService);
                        ruleContents.FunctionNames.AddRange(subRuleContents.FunctionNames);
                        ruleContents.AttributeNames.AddRange(subRuleContents.AttributeNames);
                    }
                    entryAnalysis = ruleEntry.Analyse(logicEngineAdmin, ddlService);
                }
                else
                {
                    ruleContents.FunctionNames.Add(ruleEntry.Text);
                    entryAnalysis = ruleEntry.Analyse(logicEngineAdmin, ddlService);
                }

                ruleContents.AttributeNames.AddRange(entryAnalysis.AttributeNames);
                ruleContents.FunctionNames.AddRange(entryAnalysis.FunctionNames);
            }

            // Context parameters are listed as attributes by name, with no metadata check.
            if (ruleEntry.Type == ParameterType.ContextParameter)
            {
                ruleContents.AttributeNames.Add(ruleEntry.Text);
            }

            if (IsAttributeName(ruleEntry.Type, ruleEntry.Text, ddlService))
            {
                ruleContents.AttributeNames.Add(ruleEntry.Text);
            }
        }
    }
}
