/*
 * Gives a web UI static access to logic rules. Rules are read through LogicEngineAdmin, using a
 * connection string fetched once per process, and copied into RuleList rows that carry ids,
 * labels, a short name and a parameter count. Composition columns and function parameters are
 * edited on objects kept in SessionCommon. GetCVColumns, UpdateCVColumn and the function-parameter
 * methods load the object on first use and reuse the session copy after that. AddNewCVColumn and
 * DeleteCVColumn do nothing until a composition rule is in session, so a load must come first.
 * Context and keyword groupings come from RulesManagerService and are cached under fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;

using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Service.Import.LogicRules;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.RulesManagement;

namespace TALLENEX.GalveVo.UI
{
    public class Rules
    {
        /// <summary>
        /// Read once when the type is first used; every LogicEngineAdmin created in this class gets
        /// this same string.
        /// </summary>
        private static readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// Passed as the third argument to AddItemToCache when the context and keyword lists are
        /// stored, so both cache entries are registered against this one key.
        /// </summary>
        public const string RulesDependencyCacheKey = "RulesDependencyCacheKey";
        /// <summary>
        /// Cache key under which GetContextList stores the sorted Context groupings.
        /// </summary>
        public const string ContextListKey = "ContextListKey";
        /// <summary>
        /// Cache key under which GetKeywordList stores the sorted Keyword groupings.
        /// </summary>
        public const string KeywordListKey = "KeywordListKey";

		/// <summary>
        /// This method returns the list of Condition Opertators
		/// </summary>
        public static Dictionary<int, string> GetConditionOperators()
        {
           
            // A new admin object is built on each call, so nothing is kept between calls.
            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
            return mgr.GetConditionOperators(); //fetch condition operators


        }

        #region Composition methods
        /// <summary>
        /// This method returns the list of CV Columns
		/// </summary>
        public static List<SimpleRuleListParent> GetCVColumns(int compID)
        {

            List<SimpleRuleListParent> rules = new List<SimpleRuleListParent>();
            CompositionRule crule;

            // Once a composition rule is in session it is returned as is, whatever compID is
            // passed; compID is then used only for loading and for ParentId.
            if (SessionCommon.CompositionRule == null)
            {
                CompositionRuleManager mgr = new CompositionRuleManager();
                crule = mgr.GetCompositionRule(compID);
                SessionCommon.CompositionRule = crule;
            }
            else
            {
                crule = SessionCommon.CompositionRule;
            }

            foreach (CompositionRuleColumn col in crule.Columns)
            {
                SimpleRuleListParent rl = new SimpleRuleListParent();

                // RuleId and RuleOrder both take the column's order number, so a row's id is its
                // position; DeleteCVColumn and UpdateCVColumn take these same numbers back.
                rl.RuleId = col.ColumnOrder;
                rl.ParentId = compID;
                rl.RuleName = col.Name;
                rl.RuleLabel = col.Name;
                rl.RuleOrder = col.ColumnOrder;
                rl.IsPartOfRecordName = col.IsPartOfRecordName;

                rules.Add(rl);
            }

            return rules;
        }

        /// <summary>
        /// Adds an unsaved column to the session composition rule; with no rule in session the call
        /// does nothing.
        /// </summary>
        public static void AddNewCVColumn(string ruleLabel, int RuleOrder)
        {
            CompositionRuleManager mgr = new CompositionRuleManager();

            if (SessionCommon.CompositionRule != null)
            {
                CompositionRule crule = SessionCommon.CompositionRule;

                Entity compEnt;
                compEnt = mgr.GetCompositionEntity(crule);

                AttributeCollection imAtt;
                imAtt = compEnt.Attributes;

                CompositionRuleColumn comCol = new CompositionRuleColumn();

                comCol.ColumnOrder = RuleOrder;

                comCol.Name = ruleLabel;
                // The attribute name is worked out from the label against the rule's current
                // columns before the new column is added to them.
                comCol.CompositionAttributeName = mgr.GetUniqueAttributeName(ruleLabel, 0,  crule);

                // Appended to the end of the list whatever RuleOrder says; ResyncColumns sorts by
                // ColumnOrder and renumbers afterwards.
                crule.Columns.Add(comCol);
            }
        }

        /// <summary>
        /// Removes columns from the session composition rule by their order numbers; each id goes
        /// through Convert.ToInt32, so boxed numbers and numeric strings both match.
        /// </summary>
        public static void DeleteCVColumn(List<object> RuleOrders)
        {
            CompositionRuleManager mgr = new CompositionRuleManager();

            if (SessionCommon.CompositionRule != null)
            {
                CompositionRule crule = SessionCommon.CompositionRule;

                foreach (object id in RuleOrders)
                {
                    // An id that matches no column gives null from Find, and removing null takes
                    // nothing out. The remaining orders keep their gaps until ResyncColumns runs.
                    CompositionRuleColumn ruleCol = crule.Columns.Find(col => (col.ColumnOrder == Convert.ToInt32(id)));
                    crule.Columns.Remove(ruleCol);
                }
            }
        }

        /// <summary>
        /// Method to correct CV Columns order numbers after deleting CV Column by some order number.
        /// </summary>
        public static List<CompositionRuleColumn> ResyncColumns(CompositionRule comprule)
        {
            // The list is comprule.Columns itself, so the sort and renumbering change the rule in
            // place, and the returned list is that same object.
            List<CompositionRuleColumn> compRuleColumnList = comprule.Columns;
            compRuleColumnList.Sort(delegate(CompositionRuleColumn x, CompositionRuleColumn y) { return x.ColumnOrder.CompareTo(y.ColumnOrder); });
            int countColumns = compRuleColumnList.Count;
            for (int i = 0; i < countColumns; i++)
            {             
                // Orders become 1..n in sorted order; for example, orders 1,2,4,5 left after
                // deleting 3 become 1,2,3,4.
                compRuleColumnList[i].ColumnOrder = i + 1;
                // Placeholder names follow the new position, so a column named "New Col:4" that
                // moves to position 3 is renamed "New Col:3"; other names are kept.
                if (compRuleColumnList[i].Name.Contains("New Col:"))
                {
                    compRuleColumnList[i].Name = "New Col:" + compRuleColumnList[i].ColumnOrder.ToString();
                }
            }
            return compRuleColumnList;
        }

        /// <summary>
        /// Renames a column of the composition rule, loading the rule into session if none is
        /// there.
        /// </summary>
        public static void UpdateCVColumn(int compRuleID, string RuleLabel, int RuleOrder)
        {
            CompositionRuleManager mgr = new CompositionRuleManager();
            CompositionRule crule;

            if (SessionCommon.CompositionRule != null)
            {
                crule = SessionCommon.CompositionRule;
            }
            else
            {
                crule = mgr.GetCompositionRule(compRuleID);
                SessionCommon.CompositionRule = crule;
            }

            // The column is found by list index RuleOrder - 1, which matches its order only while
            // the list is sorted and numbered 1..n, as ResyncColumns leaves it; RuleOrder 3 means
            // index 2, and an order past the end throws.
            crule.Columns[RuleOrder - 1].ColumnOrder = RuleOrder;

            crule.Columns[RuleOrder - 1].Name = RuleLabel;
        }

        #endregion

        #region Matching Rule Methods
        /// <summary>
        /// Fetches the rules filed under the fixed process "Acquisition" and subprocess "Feed
        /// Mapping".
        /// </summary>
        public static List<LogicRule> GetMappingRules()
        {
            List<LogicRule> rules;
            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
            rules = mgr.GetRules("Acquisition", "Feed Mapping");
            return rules;
        }

        public static string GetScopeById(int scopeId)
        {
            // scopeId is not read; every id gives this same fixed text.
            return "<..All Records..>";
        }

        public static List<RuleList> GetRules(string Process, string SubProcess, string Name, string Id, string Scope, string Tags)
        {

            // A null process returns null, while a process not handled below returns an empty
            // list.
            if (Process == null)
            {
                return null;
            }
            List<RuleList> rules = new List<RuleList>();
            List<LogicRule> Lrules;

            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);

            switch (Process)
            {
                case "Delivery":

                    // "Delivery" only yields rows for the "Composition" subprocess; any other
                    // subprocess leaves the list empty.
                    if (SubProcess == "Composition")
                    {
                        Lrules = mgr.GetRulesByType(Process, SubProcess, RuleType.CompositionRule);

                        foreach (LogicRule rule in Lrules)
                        {
                            // Each base rule is wrapped as a composition rule, and the row's ids
                            // come from the wrapper's AlternateId rather than a RuleId.
                            CompositionRule erule = new CompositionRule(rule);

                            RuleList rl = new RuleList();
                            rl.RuleId = erule.AlternateId;
                            rl.strRuleId = erule.AlternateId.ToString();
                            rl.RuleName = erule.CompositionName;
                            rl.RuleLabel = erule.BaseRule.Label;
                            rl.RuleDesc = erule.Notes;
                            rl.CreateBy = erule.CreatedBy;
                            rl.CreateDate = erule.CreatedDate;
                            rl.RuleTags = erule.Keywords.ToString();
                            rl.ruleParams = rule.GetExpectedParameters();

                            rules.Add(rl);
                        }
                    }
                    break;

                case "Matching":

                    // Here the subprocess is passed straight to the lookup, with no check on its
                    // value.
                    Lrules = mgr.GetRulesByType(Process, SubProcess, RuleType.MatchingRule);

                    foreach (LogicRule rule in Lrules)
                    {
                        TALLENEX.GalveVo.Service.Matching.MatchingRule erule = new TALLENEX.GalveVo.Service.Matching.MatchingRule(rule);

                        RuleList rl = new RuleList();
                        rl.RuleId = erule.AlternateId;
                        rl.strRuleId = erule.AlternateId.ToString();
                        rl.RuleName = erule.Name;
                        rl.RuleLabel = erule.BaseRule.Label;
                        rl.RuleDesc = erule.Note;
                        rl.RuleTags = erule.Keywords.ToString();
                        rl.ruleParams = rule.GetExpectedParameters();

                        rules.Add(rl);
                    }
                    break;
                case "ImportMatching":

                    Lrules = mgr.GetRulesByType(Process, SubProcess, RuleType.ImportMatchingRule);

                    foreach (LogicRule rule in Lrules)
                    {
                        TALLENEX.GalveVo.Service.Import.LogicRules.ImportMatchingRule erule =
                            new TALLENEX.GalveVo.Service.Import.LogicRules.ImportMatchingRule(rule);

                        RuleList rl = new RuleList();
                        rl.RuleId = erule.AlternateId;
                        rl.strRuleId = erule.AlternateId.ToString();
                        rl.RuleName = erule.Name;
                        rl.RuleLabel = erule.BaseRule.Label;
                        rl.RuleDesc = erule.Note;
                        rl.RuleTags = erule.Keywords.ToString();
                        rl.ruleParams = rule.GetExpectedParameters();

                        rules.Add(rl);
                    }

                    break;
                default:
                    break;
            }

            // Rows from whichever branch ran are ordered by RuleId ascending; an empty list sorts
            // to itself.
            rules.Sort(delegate(RuleList x, RuleList y) { return x.RuleId.CompareTo(y.RuleId); });

            return rules;
        }

        #endregion

        #region Generic Methods

        /// <summary>
        /// The rule type name is parsed ignoring case, so "matchingrule" gives
        /// RuleType.MatchingRule; a name that is not in the enum makes Enum.Parse throw
        /// ArgumentException.
        /// </summary>
        public static List<RuleList> GetRulesByType(string process, string subprocess, string ruletype)
        {
            List<RuleList> rules = new List<RuleList>();

            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
            List<LogicRule> Lrules = mgr.GetRulesByType(process, subprocess, (RuleType)Enum.Parse(typeof(RuleType), ruletype, true));

            foreach (LogicRule rule in Lrules)
            {
                RuleList rl = new RuleList();
                // Unlike GetRules, rows here use the base rule's own RuleId.
                rl.RuleId = rule.RuleId;
                rl.strRuleId = rule.RuleId.ToString();
                rl.RuleName = rule.Name;
                rl.RuleLabel = rule.Label;
                // The short name is the text before the first '-': "Trim-Left" gives "Trim", and a
                // name without '-' is kept whole.
                string[] isCleanName = rule.Name.ToString().Split('-');
                rl.RuleCleanName = isCleanName[0];
                rl.RuleType = (int)rule.RuleType;
                rl.RuleDesc = rule.Note;
                // ParameterCount holds the number of expected parameters, but becomes -1 if any of
                // them repeats. With three parameters of which the second repeats, the count ends
                // at -1.
                rl.ParameterCount = rule.GetExpectedParameters().Count;
                for (int i = 0; i < rule.GetExpectedParameters().Count; i++)
                {
                    if (rule.GetExpectedParameters()[i].IsRepeating)
                    {
                        rl.ParameterCount = -1;
                    }
                }

                rl.ruleParams = rule.GetExpectedParameters();
                rules.Add(rl);

            }

            if (rules.Count > 0)
            {
                rules.Sort(delegate(RuleList a, RuleList b) { return a.RuleId.CompareTo(b.RuleId); });
            }
            return rules;
        }

        /// <summary>
        /// Same rows as the overload above, but filtered to one name and id.
        /// </summary>
        public static List<RuleList> GetRulesByType(string process, string subprocess, string ruletype, string name, int id)
        {
            List<RuleList> rules = new List<RuleList>();

            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);

            List<LogicRule> Lrules = mgr.GetRulesByType(process, subprocess, (RuleType)Enum.Parse(typeof(RuleType), ruletype, true));

            foreach (LogicRule rule in Lrules)
            {
                // Only the rule of the given name and id is listed.
                if (rule.Name != name || rule.RuleId != id)
                {
                    continue;
                }
                RuleList rl = new RuleList();
                rl.RuleId = rule.RuleId;
                rl.strRuleId = rule.RuleId.ToString();
                rl.RuleName = rule.Name;
                rl.RuleLabel = rule.Label;
                string[] isCleanName = rule.Name.ToString().Split('-');
                rl.RuleCleanName = isCleanName[0];
                rl.RuleType = (int)rule.RuleType;
                rl.RuleDesc = rule.Note;
                rl.ParameterCount = rule.GetExpectedParameters().Count;
                for (int i = 0; i < rule.GetExpectedParameters().Count; i++)
                {
                    if (rule.GetExpectedParameters()[i].IsRepeating)
                    {
                        rl.ParameterCount = -1;
                    }
                }


                rl.ruleParams = rule.GetExpectedParameters();
                rules.Add(rl);

            }

            if (rules.Count > 0)
            {
                rules.Sort(delegate(RuleList a, RuleList b) { return a.RuleId.CompareTo(b.RuleId); });
            }
            return rules;
        }

        /// <summary>
        /// Turns the flag into the "1"/"0" field used in the pipe-delimited parameter definition
        /// built below.
        /// </summary>
        private static string GetBoolStr(bool value)
        {

            if (value)
            {
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// Reads parameters straight from the database by alternate id and ignores any function
        /// held in session; 0 returns null.
        /// </summary>
        public static List<IExpectedParameter> GetRuleParametersFromDB(int ruleId)
        {
            if (ruleId == 0)
            {
                return null;
            }
            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
            LogicRule rule = mgr.GetRuleByAlternateId(ruleId);
            return rule.GetExpectedParameters();
        }

        /// <summary>
        /// Prefers the function already in session, even one loaded for another id; ruleId is used
        /// only when the session is empty, and 0 returns null before either path.
        /// </summary>
        public static List<IExpectedParameter> GetRuleParameters(int ruleId)
        {
            if (ruleId == 0)
            {
                return null;
            }

            ExpressionRule function = null;
            if (SessionCommon.Function != null)
            {
                function = SessionCommon.Function;
            }
            else
            {
                LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
                function = new ExpressionRule(mgr.GetRuleByAlternateId(ruleId));
                SessionCommon.Function = function;
            }

            // On ExpressionRule, GetExpectedParameters is a property that returns the list, unlike
            // the method of the same name on LogicRule.
            return function.GetExpectedParameters;
        }

        /// <summary>
        /// Appends a parameter to the session function. The order value is not checked, so adding
        /// an order that already exists leaves two parameters with it.
        /// </summary>
        public static void AddNewFunctionParameter(int ruleId, string description,
           int order, ResultType type, bool IsRepeating)
        {
            ExpressionRule function;
            if (SessionCommon.Function != null)
            {
                function = SessionCommon.Function;
            }
            else
            {
                LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
                function = new ExpressionRule(mgr.GetRuleByAlternateId(ruleId));
                SessionCommon.Function = function;
            }
            List<IExpectedParameter> expectedParams = function.GetExpectedParameters;
            // The parameter is built from "description|order|type|repeat", with type as its enum
            // number and repeat from GetBoolStr; description "Input", order 2 and IsRepeating true
            // give "Input|2|<type number>|1".
            ExpectedParameter param = new ExpectedParameter(string.Format("{0}|{1}|{2}|{3}", description, order, 
                (int)type, GetBoolStr(IsRepeating)));
            expectedParams.Add(param);
            // The list, now with the new parameter, is set back on the function, and the function
            // is stored in session again.
            function.SetExpectedParameters(expectedParams);

            SessionCommon.Function = function;
        }


        /// <summary>
        /// Replaces the parameter that has the given order; if none has it, the call changes
        /// nothing.
        /// </summary>
        public static void UpdateFunctionParameter(int ruleId, string description,
            int order, ResultType type, bool IsRepeating)
        {
            ExpressionRule function;
            if (SessionCommon.Function != null)
            {
                function = SessionCommon.Function;
            }
            else
            {
                LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
                function = new ExpressionRule(mgr.GetRuleByAlternateId(ruleId));
                SessionCommon.Function = function;
            }
            List<IExpectedParameter> expectedParams = function.GetExpectedParameters;
            ExpectedParameter param = new ExpectedParameter(string.Format("{0}|{1}|{2}|{3}", description, order,
                (int)type, GetBoolStr(IsRepeating)));
            // Find returns the first parameter with this order, so with duplicate orders only the
            // first one is replaced.
            IExpectedParameter p = expectedParams.Find(a => a.Order == order);

            if (p != null)
            {
                expectedParams.Remove(p);
                // The replacement goes to the end of the list, so its position changes even though
                // its order number stays the same.
                expectedParams.Add(param);
                function.SetExpectedParameters(expectedParams);


                SessionCommon.Function = function;
            }
        }

        /// <summary>
        /// Removes the first parameter with the given order from the session function, loading the
        /// function first if needed.
        /// </summary>
        public static void DeleteFunctionParameter(int ruleId, int order,
            string description)
        {
            ExpressionRule function;
            if (SessionCommon.Function != null)
            {
                function = SessionCommon.Function;
            }
            else
            {
                LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
                function = new ExpressionRule(mgr.GetRuleByAlternateId(ruleId));
                SessionCommon.Function = function;
            }
            List<IExpectedParameter> expectedParams = function.GetExpectedParameters;
            IExpectedParameter p = expectedParams.Find(a => a.Order == order);

            if (p != null)
            {
                // The remaining parameters keep their order numbers, so a gap is left where the
                // removed one was.
                expectedParams.Remove(p);
                function.SetExpectedParameters(expectedParams);
                SessionCommon.Function = function;
            }
        }

        /// <summary>
        /// Lists the rules in the "Function" subprocess across all processes, since the process is
        /// null, ordered by label. Unlike the other lists, RuleType is not set on these rows.
        /// </summary>
        public static List<RuleList> GetFunctions()
        {
            List<RuleList> rules = new List<RuleList>();

            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);

            List<LogicRule> Lrules = mgr.GetRules(null, "Function");

            foreach (LogicRule rule in Lrules)
            {
                RuleList rl = new RuleList();
                rl.RuleId = rule.RuleId;
                rl.strRuleId = rule.RuleId.ToString();
                rl.RuleName = rule.Name;
                rl.RuleLabel = rule.Label;
                string[] isCleanName = rule.Name.ToString().Split('-');
                rl.RuleCleanName = isCleanName[0];
                rl.RuleDesc = rule.Note;
                rl.ParameterCount = rule.GetExpectedParameters().Count;
                for (int i = 0; i < rule.GetExpectedParameters().Count; i++)
                {
                    if (rule.GetExpectedParameters()[i].IsRepeating)
                    {
                        rl.ParameterCount = -1;
                    }
                }

                rl.ruleParams = rule.GetExpectedParameters();
                rules.Add(rl);

            }

            if (rules.Count > 0)
            {
                // CompareTo on string is culture-aware, so the label order follows the current
                // culture rather than code points.
                rules.Sort(delegate(RuleList a, RuleList b) { return a.RuleLabel.CompareTo(b.RuleLabel); });
            }
            return rules;
        }

        /// <summary>
        /// Lists the functions and rules the admin reports as available, keeping only the rule
        /// types named below, ordered by label.
        /// </summary>
        public static List<RuleList> GetAllRules()
        {
            List<RuleList> rules = new List<RuleList>();

            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
            List<LogicRule> Lrules = mgr.GetAvailableFunctionsAndRules();

            foreach (LogicRule rule in Lrules)
            {
                // Any rule whose type is not in this list is skipped and never gets a row.
                if (rule.RuleType == RuleType.Function ||
                        rule.RuleType == RuleType.CompositionTransformation ||
                        rule.RuleType == RuleType.ImportTransformationRule ||
                        rule.RuleType == RuleType.CompositionColumnRule ||
                        rule.RuleType == RuleType.ConstantRule ||
                        rule.RuleType == RuleType.FeedMappingTransformation ||
                        rule.RuleType == RuleType.MatchingTransformation ||
                        rule.RuleType == RuleType.CompositionColumnRule ||
                        rule.RuleType == RuleType.TransformationRule ||
                        rule.RuleType == RuleType.Expression ||
                        rule.RuleType == RuleType.Conditional ||
                        rule.RuleType == RuleType.FunctionSection ||
                        rule.RuleType == RuleType.ParameterRule ||
                        rule.RuleType == RuleType.NumericRule)
                {

                    RuleList rl = new RuleList();
                    rl.RuleId = rule.RuleId;
                    rl.strRuleId = rule.RuleId.ToString();
                    rl.RuleName = rule.Name;
                    rl.RuleLabel = rule.Label;
                    string[] isCleanName = rule.Name.ToString().Split('-');
                    rl.RuleCleanName = isCleanName[0];
                    // Note is converted with ToString() here, where the type-based lists assign it
                    // directly.
                    rl.RuleDesc = rule.Note.ToString();
                    rl.RuleType = (int)rule.RuleType;                    
                    rl.ParameterCount = rule.GetExpectedParameters().Count;
                    for (int i = 0; i < rule.GetExpectedParameters().Count; i++)
                    {
                        if (rule.GetExpectedParameters()[i].IsRepeating)
                        {
                            rl.ParameterCount = -1;
                        }
                    }
                    rl.ruleParams = rule.GetExpectedParameters();
                    rules.Add(rl);
                }
            }

            if (rules.Count > 0)
            {
                rules.Sort(delegate(RuleList a, RuleList b) { return a.RuleLabel.CompareTo(b.RuleLabel); });
            }
            return rules;
        }

        /// <summary>
        /// Lists the rules returned by GetExpressionRules, mapped the same way as GetAllRules and
        /// ordered by label.
        /// </summary>
        public static List<RuleList> GetExpressionRules()
        {
            List<RuleList> rules = new List<RuleList>();

            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);

            List<LogicRule> Lrules = mgr.GetExpressionRules();
            foreach (LogicRule rule in Lrules)
            {
                RuleList rl = new RuleList();
                rl.RuleId = rule.RuleId;
                rl.strRuleId = rule.RuleId.ToString();
                rl.RuleName = rule.Name;
                rl.RuleLabel = rule.Label;
                string[] isCleanName = rule.Name.ToString().Split('-');
                rl.RuleCleanName = isCleanName[0];
                rl.RuleDesc = rule.Note.ToString();
                rl.RuleType = (int)rule.RuleType;
                rl.ParameterCount = rule.GetExpectedParameters().Count;
                for (int i = 0; i < rule.GetExpectedParameters().Count; i++)
                {
                    if (rule.GetExpectedParameters()[i].IsRepeating)
                    {
                        rl.ParameterCount = -1;
                    }
                }
                rl.ruleParams = rule.GetExpectedParameters();
                rules.Add(rl);
            }

            if (rules.Count > 0)
            {
                rules.Sort(delegate(RuleList a, RuleList b) { return a.RuleLabel.CompareTo(b.RuleLabel); });
            }
            return rules;
        }

        /// <summary>
        /// This function gets the Ldm entity treeview that will
        /// be used to display the Ldm entity and attributes
        /// </summary>
        /// <returns>A List of the EntityTreeview summary</returns>
        public static List<EntityTreeView> GetLdmEntityTreeview()
        {
            // Asks the helper for the LDM entity tree with its flag set to true.
            return MetadataHelper.GetLdmEntityOnlyTreeview(true);
        }

        public static List<EntityTreeView> GetSourceEntityTreeview(bool excludePrimary)
        { return MetadataHelper.GetSourceEntityOnlyTreeview(true); }
        #endregion

        public static List<RuleList> GetAllRecentUsedRules()
        {
            // Sorting changes the session list itself, so later reads of RecentUsedRules see it
            // ordered by short name.
            List<RuleList> rules = SessionCommon.RecentUsedRules;
            if (rules.Count > 0)
            {
                rules.Sort(delegate(RuleList a, RuleList b) { return a.RuleCleanName.CompareTo(b.RuleCleanName); });
            }
            return rules;
        }

        #region Conditional Rule Methods

        public static ConditionalRule GetConditionalRule(int ruleId)
        {
            LogicEngineAdmin mgr = new LogicEngineAdmin(ConnectionString);
            // The rule is found by alternate id and wrapped as a conditional rule; nothing is
            // cached in session.
            ConditionalRule cRule = new ConditionalRule(mgr.GetRuleByAlternateId(ruleId));

            return cRule;
        }

        #endregion

        #region Tagging
        public static List<TALLENEX.GalveVo.Framework.ContractModel.Tagger.TagTypeSummary> GetTagTypes()
        {
            TALLENEX.GalveVo.Service.Tagging.TaggerTagTypesManager mgr = new TALLENEX.GalveVo.Service.Tagging.TaggerTagTypesManager();
            TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetAllTagTypesRequest request = new TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetAllTagTypesRequest();
            // Locked tag types are requested as well, so they appear in the list.
            request.IncludeLocked = true;
            TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetAllTagTypesResponse response = mgr.GetAllTagTypes(request);
 
            return response.TagTypes;  
        }

        public static List<TALLENEX.GalveVo.Framework.ContractModel.Tagger.TagLookUpItem> GetTags(long tagtypeId)
        {
            // 0 returns null without calling the service.
            if (tagtypeId == 0) { return null; }
            TALLENEX.GalveVo.Service.Tagging.TaggerTagTypesManager mgr = new TALLENEX.GalveVo.Service.Tagging.TaggerTagTypesManager();
            TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetTagTypeByIdRequest request = new TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetTagTypeByIdRequest();
            request.TagTypeId = tagtypeId;
            TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetTagTypeByIdResponse response = mgr.GetTagTypeById(request);
                        

            // Returns only the look-up items of the tag type the service finds.
            return response.TagTypeItem.LookUpItems;
        }

        public static List<TALLENEX.GalveVo.Framework.ContractModel.Tagger.Tag> GetScopeListAll(string entityname)
        {
            // A null or empty entity name returns null without calling the service.
            if (entityname == null || entityname == "") { return null; }
            TALLENEX.GalveVo.Service.Tagging.TaggerRulesManager mgr = new TALLENEX.GalveVo.Service.Tagging.TaggerRulesManager();
            TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetAllTagsByEntityRequest request = new TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetAllTagsByEntityRequest();
            request.EntityName = entityname;
            TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetAllTagsByEntityResponse response = mgr.GetAllTagsByEntity(request);
            List<TALLENEX.GalveVo.Framework.ContractModel.Tagger.Tag> list = response.Tags;
            // An empty Tag is put at index 0, so the list has one more entry than the service
            // returned.
            list.Insert(0, new TALLENEX.GalveVo.Framework.ContractModel.Tagger.Tag());
            return list;
        }

        #endregion

        public static List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue> GetContextList()
        {
            // Reads from cache first. The as cast turns a missing entry, or one of another type,
            // into null, which counts as a miss.
            List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue> values = TALLENEX.GalveVo.Presentation.Helpers.Common.GetItem(ContextListKey) as List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue>;
            if (values == null)
            {
                // On a miss, the Context groupings are loaded sorted and cached under
                // ContextListKey, tied to RulesDependencyCacheKey.
                values = GetAvailableRuleGroupings((int)TALLENEX.GalveVo.Framework.ContractModel.RulesManager.Group.Context);
                TALLENEX.GalveVo.Presentation.Helpers.Common.AddItemToCache(ContextListKey, values, RulesDependencyCacheKey);
            }

            return values;
        }

        public static List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue> GetKeywordList()
        {
            // Same cache pattern as GetContextList, using KeywordListKey and the Keyword group.
            List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue> values = TALLENEX.GalveVo.Presentation.Helpers.Common.GetItem(KeywordListKey) as List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue>;
            if (values == null)
            {
                values = GetAvailableRuleGroupings((int)TALLENEX.GalveVo.Framework.ContractModel.RulesManager.Group.Keyword);
                TALLENEX.GalveVo.Presentation.Helpers.Common.AddItemToCache(KeywordListKey, values, RulesDependencyCacheKey);
            }

            return values;
        }

        /// <summary>
        /// The integer is cast to the Group enum for the request filter, and the values returned
        /// are sorted by GroupValue.
        /// </summary>
        public static List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue> GetAvailableRuleGroupings(int filterGroup)
        {
            RulesManagerService service = new RulesManagerService();
            TALLENEX.GalveVo.Framework.ContractModel.RulesManager.ListRuleGroupsRequest request = new TALLENEX.GalveVo.Framework.ContractModel.RulesManager.ListRuleGroupsRequest();
            request.GroupFilter = (TALLENEX.GalveVo.Framework.ContractModel.RulesManager.Group)filterGroup;
            List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue> values = service.ListRuleGroups(request).RuleGroupValues;
            values.Sort(delegate(TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue a, TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue b) { return a.GroupValue.CompareTo(b.GroupValue); });
            return  values;          
        }

        /// <summary>
        /// Every context and keyword goes into one GroupValues list, each tagged with its group.
        /// Contexts ["A"] and keywords ["x","y"] give three entries; a null list adds none.
        /// </summary>
        public static List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleSummaryInfo> GetRulesByContextsAndKeywords(List<string> contexts, List<string> keywords)
        {
            RulesManagerService service = new RulesManagerService();
            TALLENEX.GalveVo.Framework.ContractModel.RulesManager.FindRulesRequest request = new TALLENEX.GalveVo.Framework.ContractModel.RulesManager.FindRulesRequest();
            request.GroupValues = new List<TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue>();

            if (contexts != null)
            {
                foreach (string context in contexts)
                {
                    request.GroupValues.Add(new TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue() { Group = TALLENEX.GalveVo.Framework.ContractModel.RulesManager.Group.Context, GroupValue = context });
                }
            }

            if (keywords != null)
            {
                foreach (string keyword in keywords)
                {
                    request.GroupValues.Add(new TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleGroupValue() { Group = TALLENEX.GalveVo.Framework.ContractModel.RulesManager.Group.Keyword, GroupValue = keyword });
                }
            }

            TALLENEX.GalveVo.Framework.ContractModel.RulesManager.FindRulesResponse response = service.FindRules(request);
            // Returns null, not an empty list, when the service gives no response or no summaries;
            // otherwise the summaries are sorted by label in place.
            if (response != null && response.RuleSummaryInfos != null)
            {
                response.RuleSummaryInfos.Sort(delegate(TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleSummaryInfo a, TALLENEX.GalveVo.Framework.ContractModel.RulesManager.RuleSummaryInfo b) { return a.RuleLabel.CompareTo(b.RuleLabel); });
                return response.RuleSummaryInfos;
            }

            return null;
        }

        /// <summary>
        /// Sends the master rule id to the service and returns its response unchanged.
        /// </summary>
        public static TALLENEX.GalveVo.Framework.ContractModel.RulesManager.GetRuleDetailsResponse GetRuleDetails(int masterRuleId)
        {
            RulesManagerService service = new RulesManagerService();
            TALLENEX.GalveVo.Framework.ContractModel.RulesManager.GetRuleDetailsRequest request = new TALLENEX.GalveVo.Framework.ContractModel.RulesManager.GetRuleDetailsRequest();
            request.MasterRuleId = masterRuleId;
            return service.GetRuleDetails(request);
        }

    }
}
