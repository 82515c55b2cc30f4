/*
 * Evaluates stored business rules for one data row. The public Execute overloads either fetch a
 * LogicRule from the RulesCache by name or master id, or walk a RuleEntry tree whose child entries
 * are evaluated first into a positional parameter list. ExecuteRule then dispatches on the rule
 * type, or on the rule name for built-in rules. Row data, variables, scope tags, the
 * exceptions-off flag and the current rule data (an ExceptionBag) all live in the shared
 * LocalMemory module, so callers must load those entries before running rules that read them. Many
 * built-ins are pure conversions of the parameter list, while others query the default database,
 * stored procedures or metadata through DDLService. Exception rules fill the current ExceptionBag
 * and hand it to subscribers of RaiseBusinessException.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
    using TALLENEX.GalveVo.Framework.Metadata.Service;
    using TALLENEX.GalveVo.Framework.Composition;
    using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
    using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes;
    using TALLENEX.TM.Framework.DDL;
    using TALLENEX.TM.Framework.DDL.History;
    using TALLENEX.TM.Framework.Metadata.Repository;
    using TALLENEX.TM.Utilities.QueryBuilder;
    using TALLENEX.TM.Utilities.QueryBuilder.Expression;

    /// <summary>
    /// Execution engine.
    /// </summary>
    public class ExecutionEngine
    {
        /// <summary>
        /// The local memory variable containing the current data row scope tags.
        /// </summary>
        public const string ScopeTagsVariableName = "CurrentDataRowScopeTags";

        /// <summary>
        /// Connection string of the default database.
        /// </summary>
        private string ConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// DDLService instance
        /// </summary>
        private DDLService _svc;

        /// <summary>
        /// Id of the currently executing rule.
        /// </summary>
        private int _currentExecutingRuleId;

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the ExecutionEngine class.
        /// </summary>
        /// <param name="rulesCache">
        /// The rules Cache.
        /// </param>
        public ExecutionEngine(RulesCache rulesCache)
            : this(rulesCache, new MemoryModule())
        {
        }

        /// <summary>
        ///     Initializes a new instance of the ExecutionEngine class.
        /// </summary>
        /// <param name="rulesCache">
        /// The rules cache.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public ExecutionEngine(RulesCache rulesCache, MemoryModule parameters)
        {
            // The cache is kept as given, and rule lookups by name or id made by the Execute
            // overloads and by child rule references go through it.
            this.RuleRepository = rulesCache;
            this.LocalMemory = parameters;
            // A null memory module is replaced by an empty one. LocalMemory is only assigned here,
            // so it is never null after construction and the Contains and GetElement calls
            // elsewhere need no null check.
            if (this.LocalMemory == null)
            {
                this.LocalMemory = new MemoryModule();
            }

            // This DDLService instance is shared by the lookup, scope, domain and SpExecute
            // built-ins, while several other built-ins create their own DDLService on each call.
            this._svc = new DDLService();
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        ///     Gets Interpreter.
        /// </summary>
        public Interpreter Interpreter
        {
            get
            {
                // A new Interpreter bound to this engine is built on every read, so no interpreter
                // instance state carries over from one read to the next.
                return new Interpreter(this);
            }
        }

        /// <summary>
        ///     Gets or sets LocalMemory.
        /// </summary>
        public MemoryModule LocalMemory { get; private set; }

        /// <summary>
        ///     Gets or sets RuleRepository.
        /// </summary>
        public RulesCache RuleRepository { get; private set; }

        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        /// Execute the rule by name.
        /// </summary>
        /// <param name="ruleName">
        /// The rule Name.
        /// </param>
        /// <returns>
        /// The object.
        /// </returns>
        public object Execute(string ruleName)
        {
            // Passes null as the parameter list, so rule kinds that index or enumerate their
            // parameters need the overload that takes a list.
            return this.Execute(ruleName, null);
        }

        /// <summary>
        /// Execute the rule by Master Rule Id.
        /// </summary>
        /// <param name="masterRuleId">Master rule Id</param>
        /// <returns>The object.</returns>
        public object Execute(int masterRuleId)
        {
            // Delegates with a null parameter list, as the name-based overload does.
            return this.Execute(masterRuleId, null);
        }

        /// <summary>
        /// Execute this instance.
        /// </summary>
        /// <param name="masterRuleId">Master rule Id</param>
        /// <param name="parameters">The parameters</param>
        /// <returns>The object.</returns>
        public object Execute(int masterRuleId, IList<object> parameters)
        {
            // Zero is treated as a missing id and rejected before the cache is asked. The
            // exception is an ArgumentNullException that carries the text "master rule id" as its
            // parameter name.
            if (masterRuleId == 0)
            {
                throw new ArgumentNullException("master rule id");
            }

            try
            {
                // The catch below rethrows with a bare throw, so failures from the cache or from
                // the rule reach the caller with their original stack trace.
                return this.ExecuteRule(this.RuleRepository.Get(masterRuleId), parameters);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Execute the rule.
        /// </summary>
        /// <param name="ruleName">
        /// The rule Name.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// The object.
        /// </returns>
        public object Execute(string ruleName, IList<object> parameters)
        {
            // Only null is rejected here; an empty or unknown name is handed to the cache as it
            // is.
            if (ruleName == null)
            {
                throw new ArgumentNullException("ruleName");
            }

            try
            {
                return this.ExecuteRule(this.RuleRepository.Get(ruleName), parameters);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Evaluates a single entry once its children have been turned into parameters. Expressions
        /// go to the interpreter as decimal scriptlets. Rule references are looked up by name or by
        /// RuleId, depending on ExecuteByRuleName. Static, literal and input values return their
        /// text as is. Attributes are read from the current row, with null turned into an empty
        /// string, and variables come from LocalMemory. Html entries and any other unlisted type
        /// throw NotSupportedException.
        /// </summary>
        private object Execute(RuleEntry ruleEntry, IList<object> parameters)
        {
            switch (ruleEntry.Type)
            {
                case ParameterType.Expression:
                    return this.ExecuteExpression(ruleEntry.Text, ResultType.ScriptletDecimal, parameters);
                case ParameterType.Rule:
                case ParameterType.Logic:
                case ParameterType.RuleName:
                case ParameterType.RuleReference:
                    LogicRule rule;
                    // ExecuteByRuleName decides which key is used; the other key on the entry is
                    // not consulted.
                    if (ruleEntry.ExecuteByRuleName)
                    {
                        rule = this.RuleRepository.Get(ruleEntry.Text);
                    }
                    else
                    {
                        rule = this.RuleRepository.Get(ruleEntry.RuleId);
                    }

                    return this.ExecuteRule(rule, parameters);
                case ParameterType.Static:
                case ParameterType.Literal:
                case ParameterType.InputValue:
                    return ruleEntry.Text;
                case ParameterType.Attribute:
                case ParameterType.AttributeName:
                case ParameterType.Input:
                    // Attribute-like entries carry a dotted name such as
                    // schema.source.entity.attribute. A missing row or field yields an empty
                    // string rather than null.
                    return this.GetEmptyWhenNullDataForAttribute(ruleEntry.Text);

                case ParameterType.Variable:
                    return this.GetParameterValue(ruleEntry.Text).Value;
                default:
                    throw new NotSupportedException("Child rules can only be of type rule, attribute or static");
            }
        }

        /// <summary>
        /// Execute rule.
        /// </summary>
        /// <param name="ruleEntry">rule entry</param>
        /// <returns>rule result</returns>
        public object Execute(RuleEntry ruleEntry)
        {
            // Child entries are evaluated depth-first before the entry itself. Every rule-like
            // child therefore runs even when the parent uses only one of the results, as with IIF.
            var parameters = new List<object>();
            foreach (RuleEntry entry in ruleEntry.Parameters)
            {
                // Entries of a type not listed here add nothing to the list, so later parameters
                // move down one position and the callee sees shifted indexes.
                switch (entry.Type)
                {
                    case ParameterType.Attribute:
                    case ParameterType.AttributeName:
                    case ParameterType.Input:
                        parameters.Add(this.GetEmptyWhenNullDataForAttribute(entry.Text));
                        break;
                    case ParameterType.Static:
                    case ParameterType.Literal:
                    case ParameterType.Html:
                        parameters.Add(entry.Text);
                        break;
                    case ParameterType.Variable:
                        parameters.Add(this.GetParameterValue(entry.Text).Value);
                        break;
                    case ParameterType.Rule:
                    case ParameterType.Logic:
                    case ParameterType.RuleName:
                    case ParameterType.RuleReference:
                    case ParameterType.Expression:
                        // Rule-like children recurse through this public overload, so their own
                        // children are resolved first and the child's result becomes one
                        // positional parameter of the parent.
                        parameters.Add(this.Execute(entry));
                        break;
                }
            }

            // The collected values are positional: index 0 is the first child that was not
            // skipped, and the built-ins read their arguments by these indexes.
            return this.Execute(ruleEntry, parameters);
        }

        private object ExecuteRule(LogicRule rule, IList<object> parameters)
        {
            object ruleResult;
            // Each branch leaves its value in ruleResult, so the optional inversion after the
            // switch applies to every rule kind alike.
            switch (rule.RuleType)
            {
                case RuleType.ConditionalRule:
                    ruleResult = this.ExecuteConditionalRule(rule, parameters);
                    break;

                // The rule builder saves its conditional rules (ConditionalRule) as Conditional.
                case RuleType.Conditional:
                case RuleType.ConditionalChain:
                    ruleResult = this.ExecuteConditionalChainProcessingRule(rule, parameters);
                    break;

                case RuleType.BuiltIn:
                    ruleResult = this.ExecuteBuiltInRule(rule, parameters);
                    break;
                case RuleType.Normal:
                case RuleType.Validate:
                case RuleType.ScheduledLog:
                // The rule classes RulesCache and LogicEngineAdmin load (True, False, Increment,
                // MacroExpansion, Lowercase, Regex, Concat, Split, ReturnValue, literal rules) run
                // their own Execute as well.
                case RuleType.Internal:
                case RuleType.InternalDynamicRule:
                case RuleType.Constant:
                case RuleType.External:
                case RuleType.FrameworkCombine:
                case RuleType.Literal:
                    // These kinds carry their own logic in LogicRule.Execute and receive the
                    // parameter list unchanged.
                    ruleResult = ExecuteInternal(rule, parameters);
                    break;
                case RuleType.ForwardChain:
                    ruleResult = this.ExecuteForwardChainRule(rule, parameters);
                    break;
                case RuleType.SqlStoredProcedure:
                    // Here SqlExecute gets the rule itself. The SpExecute built-in differs: it
                    // takes the procedure name from parameter 0.
                    ruleResult = SqlExecute.ExecuteStoredProcedure(rule, parameters);
                    break;
                case RuleType.SqlStatement:
                    // rule.Data holds SQL text with %1, %2 and so on as placeholders, which
                    // ExecuteSqlStatement turns into typed command parameters.
                    ruleResult = this.ExecuteSqlStatement(rule, parameters);
                    break;
                case RuleType.ExternalAssembly:
                    // External assembly rules take everything (path, namespace, type, method and
                    // argument) from the parameter list; the rule object itself is not passed.
                    ruleResult = ExecuteExternalAssembly(parameters);
                    break;
                case RuleType.Expression:
                    ruleResult = this.ExecuteExpressionRule(rule, parameters);
                    break;
                case RuleType.SetVariable:
                    ruleResult = this.ExecuteSetVariable(rule, parameters);
                    break;
                case RuleType.GetVariable:
                    ruleResult = this.ExecuteGetVariable(parameters);
                    break;
                case RuleType.InList:
                    // This InList kind builds its arguments from rule.Parameters and does not read
                    // the passed list, unlike the InList built-in, which splits a comma list.
                    ruleResult = this.ExecuteInList(rule);
                    break;
                case RuleType.IsMissing:
                    ruleResult = ExecuteIsMissing(parameters);
                    break;
                case RuleType.IsZero:
                    ruleResult = ExecuteIsZero(parameters);
                    break;
                case RuleType.IsNegative:
                    ruleResult = ExecuteIsNegative(parameters);
                    break;
                case RuleType.IsStale:
                    ruleResult = ExecuteIsStale(parameters);
                    break;
                case RuleType.Multiply:
                    ruleResult = ExecuteMultiply(parameters);
                    break;
                case RuleType.Divide:
                    ruleResult = ExecuteDivide(parameters);
                    break;
                case RuleType.Average:
                    ruleResult = ExecuteAverage(parameters);
                    break;
                case RuleType.Exception:
                    ruleResult = ExecuteException(parameters);
                    break;
                case RuleType.PreviousValue:
                    ruleResult = ExecutePreviousValue(parameters);
                    break;
                case RuleType.VarianceCheck:
                    ruleResult = ExecuteVarianceCheckPercentage(parameters);
                    break;
                case RuleType.DeltaPreviousCheck:
                    ruleResult = ExecuteIsDeltaPrevious(parameters);
                    break;
                case RuleType.IsLengthValid:
                    ruleResult = ExecuteIsLengthValid(parameters);
                    break;
                default:
                    throw new NotImplementedException("Execution of ruletype is not implemented.");
            }

            // Inversion happens only for Logical rules with InvertResult set. The result goes
            // through Convert.ToBoolean first, so a null result becomes true once inverted, and a
            // string such as "yes" throws FormatException.
            if (rule.ResultType == ResultType.Logical)
            {
                if (rule.InvertResult)
                {
                    return !Convert.ToBoolean(ruleResult);
                }
            }

            return ruleResult;
        }

        private object ExecuteBuiltInRule(LogicRule rule, IList<object> parameters)
        {
            // Built-ins are chosen by exact, case-sensitive rule name. A name not listed throws
            // NotImplementedException with that name in its message.
            switch (rule.Name)
            {
                case "CompareText":
                    return ExecuteCompareText(parameters);
                case "CompareNumber":
                    return ExecuteCompareNumber(parameters);
                case "CompareDate":
                    return ExecuteCompareDate(parameters);
                case "Trim":
                    return ExecuteTrim(parameters);
                case "Left":
                    return ExecuteLeft(parameters);
                case "Right":
                    return ExecuteRight(parameters);
                case "Uppercase":
                    return ExecuteUpper(parameters);
                case "Capitalize":
                    return this.ExecuteCapitalize(parameters);
                case "Absolute":
                    return ExecuteAbsolute(parameters);
                case "MaxValue":
                    return ExecuteMaxValue(parameters);
                case "MinValue":
                    return ExecuteMinValue(parameters);
                case "Median":
                    return ExecuteMedian(parameters);
                case "NthValue":
                    return ExecuteNthValue(parameters);
                case "Round":
                    return ExecuteRound(parameters);
                case "IIF":
                    return ExecuteIIf(parameters);
                case "SysDateTime":
                    return ExecuteSysDateTime();
                case "SourceMajorityNumber":
                    return ExecuteSourceMajorityNumber(parameters);
                case "SourceMajorityText":
                    return ExecuteSourceMajorityText(parameters);
                case "SourceMajorityDate":
                    return ExecuteSourceMajorityDate(parameters);
                case "IsDate":
                    return ExecuteIsDate(parameters);
                case "VarianceCheckFixed":
                    return ExecuteVarianceCheckFixed(parameters);
                case "SourceDateConvert":
                    return ExecuteSourceDateConvert(parameters);
                case "SourceDateTimeConvert":
                    return ExecuteSourceDateTimeConvert(parameters);
                case "ToDate":
                    return ExecuteToDate(parameters);
                case "ActualDateDiff":
                    return ExecuteDateDiff(parameters);
                case "Lookup":
                    return ExecuteLookup(parameters);
                case "IsInLookup":
                    return ExecuteIsInLookup(parameters);
                case "IsInScope":
                    return this.ExecuteIsInScope(parameters);
                case "IsInLdmDomain":
                    return ExecuteIsInLdmDomain(parameters);
                case "FormatNumber":
                    return ExecuteFormatNumber(parameters);
                case "ToNumber":
                    return ExecuteToNumber(parameters);
                case "Or":
                    return ExecuteOr(parameters);
                case "And":
                    return ExecuteAnd(parameters);
                case "FormatDate":
                    return ExecuteFormatDate(parameters);
                case "CountRecordsInBucket":
                    // The domain functions receive this engine rather than only the parameters,
                    // and BucketSources is given no parameter list at all.
                    return DomainFunctions.CountRecordsInBucket(this,parameters);
                case "GetUniqueAttributeValue":
                    return DomainFunctions.GetUniqueAttributeValue(this, parameters);
                case "BucketSources":
                    return DomainFunctions.BucketSources(this);
                case "ListSize":
                    return ExecuteListSize(parameters);
                case "InList":
                    return ExecuteInList(parameters);
                case "CountTrue":
                    return ExecuteCountTrue(parameters);
                case "Add":
                    return ExecuteAdd(parameters);
                case "AddMultiple":
                    return ExecuteAddMultiple(parameters);
                case "Subtract":
                    return ExecuteSubtract(parameters);
                case "GetPreviousTimeSeriesValue":
                    return ExecuteGetPreviousTimeSeriesValue(parameters);
                case "GetHistoricalAttribute":
                    return ExecuteGetHistoricalAttribute(parameters);
                case "SpExecute":
                    // SpExecute runs the stored procedure named in parameter 0 on the application
                    // repository connection and fills its inputs from the remaining parameters.
                    return ExecuteStoredProcedure(parameters);
                case "LookupDecode":
                    return ExecuteLookupDecode(parameters);
                case "LookupGetMappedCode":
                    return ExecuteLookupGetMappedCode(parameters);

                case "GetUniqueRowId":
                    return ExecuteGetUniqueRowId(parameters);
                case "IsNumber":
                    return this.ExecuteIsNumber(parameters);

                case "Spaces":
                    return this.ExecuteSpaces(parameters);

                case "CheckSEDOL":
                    return this.ExecuteCheckSedol(parameters);

                case "NthPreviousValue":
                    return this.ExecuteNthPreviousValue(parameters);

                case "GetPreviousRunCompositionViewId":
                    return this.ExecuteGetPreviousRunCompositionViewId(parameters);

                case "FindCompositionViewIdByLabel":
                    return ExecuteFindCompositionViewIdByLabel(parameters);

                case "FindCompositionViewIdByCreationDate":
                    return ExecuteFindCompositionViewIdByCreationDate(parameters);

                case "FindCompositionViewIdByDistributionDate":
                    return ExecuteFindCompositionViewIdByDistributionDate(parameters);

                case "FindCurrentCompositionViewIdByLabel":
                    return this.ExecuteFindCurrentCompositionViewIdByLabel(parameters);

                case "FindCurrentCompositionViewIdByCreationDate":
                    return this.ExecuteFindCurrentCompositionViewIdByCreationDate(parameters);

                case "FindCurrentCompositionViewIdByDistributionDate":
                    return this.ExecuteFindCurrentCompositionViewIdByDistributionDate(parameters);

                case "GetPreviousRunCompositionViewIdForLatestDistribution":
                    return ExecuteGetPreviousRunCompositionViewIdForLatestDistribution(parameters);

                case "CheckCusip":
                    return this.ExecuteCheckCusip(parameters);
                case "GetFXConversionRate":
                    // The FX built-ins return the rate as text or null. When a cache block has
                    // been loaded into memory, they cache results per currency and date.
                    return this.GetFXConversionRate(parameters);
                case "GetFXConversionRate12MonthAverage":
                    return this.GetFXConversionRate12MonthAverage(parameters);
                default:
                    throw new NotImplementedException(string.Format("{0} is not a built in rule", rule.Name));
            }
        }

        /// <summary>
        /// Follows the same flow as GetFXConversionRate, but it calls the 12-month average
        /// procedure and uses the FXConversion12MonthAverageTable memory block, so the two rate
        /// kinds keep separate caches.
        /// </summary>
        private object GetFXConversionRate12MonthAverage(IList<object> parameters)
        {
            // Both the currency identifier (index 0) and the as-of date (index 1) are required. A
            // null or empty value for either gives null without touching the database.
            if (parameters[0] == null || parameters[1] == null)
            {
                return null;
            }

            var fxConversionIdentifier = parameters[0].ToString();
            if (string.IsNullOrEmpty(fxConversionIdentifier))
            {
                return null;
            }

            var asOfDate = parameters[1].ToString();
            if (string.IsNullOrEmpty(asOfDate))
            {
                return null;
            }

            MemoryBlock fxConversionTable = null;
            // The cache is optional: without a loaded block, each call goes to the database.
            if (this.LocalMemory.Contains("FXConversion12MonthAverageTable"))
            {
                fxConversionTable = (MemoryBlock)this.LocalMemory.GetElement("FXConversion12MonthAverageTable").Value;
            }

            if (fxConversionTable != null)
            {
                // With a loaded block, results are memoised in its Data list, keyed by currency
                // and date.
                return this.TryGetConversionRate(fxConversionTable.Data, fxConversionIdentifier, asOfDate, "[dbo].[ra_get_12m_avg_fx]");
            }
            
            return this.GetConversionValue(fxConversionIdentifier, asOfDate, "[dbo].[ra_get_12m_avg_fx]");
        }

        /// <summary>
        /// Returns the FX conversion rate text for the currency identifier in parameter 0 at the
        /// as-of date in parameter 1. It returns null when either value is missing or no rate is
        /// found.
        /// </summary>
        public object GetFXConversionRate(IList<object> parameters)
        {
            if (parameters[0] == null || parameters[1] == null)
            {
                return null;
            }

            var fxConversionIdentifier = parameters[0].ToString();
            if (string.IsNullOrEmpty(fxConversionIdentifier))
            {
                return null;
            }

            var asOfDate = parameters[1].ToString();
            if (string.IsNullOrEmpty(asOfDate))
            {
                return null;
            }

            MemoryBlock fxConversionTable = null;
            // The memory element is expected to hold a MemoryBlock; the cast throws if it holds
            // anything else.
            if (this.LocalMemory.Contains("FXConversionTable"))
            {
                fxConversionTable = (MemoryBlock)this.LocalMemory.GetElement("FXConversionTable").Value;
            }

            if (fxConversionTable != null)
            {
                return this.TryGetConversionRate(fxConversionTable.Data, fxConversionIdentifier, asOfDate, "[dbo].[ra_get_fx_rate]");
            }

            // Without a cache block, every call runs the rate procedure on a new connection.
            return this.GetConversionValue(fxConversionIdentifier, asOfDate, "[dbo].[ra_get_fx_rate]");
        }

        /// <summary>
        /// Memoises rate lookups in a SortedList under the key identifier + "|" + date, so
        /// identifier ABC with date text D gives the key ABC|D.
        /// </summary>
        public object TryGetConversionRate(SortedList<string, string> fxConversionTable, string fxConversionIdentifier, string asOfDate, string spName)
        {
            string key = fxConversionIdentifier + "|" + asOfDate;
            // ContainsKey is checked before Add, so a repeated key never throws. A stored null
            // also counts as a hit, so a rate that was missing once is not fetched again for that
            // key while the block is kept.
            if (fxConversionTable.ContainsKey(key))
            {
                return fxConversionTable[key];
            }
            string conversionValue = this.GetConversionValue(fxConversionIdentifier, asOfDate, spName);
            // The list belongs to the memory block, so later calls that read the same block see
            // the entry added here.
            fxConversionTable.Add(key, conversionValue);
            return conversionValue;
        }

        public string GetConversionValue(string fxConversionIdentifier, string asOfDate, string spName)
        {
            using (var dc = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                var par = dc.StoredProcedure(spName)
                    .WithInParameter("@currency_code", DbType.String, 50, fxConversionIdentifier)
                    .WithInParameter("@dateVal", DbType.String, 50, asOfDate)
                    .UsingStrategy(SimpleDataAccess.EnumerateDataReader)
                    .Execute().Where(c =>
                        {
                            // Rows whose first column is DBNull are dropped before GetString runs,
                            // since GetString on a null column throws.
                            return ((SqlDataReader)c).HasRows && !c.IsDBNull(0);
                        }).Select(c => c.GetString(0)).ToList();
                // An empty string result becomes null, so callers see a single value meaning "no
                // rate".
                if (par == null || par.Count == 0 || string.IsNullOrEmpty(par[0]))
                {
                    return null;
                }

                return par[0];
            }
        }

        /// <summary>
        /// Validates a 9-character CUSIP. The first eight characters are mapped to values, every
        /// value at an odd index is doubled, two-digit results are folded by adding their digits,
        /// and the check digit is (10 - sum mod 10) mod 10. For 123456782 the values are 1, 4, 3,
        /// 8, 5, 3, 7, 7 (6*2=12 folds to 3 and 8*2=16 folds to 7). They sum to 38, so the check
        /// digit is 2 and the result is true.
        /// </summary>
        public bool ExecuteCheckCusip(IList<object> parameters)
        {
            if (parameters == null || parameters.Count == 0 || parameters[0] == null)
            {
                return false;
            }

            // Surrounding spaces are trimmed before the length test, so " 123456782 " is accepted;
            // any other length gives false.
            string cusip = parameters[0].ToString().Trim();

            if (string.IsNullOrEmpty(cusip) || cusip.Length < 9 || cusip.Length > 9)
            {
                return false;
            }

            char[] cusipArray = cusip.ToCharArray();

            int t = 0;

            for (int i = 0; i < 8; i++)
            {
                int v = CusipMapChar(cusipArray[i]);

                // An unmappable character among the first eight makes the check fail at once.
                if (v == -1)
                {
                    return false;
                }

                if (i % 2 != 0)
                {
                    v *= 2;
                }

                // Folding happens once: a doubled letter value such as 35*2=70 becomes 0+7=7,
                // while 38*2=76 becomes 6+7=13 and is added as 13.
                if (v > 9)
                {
                    v = (v % 10) + (v / 10);
                }

                t += v;
            }

            // The check character goes through the same map. A letter maps to 10 or more and an
            // unmappable character to -1, so neither can equal a, which lies between 0 and 9.
            int c = CusipMapChar(cusipArray[cusipArray.Length - 1]);
            int a = (10 - (t % 10)) % 10;

            return a == c;
        }

        /// <summary>
        /// Maps a CUSIP character to its value. Digits 0-9 map to 0-9, letters map
        /// case-insensitively to 10-35 (A=10, Z=35), '*' maps to 36, '@' to 37 and '#' to 38.
        /// Anything else maps to -1.
        /// </summary>
        public static int CusipMapChar(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            else if (c == '*')
            {
                return 36;
            }
            else if (c == '@')
            {
                return 37;
            }
            else if (c == '#')
            {
                return 38;
            }
            else if (char.ToLower(c) >= 'a' && char.ToLower(c) <= 'z')
            {
                return char.ToLower(c) - 'a' + 10;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Validates a 7-character SEDOL by recomputing the check digit from the first six
        /// characters and comparing the whole string. For example, 123456 weighs to
        /// 1*1+2*3+3*1+4*7+5*3+6*9=107, which gives the check digit (10-7)%10=3, so "1234563" is
        /// valid.
        /// </summary>
        public bool ExecuteCheckSedol(IList<object> parameters)
        {
            if (parameters == null || parameters.Count <= 0 || parameters[0] == null)
            {
                return false;
            }

            // No trimming is done, so a leading or trailing space makes the final comparison fail.
            string sedol = parameters[0].ToString();
            // Seven weights are defined, and CheckSedolDigits reads the first six, one per
            // character.
            int[] weights = new int[] { 1, 3, 1, 7, 3, 9, 1 };
            // A string shorter than six characters makes Substring throw, and an invalid character
            // makes CheckSedolDigits throw; both land in the catch and give false.
            try
            {
                string firstSixDigits = sedol.Substring(0, 6);
                string checkDigit = this.CheckSedolDigits(firstSixDigits, weights);
                if (sedol == firstSixDigits + checkDigit)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Computes the SEDOL check digit as (10 - weighted sum mod 10) mod 10. The six characters
        /// must be digits or the consonant capitals in the pattern; lowercase letters and vowels
        /// fail the pattern and throw.
        /// </summary>
        private string CheckSedolDigits(string digits, int[] weights)
        {
            var regex = new Regex("^[0-9BCDFGHJKLMNPQRSTVWXYZ]{6}$");
            if (!regex.Match(digits).Success)
            {
                throw new Exception("Invalid SEDOL number '" + digits + "'");
            }

            int sum = 0;
            int n = 0;
            foreach (char ch in digits)
            {
                sum += weights[n] * this.CharacterToValue(ch);
                n++;
            }
            // The outer mod 10 maps a sum that is already divisible by ten to 0 rather than 10, so
            // a sum of 110 gives 0.
            var checkDigit = (10 - (sum % 10)) % 10;
            return checkDigit.ToString();
        }

        /// <summary>
        /// Returns 0-9 for ASCII digits and (code - 65) + 10 for letters, so 'B' (66) gives 11 and
        /// 'Z' (90) gives 35. The caller passes only characters the SEDOL pattern has accepted.
        /// </summary>
        private int CharacterToValue(char ch)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            int value = Convert.ToInt32(encoding.GetBytes(new char[] { ch })[0]);
            if (48 <= value && value <= 57)
            {
                return value - 48;
            }
            return (value - 65) + 10;
        }

        /// <summary>
        /// Returns a string of N spaces, where N is parameter 0 parsed as an int, so "3" gives
        /// three spaces. Missing or non-integer input gives an empty string, and a negative count
        /// makes PadLeft throw ArgumentOutOfRangeException.
        /// </summary>
        private string ExecuteSpaces(IList<object> parameters)
        {
            if (parameters == null || parameters.Count == 0 || parameters[0] == null)
            {
                return string.Empty;
            }

            var numberOfChars = 0;
            if (!int.TryParse(parameters[0].ToString(), out numberOfChars))
            {
                return string.Empty;
            }

            return string.Empty.PadLeft(numberOfChars);
        }

        /// <summary>
        /// True when the text of parameter 0 parses as a double in the current culture; null or no
        /// parameters give false.
        /// </summary>
        private bool ExecuteIsNumber(IList<object> parameters)
        {
            if (parameters == null || parameters.Count == 0 || parameters[0] == null)
            {
                return false;
            }

            var valueAsDouble = 0.0;

            return double.TryParse(parameters[0].ToString(), out valueAsDouble);
        }

        /// <summary>
        /// Returns the source row id of the row being evaluated, as text, taken from the
        /// ExceptionBag stored under CURRENT_RULE_DATA. That entry must be in LocalMemory before
        /// this built-in runs.
        /// </summary>
        private object ExecuteGetUniqueRowId(IList<object> parameters)
        {
            MemoryParameter ruleDataParameter = LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA);
            ExceptionBag dataForCurrentRule = (ExceptionBag)ruleDataParameter.Value;

            return dataForCurrentRule.SourceRowId.ToString();
        }

        /// <summary>
        /// Returns parameter 0 minus parameter 1. Fewer than two parameters, or values that
        /// Convert.ToDecimal rejects, give 0; a null or blank entry anywhere in the list gives
        /// null. For example, "10" and "3.5" give 6.5. Entries after the second are checked for
        /// blanks but not subtracted.
        /// </summary>
        private decimal? ExecuteSubtract(IList<object> parameters)
        {
            if (parameters == null || parameters.Count < 2)
            {
                return new decimal(0);
            }

            if (ContainsNullNumber(parameters))
            {
                return null;
            }

            try
            {
                decimal decOne = Convert.ToDecimal(parameters[0]);
                decimal decTwo = Convert.ToDecimal(parameters[1]);

                return decOne - decTwo;
            }
            catch
            {
                return new decimal(0);
            }
        }

        /// <summary>
        /// Sums every parameter as a decimal. Any null or blank value returns null at once, and an
        /// empty list gives 0. A conversion failure, or a null list, is caught and gives 0. For
        /// example, "1", 2 and "3.5" give 6.5.
        /// </summary>
        private decimal? ExecuteAddMultiple(IList<object> parameters)
        {
            try
            {
                decimal total = new decimal(0);
                foreach (var parameter in parameters)
                {
                    if (RepresentsNullNumber(parameter))
                    {
                        return null;
                    }

                    total += Convert.ToDecimal(parameter);
                }

                return total;
            }
            catch
            {
                return new decimal(0);
            }
        }

        /// <summary>
        /// True when any element is null or a blank string, as judged by RepresentsNullNumber.
        /// </summary>
        private static bool ContainsNullNumber(IList<object> parameters)
        {
            foreach (var parameter in parameters)
            {
                if (RepresentsNullNumber(parameter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any element is null; blank strings do not count here.
        /// </summary>
        private static bool ContainsNull(IList<object> parameters)
        {
            foreach (var parameter in parameters)
            {
                if (parameter == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Treats null and whitespace-only strings as a missing number. A non-string object is
        /// never treated as missing, so "  " is missing while "0" and 0 are not.
        /// </summary>
        private static bool RepresentsNullNumber(object parameter)
        {
            if (parameter == null)
            {
                return true;
            }

            if (parameter.GetType() == typeof(string) && string.IsNullOrEmpty(((string)parameter).Trim()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds exactly two parameters. Any other count, or a value that cannot be converted, gives
        /// 0; a null or blank value gives null. For example, 2 and "0.5" give 2.5.
        /// </summary>
        private decimal? ExecuteAdd(IList<object> parameters)
        {
            if (parameters == null || parameters.Count != 2)
            {
                return new decimal(0);
            }

            if (ContainsNullNumber(parameters))
            {
                return null;
            }

            try
            {
                decimal decOne = Convert.ToDecimal(parameters[0]);
                decimal decTwo = Convert.ToDecimal(parameters[1]);

                return decOne + decTwo;
            }
            catch
            {
                return new decimal(0);
            }
        }

        /// <summary>
        /// Counts parameters that are boxed booleans with the value true. Strings such as "True"
        /// are not counted.
        /// </summary>
        public static int ExecuteCountTrue(IList<object> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return 0;
            }

            var count = 0;
            foreach (var parameter in parameters)
            {
                if (parameter is bool && (bool)parameter)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Tests whether parameter 1 equals one of the comma-separated items in parameter 0. The
        /// match is exact and case-sensitive with no trimming: "A,B" contains "B", but "A, B" does
        /// not, since its second item is " B". Both values must be strings or the casts throw, and
        /// a null or empty value gives false.
        /// </summary>
        public static bool ExecuteInList(IList<object> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return false;
            }

            var list = (string)parameters[0];
            var myString = (string)parameters[1];

            if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(myString))
            {
                return false;
            }

            foreach (string listItem in list.Split(','))
            {
                if (listItem == myString)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the comma-separated items in parameter 0 by splitting, so empty items count:
        /// "a,b,,c" gives 4 and "a" gives 1. Null, empty or no parameters give 0.
        /// </summary>
        public static int ExecuteListSize(IList<object> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return 0;
            }

            var list = (string)parameters[0];

            if (string.IsNullOrEmpty(list))
            {
                return 0;
            }

            return list.Split(',').Length;
        }

        /// <summary>
        /// Parses parameter 0 as a date in the current culture and formats it with the .NET format
        /// string in parameter 1. Anything other than exactly two parameters, a blank value, an
        /// unparseable date or an invalid format gives null.
        /// </summary>
        public static string ExecuteFormatDate(IList<object> parameters)
        {
            string formattedDate = null;
            if (parameters.Count != 2)
            {
                return formattedDate;
            }

            var sourceDate = (string)parameters[0];
            var format = (string)parameters[1];

            if (string.IsNullOrEmpty(sourceDate) || string.IsNullOrEmpty(format))
            {
                return formattedDate;
            }

            DateTime sourceDateAsDate;
            if (!DateTime.TryParse(sourceDate, out sourceDateAsDate))
            {
                return formattedDate;
            }

            try
            {
                formattedDate = sourceDateAsDate.ToString(format);
                // An output identical to the format string means no part of the format was read as
                // a date field, so that case is also reported as null.
                if (formattedDate == format)
                {
                    formattedDate = null;
                }
            }
            catch
            {
                formattedDate = null;
            }

            return formattedDate;
        }

        /// <summary>
        /// ORs the parameters after Convert.ToBoolean. Once a true is seen, || skips converting the
        /// rest. An empty list gives false, and null counts as false.
        /// </summary>
        public static bool ExecuteOr(IList<object> parameters)
        {
            var result = false;
            foreach (var parameter in parameters)
            {
                result = result || Convert.ToBoolean(parameter);
            }

            return result;
        }

        /// <summary>
        /// ANDs the parameters, and once a false is seen, &amp;&amp; skips converting the rest. An
        /// empty list gives true and null counts as false. Strings must be "True" or "False" (in
        /// any case), or the conversion throws.
        /// </summary>
        public static bool ExecuteAnd(IList<object> parameters)
        {
            var result = true;
            foreach (var parameter in parameters)
            {
                result = result && Convert.ToBoolean(parameter);
            }

            return result;
        }

        /// <summary>
        /// Compares parameter 0 with parameter 2 as text, using the operator in parameter 1 (=,
        /// NOT=, &lt; or &gt;). A null on either side gives false before the operator is checked.
        /// Equality is ordinal and case-sensitive, while &lt; and &gt; use string.CompareTo, which
        /// is culture-aware.
        /// </summary>
        public static bool ExecuteCompareText(IList<object> parameters)
        {
            if (parameters[0] == null)
            {
                return false;
            }

            if (parameters[2] == null)
            {
                return false;
            }

            var op = Convert.ToString(parameters[1]);
            var one = Convert.ToString(parameters[0]);
            var two = Convert.ToString(parameters[2]);
            switch (op)
            {
                case "=":
                    return TestEquality(one, two);
                case "NOT=":
                    return !TestEquality(one, two);
                case "<":
                    return TestLessThan(one, two);
                case ">":
                    return TestGreaterThan(one, two);
                default:
                    throw new ArgumentException(string.Format("The logic parameter value '{0}' is not supported.", op));
            }
        }

        /// <summary>
        /// Parses with the current culture first and falls back to the invariant culture with
        /// NumberStyles.Float. So "1.5E3", which the default Number style rejects, becomes 1500.
        /// Text that neither attempt accepts throws InvalidCastException.
        /// </summary>
        private static decimal ConvertToDecimal(string value)
        {
            var result = new decimal(0);

            if (!decimal.TryParse(value, out result))
            {
                if (!decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out result))
                {
                    throw new InvalidCastException(string.Format("{0} is not valid number.", value));
                }
            }

            return result;
        }

        /// <summary>
        /// The numeric counterpart of CompareText: a blank or null side gives false, and both sides
        /// go through ConvertToDecimal. Decimal equality compares by value, so "1.0" = "1.00" is
        /// true.
        /// </summary>
        private static bool ExecuteCompareNumber(IList<object> parameters)
        {
            if (RepresentsNullNumber(parameters[0]))
            {
                return false;
            }

            if (RepresentsNullNumber(parameters[2]))
            {
                return false;
            }

            var op = Convert.ToString(parameters[1]);
            var one = ConvertToDecimal(parameters[0].ToString());
            var two = ConvertToDecimal(parameters[2].ToString());
            switch (op)
            {
                case "=":
                    return TestEquality(one, two);
                case "NOT=":
                    return !TestEquality(one, two);
                case "<":
                    return TestLessThan(one, two);
                case ">":
                    return TestGreaterThan(one, two);
                default:
                    throw new ArgumentException(string.Format("The logic parameter value '{0}' is not supported.", op));
            }
        }

        /// <summary>
        /// A null date converts to DateTime.MinValue and so compares as the earliest possible date.
        /// Unparseable text throws FormatException, and unknown operators throw ArgumentException.
        /// </summary>
        private bool ExecuteCompareDate(IList<object> parameters)
        {
            var op = Convert.ToString(parameters[1]);
            var one = Convert.ToDateTime(parameters[0]);
            var two = Convert.ToDateTime(parameters[2]);
            switch (op)
            {
                case "=":
                    return TestEquality(one, two);
                case "NOT=":
                    return !TestEquality(one, two);
                case "<":
                    return TestLessThan(one, two);
                case ">":
                    return TestGreaterThan(one, two);
                default:
                    throw new ArgumentException(string.Format("The logic parameter value '{0}' is not supported.", op));
            }
        }

        /// <summary>
        /// Uses the boxed values' own Equals, so decimals and dates compare by value and strings
        /// compare ordinally.
        /// </summary>
        private static bool TestEquality(object valueOne, object valueTwo)
        {
            return valueOne.Equals(valueTwo);
        }

        /// <summary>
        /// Both values must be of the same comparable type; the callers pass two strings, two
        /// decimals or two DateTimes.
        /// </summary>
        private static bool TestLessThan(IComparable valueOne, IComparable valueTwo)
        {
            return valueOne.CompareTo(valueTwo) == -1;
        }

        private static bool TestGreaterThan(IComparable valueOne, IComparable valueTwo)
        {
            return valueOne.CompareTo(valueTwo) == 1;
        }

        private object ExecuteTrim(IList<object> parameters)
        {
            // Convert.ToString turns null into an empty string, so a missing value trims to ""
            // instead of throwing.
            var toTrim = Convert.ToString(parameters[0]);
            return toTrim.Trim();
        }

        /// <summary>
        /// Returns the first N characters, with N from parameter 1, so "ABCDE" with 2 gives "AB".
        /// An N at or beyond the length returns the text unchanged.
        /// </summary>
        private string ExecuteLeft(IList<object> parameters)
        {
            var text = Convert.ToString(parameters[0]);
            var stop = Convert.ToInt32(parameters[1]);

            if (stop < text.Length)
            {
                return text.Substring(0, stop);
            }

            return text;
        }

        /// <summary>
        /// Returns the last N characters: "ABCDE" with 2 starts at 5-2=3 and gives "DE". An N
        /// longer than the text makes start negative, and the whole text is returned.
        /// </summary>
        private string ExecuteRight(IList<object> parameters)
        {
            var text = Convert.ToString(parameters[0]);
            var take = Convert.ToInt32(parameters[1]);
            var start = text.Length - take;
            if (0 <= start)
            {
                return text.Substring(start, take);
            }

            return text;
        }

        /// <summary>
        /// Upper-cases with the current culture; null becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private string ExecuteUpper(IList<object> parameters)
        {
            var text = Convert.ToString(parameters[0]);
            return text.ToUpper();
        }

        /// <summary>
        /// Title-cases with the invariant culture, so "hello world" gives "Hello World". Words
        /// already in all capitals, such as "ABC", are left as they are by ToTitleCase.
        /// </summary>
        private string ExecuteCapitalize(IList<object> parameters)
        {
            var text = Convert.ToString(parameters[0]);
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text);
        }

        /// <summary>
        /// Returns the absolute value of parameter 0 as a decimal, so "-4.2" gives 4.2. Null or
        /// blank gives null.
        /// </summary>
        private decimal? ExecuteAbsolute(IList<object> parameters)
        {
            if (RepresentsNullNumber(parameters[0]))
            {
                return null;
            }

            var number = Convert.ToDecimal(parameters[0]);
            return Math.Abs(number);
        }

        /// <summary>
        /// Returns the largest numeric parameter. Nulls and empty strings are skipped, but a
        /// whitespace-only string is not and reaches Convert.ToDecimal. With nothing left, the
        /// result is decimal.MinValue rather than null.
        /// </summary>
        private decimal ExecuteMaxValue(IList<object> parameters)
        {
            var max = decimal.MinValue;
            foreach (var parameter in parameters)
            {
                if (parameter == null)
                {
                    continue;
                }

                if ((parameter is string) && (string.IsNullOrEmpty(Convert.ToString(parameter))))
                {
                    continue;
                }

                var number = Convert.ToDecimal(parameter);
                if (max < number)
                {
                    max = number;
                }
            }

            return max;
        }

        /// <summary>
        /// Returns the smallest numeric parameter, skipping nulls and empty strings. With nothing
        /// left, the result is decimal.MaxValue rather than null.
        /// </summary>
        private decimal ExecuteMinValue(IList<object> parameters)
        {
            var min = decimal.MaxValue;
            foreach (var parameter in parameters)
            {
                if (parameter == null)
                {
                    continue;
                }

                if ((parameter is string) && (string.IsNullOrEmpty(Convert.ToString(parameter))))
                {
                    continue;
                }

                var number = Convert.ToDecimal(parameter);
                if (number < min)
                {
                    min = number;
                }
            }

            return min;
        }

        private decimal? ExecuteMedian(IList<object> parameters)
        {
            var numbers = new List<decimal>();

            foreach (var parameter in parameters)
            {
                if (RepresentsNullNumber(parameter))
                {
                    continue;
                }

                numbers.Add(Convert.ToDecimal(parameter));
            }

            // Blanks are skipped before sorting. For example, 3, 1, 2 sorts to 1, 2, 3 and gives
            // 2, while 1, 2, 3, 4 gives (2 + 3) / 2 = 2.5; only blanks give null, as in Average.
            if (numbers.Count == 0)
            {
                return null;
            }

            numbers.Sort();

            // With an odd count, the middle index is count/2, so five values use index 2. With an
            // even count, indexes count/2 and count/2-1 are averaged, so four values use indexes 2
            // and 1.
            if (numbers.Count % 2 > 0)
            {
                var middle = numbers.Count / 2;
                return numbers[middle];
            }
            else
            {
                var middle = numbers.Count / 2;
                var littleMiddle = middle - 1;
                return (numbers[middle] + numbers[littleMiddle]) / 2;
            }
        }

        /// <summary>
        /// Returns the Nth value, where N is 1-based and taken from parameter 0, after sorting
        /// parameters 2 onward. The sort is ascending when parameter 1 is 0 and descending
        /// otherwise. For example, 2, 1, 5, 9, 7 sorts to 9, 7, 5 and gives 7. A position above the
        /// count throws IndexOutOfRangeException; zero or a negative value passes the check and
        /// fails on the list indexer.
        /// </summary>
        private decimal ExecuteNthValue(IList<object> parameters)
        {
            var position = Convert.ToInt32(parameters[0]);
            var direction = Convert.ToInt32(parameters[1]);
            var numberList = new List<decimal>();
            for (var n = 2; n < parameters.Count; n++)
            {
                var number = Convert.ToDecimal(parameters[n]);
                numberList.Add(number);
            }

            List<decimal> sortedNumbers;
            switch (direction)
            {
                case 0:
                    sortedNumbers = numberList.OrderBy(v => v).ToList();
                    break;

                default:
                    sortedNumbers = numberList.OrderByDescending(v => v).ToList();
                    break;
            }

            if (position <= sortedNumbers.Count)
            {
                return sortedNumbers[position - 1];
            }

            throw new IndexOutOfRangeException(
                string.Format("The provided position {0} is not a valid position for the list.", position));
        }

        /// <summary>
        /// Rounds parameter 0 by the mode in parameter 1: 1 is Math.Round to even (2.5 gives 2), 2
        /// truncates (-2.7 gives -2), 3 floors (-2.7 gives -3) and 4 takes the ceiling. Mode 5
        /// rounds away from zero (2.1 gives 3, -2.1 gives -3). Null or blank input gives null, and
        /// other modes throw ApplicationException.
        /// </summary>
        private decimal? ExecuteRound(IList<object> parameters)
        {
            if (RepresentsNullNumber(parameters[0]))
            {
                return null;
            }

            var type = Convert.ToInt32(parameters[1]);
            var number = Convert.ToDecimal(parameters[0]);

            switch (type)
            {
                case 1:
                    return Math.Round(number);
                case 2:
                    return Math.Truncate(number);
                case 3:
                    return Math.Floor(number);
                case 4:
                    return Math.Ceiling(number);
                case 5:
                    if (0 < number)
                    {
                        return Math.Ceiling(number);
                    }

                    return Math.Floor(number);
                default:
                    throw new ApplicationException("Invalid rounding type: " + type);
            }
        }

        /// <summary>
        /// Returns parameter 1 or parameter 2 according to the truth of parameter 0. Both branches
        /// were already evaluated when the parameter list was built, so IIF selects between results
        /// and does not skip any work.
        /// </summary>
        private object ExecuteIIf(IList<object> parameters)
        {
            var evaluation = Convert.ToBoolean(parameters[0]);

            if (evaluation)
            {
                return parameters[1];
            }

            return parameters[2];
        }

        private object ExecuteSysDateTime()
        {
            // Returns the current time in UTC, not local time.
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Takes a majority vote across parameters 1 onward, where parameter 0 is the minimum
        /// number of agreeing sources. Nulls and blanks are set aside. If every value is blank the
        /// result is null; if the top count reaches the minimum, that number is returned; otherwise
        /// the result is an empty string. For example, with a minimum of 2, the values 5, 5, 7 give
        /// 5, while a minimum of 3 gives "".
        /// </summary>
        private object ExecuteSourceMajorityNumber(IList<object> parameters)
        {
            var requiredCount = Convert.ToInt32(parameters[0]);
            var numberValues = new List<decimal>();
            var nullCount = 0;
            for (var n = 1; n < parameters.Count; n++)
            {
                if (RepresentsNullNumber(parameters[n]))
                {
                    nullCount++;
                    continue;
                }

                numberValues.Add(Convert.ToDecimal(parameters[n]));
            }

            // With only the required count and no values, both sides are 0, so null is returned.
            if (nullCount == parameters.Count - 1)
            {
                return null;
            }

            var occurance = new Dictionary<decimal, int>();
            foreach (var number in numberValues)
            {
                if (occurance.ContainsKey(number))
                {
                    occurance[number]++;
                    continue;
                }
                occurance.Add(number, 1);
            }

            var hotCount = int.MinValue;
            var hotNumber = decimal.MinValue;
            foreach (var number in occurance.Keys)
            {
                // Only a strictly higher count replaces the leader, so on a tie the value met
                // first in the dictionary's enumeration wins.
                if (hotCount < occurance[number])
                {
                    hotNumber = number;
                    hotCount = occurance[number];
                }
            }

            if (requiredCount <= hotCount)
            {
                return hotNumber;
            }

            return string.Empty;
        }

        /// <summary>
        /// The text version of the majority vote. Only null counts as missing, so empty strings
        /// take part as ordinary values, and matching is exact and case-sensitive.
        /// </summary>
        private object ExecuteSourceMajorityText(IList<object> parameters)
        {
            var requiredCount = Convert.ToInt32(parameters[0]);
            var textValues = new List<string>();
            var nullCount = 0;
            for (var n = 1; n < parameters.Count; n++)
            {
                if (parameters[n] == null)
                {
                    nullCount++;
                    continue;
                }

                textValues.Add(Convert.ToString(parameters[n]));
            }

            if (nullCount == parameters.Count - 1)
            {
                return null;
            }

            var occurance = new Dictionary<string, int>();
            foreach (var text in textValues)
            {
                if (occurance.ContainsKey(text))
                {
                    occurance[text]++;
                    continue;
                }
                occurance.Add(text, 1);
            }

            var hotCount = int.MinValue;
            string hotText = null;
            foreach (var text in occurance.Keys)
            {
                if (hotCount < occurance[text])
                {
                    hotText = text;
                    hotCount = occurance[text];
                }
            }

            if (requiredCount <= hotCount)
            {
                return hotText;
            }

            return string.Empty;
        }

        /// <summary>
        /// The date version: blanks are set aside through RepresentsNullNumber and other values go
        /// through Convert.ToDateTime, so the same instant written in different text forms counts
        /// as one value.
        /// </summary>
        private object ExecuteSourceMajorityDate(IList<object> parameters)
        {
            var requiredCount = Convert.ToInt32(parameters[0]);
            var dateValues = new List<DateTime>();
            var nullCount = 0;
            for (var n = 1; n < parameters.Count; n++)
            {
                if (RepresentsNullNumber(parameters[n]))
                {
                    nullCount++;
                    continue;
                }

                dateValues.Add(Convert.ToDateTime(parameters[n]));
            }

            if (nullCount == parameters.Count - 1)
            {
                return null;
            }

            var occurance = new Dictionary<DateTime, int>();
            foreach (var date in dateValues)
            {
                if (occurance.ContainsKey(date))
                {
                    occurance[date]++;
                    continue;
                }
                occurance.Add(date, 1);
            }

            var hotCount = int.MinValue;
            var hotDate = DateTime.MinValue;
            foreach (var date in occurance.Keys)
            {
                if (hotCount < occurance[date])
                {
                    hotDate = date;
                    hotCount = occurance[date];
                }
            }

            if (requiredCount <= hotCount)
            {
                return hotDate;
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks parameter 0 against the exact format in parameter 1, in the current culture.
        /// Every lowercase m is turned into M, so "dd/mm/yyyy" works as day/month/year and a format
        /// cannot ask for minutes with m.
        /// </summary>
        private bool ExecuteIsDate(IList<object> parameters)
        {
            string dateString = Convert.ToString(parameters[0]);
            string format = Convert.ToString(parameters[1]);
            string upperCaseFormat = format.Replace('m', 'M');
            DateTime dt;
            return DateTime.TryParseExact(dateString, upperCaseFormat, null, DateTimeStyles.None, out dt);
        }

        /// <summary>
        /// Parses parameter 0 with parameter 1 after lower-casing the whole format and turning m
        /// into M, so "DD/MM/YYYY" becomes "dd/MM/yyyy". Blank input gives null. A failed parse
        /// returns DateTime.MinValue, the default that TryParseExact leaves in its out value, since
        /// that value is returned either way.
        /// </summary>
        private DateTime? ExecuteSourceDateConvert(IList<object> parameters)
        {
            if (RepresentsNullNumber(parameters[0]))
            {
                return null;
            }

            string text = Convert.ToString(parameters[0]);
            string format = Convert.ToString(parameters[1]);
            string lessCaseFormat = format.ToLower();
            string upperCaseFormat = lessCaseFormat.Replace('m', 'M');
            DateTime datevalue;
            DateTime.TryParseExact(text, upperCaseFormat, null, DateTimeStyles.None, out datevalue);
            return datevalue;
        }

        /// <summary>
        /// Like SourceDateConvert, but the format is used exactly as given, case included, and a
        /// blank format also gives null. A failed parse returns DateTime.MinValue.
        /// </summary>
        private DateTime? ExecuteSourceDateTimeConvert(IList<object> parameters)
        {
            if (RepresentsNullNumber(parameters[0]) || RepresentsNullNumber(parameters[1]))
            {
                return null;
            }

            string text = Convert.ToString(parameters[0]);
            string format = Convert.ToString(parameters[1]);
            DateTime datevalue;
            DateTime.TryParseExact(text, format, null, DateTimeStyles.None, out datevalue);
            return datevalue;
        }

        /// <summary>
        /// Formats parameter 0 as a decimal with the .NET format in parameter 1 in the current
        /// culture, so 3.14159 with "0.00" gives "3.14". Null or blank gives null.
        /// </summary>
        private string ExecuteFormatNumber(IList<object> parameters)
        {
            if (RepresentsNullNumber(parameters[0]))
            {
                return null;
            }

            var valueToFormat = Convert.ToDecimal(parameters[0]);
            var formatString = Convert.ToString(parameters[1]);

            return valueToFormat.ToString(formatString);
        }

        /// <summary>
        /// Parses parameter 0 with custom separators: parameter 1 is the group separator and
        /// parameter 2 the decimal separator. A blank separator keeps the default of a new
        /// NumberFormatInfo. For example, "1.234,56" with "." and "," gives 1234.56.
        /// </summary>
        private decimal? ExecuteToNumber(IList<object> parameters)
        {
            if (RepresentsNullNumber(parameters[0]))
            {
                return null;
            }

            var valueToChange = parameters[0];
            var thousandSeparator = Convert.ToString(parameters[1]);
            var decimalSeperator = Convert.ToString(parameters[2]);

            var numberFormatProvider = new NumberFormatInfo();
            if (!string.IsNullOrEmpty(thousandSeparator))
            {
                numberFormatProvider.NumberGroupSeparator = thousandSeparator;
            }

            if (!string.IsNullOrEmpty(decimalSeperator))
            {
                numberFormatProvider.NumberDecimalSeparator = decimalSeperator;
            }

            // Values whose text contains an e or E go through decimal.Parse with
            // NumberStyles.Float, which does not allow group separators. With no separators given,
            // the invariant culture is used, so "1.5E3" gives 1500.
            if (valueToChange.ToString().ToLower().Contains('e'))
            {
                if (string.IsNullOrEmpty(thousandSeparator) && string.IsNullOrEmpty(decimalSeperator))
                {
                    numberFormatProvider = NumberFormatInfo.InvariantInfo;
                }

                return decimal.Parse(valueToChange.ToString(), NumberStyles.Float, numberFormatProvider);
            }

            // For strings, Convert.ToDecimal with a provider parses with the Number style, which
            // allows group separators; numeric values are converted directly.
            return Convert.ToDecimal(valueToChange, numberFormatProvider);
        }

        /// <summary>
        /// Formats parameter 0, converted with Convert.ToDateTime, using parameter 1 with each
        /// lowercase m turned into M, so "dd/mm/yyyy" prints day/month/year.
        /// </summary>
        private string ExecuteToDate(IList<object> parameters)
        {
            var inputDate = Convert.ToDateTime(parameters[0]);
            string format = Convert.ToString(parameters[1]);

            string lowerCaseFormat = format.Replace('m', 'M');

            return inputDate.ToString(lowerCaseFormat);
        }

        /// <summary>
        /// Returns the absolute difference between two dates in the unit from parameter 2: 0 for
        /// days, 1 for hours, 2 for minutes, 3 for seconds. Fractions are kept, so dates 36 hours
        /// apart give 1.5 in days. Other unit codes throw ApplicationException.
        /// </summary>
        private double ExecuteDateDiff(IList<object> parameters)
        {
            var one = Convert.ToDateTime(parameters[0]);
            var two = Convert.ToDateTime(parameters[1]);
            var returnUnits = Convert.ToInt32(parameters[2]);

            var timeSpan = one - two;

            double diff;
            switch (returnUnits)
            {
                case 0:
                    diff = timeSpan.TotalDays;
                    break;

                case 1:
                    diff = timeSpan.TotalHours;
                    break;

                case 2:
                    diff = timeSpan.TotalMinutes;
                    break;

                case 3:
                    diff = timeSpan.TotalSeconds;
                    break;

                default:
                    throw new ApplicationException("Invalid return units type");
            }

            return Math.Abs(diff);
        }

        /// <summary>
        /// Builds its arguments from the rule's own configured parameters rather than the passed
        /// list. Argument 1 must be an ICollection&lt;object&gt;, and membership uses the elements'
        /// Equals.
        /// </summary>
        private object ExecuteInList(LogicRule rule)
        {
            var parameters = this.GetParameterListFromRuleParameters(rule);

            object obj = parameters[0];
            var searchIn = (ICollection<object>)parameters[1];

            return searchIn.Contains(obj);
        }

        /// <summary>
        /// True when parameter 0 is null, empty or whitespace; Convert.ToString maps null to an
        /// empty string.
        /// </summary>
        private object ExecuteIsMissing(IList<object> parameters)
        {
            var text = Convert.ToString(parameters[0]).Trim();
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Parameter 0 must be a string or null, since the cast sits outside the try and throws on
        /// other types. Null converts to 0 and gives true, and "0.00" gives true. "" or "abc" raise
        /// FormatException and give false.
        /// </summary>
        private object ExecuteIsZero(IList<object> parameters)
        {
            object value = (string)parameters[0];
            try
            {
                var number = Convert.ToDecimal(value);
                return number == 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when parameter 0 converts to a negative decimal. Null converts to 0 and gives
        /// false, and unparseable text gives false. Other conversion errors, such as overflow, are
        /// not caught here.
        /// </summary>
        private object ExecuteIsNegative(IList<object> parameters)
        {
            try
            {
                var number = Convert.ToDecimal(parameters[0]);
                return number < 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// A value is stale when the dates in parameters 1 and 2 are more than parameter 3 whole
        /// days apart, in either order. Missing dates, or any failure, count as stale.
        /// TimeSpan.Days drops the fraction, so 3 days 20 hours against a limit of 3 gives false.
        /// </summary>
        private object ExecuteIsStale(IList<object> parameters)
        {
            if (parameters[1] == null || parameters[2] == null)
            {
                return true;
            }

            try
            {
                var attribute = (string)parameters[0];
                var firstDate = Convert.ToDateTime(parameters[1]);
                var secondDate = Convert.ToDateTime(parameters[2]);
                var maximumDays = Convert.ToInt32(parameters[3]);
                return Math.Abs(secondDate.Subtract(firstDate).Days) > maximumDays;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Multiplies all parameters starting from 1, so an empty list gives 1. A null or blank
        /// value gives null, and a failure gives the integer 0 rather than a decimal. For example,
        /// 2 and "1.5" give 3.0.
        /// </summary>
        private object ExecuteMultiply(IList<object> parameters)
        {
            try
            {
                decimal product = new decimal(1);
                foreach (var parameter in parameters)
                {
                    if (RepresentsNullNumber(parameter))
                    {
                        return null;
                    }

                    product *= Convert.ToDecimal(parameter);
                }

                return product;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Divides parameter 0 by parameter 1, so "7" and "2" give 3.5. Fewer than two values, a
        /// blank anywhere, a zero divisor or bad text all give null.
        /// </summary>
        private object ExecuteDivide(IList<object> parameters)
        {
            try
            {
                if (parameters.Count < 2 || ContainsNullNumber(parameters))
                {
                    return null;
                }

                var dividend = Convert.ToDecimal(parameters[0]);
                var divisor = Convert.ToDecimal(parameters[1]);
                return dividend / divisor;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the mean of the non-blank parameters, so "2", "" and "4" give (2+4)/2=3. If all
        /// are blank, the result is null. Non-numeric text throws, because nothing is caught here.
        /// </summary>
        private object ExecuteAverage(IList<object> parameters)
        {
            decimal total = new decimal(0);
            int count = 0;
            foreach (var parameter in parameters)
            {
                if (RepresentsNullNumber(parameter))
                {
                    continue;
                }

                total += Convert.ToDecimal(parameter);
                count++;
            }

            if (count == 0)
            {
                return null;
            }

            return total / count;
        }

        /// <summary>
        /// Looks parameter 0 up in the lookup table named by parameter 1, scoped by the source
        /// entity and target attribute of the current rule data; LookupCalculationHelper performs
        /// the lookup itself.
        /// </summary>
        private object ExecuteLookup(IList<object> parameters)
        {
            var value = Convert.ToString(parameters[0]);
            var table = Convert.ToString(parameters[1]);

            MemoryParameter ruleDataParameter = this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA);
            ExceptionBag dataForCurrentRule = (ExceptionBag)ruleDataParameter.Value;

            return LookupCalculationHelper.LookUp(value, this._svc, table, dataForCurrentRule.SourceEntityId, dataForCurrentRule.TargetAttributeId);
        }

        /// <summary>
        /// Tests whether parameter 0 is present in the lookup table named by parameter 1, scoped
        /// the same way as Lookup.
        /// </summary>
        private object ExecuteIsInLookup(IList<object> parameters)
        {
            var value = Convert.ToString(parameters[0]);
            var table = Convert.ToString(parameters[1]);

            MemoryParameter ruleDataParameter = this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA);
            ExceptionBag dataForCurrentRule = (ExceptionBag)ruleDataParameter.Value;

            return LookupCalculationHelper.IsInLookup(value, this._svc, table, dataForCurrentRule.SourceEntityId, dataForCurrentRule.TargetAttributeId);
        }

        /// <summary>
        /// Maps a code of one type to another. The parameters are the primary code, its code type,
        /// the wanted mapped code type and the mapping type, passed to LookupCalculationHelper in
        /// that order.
        /// </summary>
        private object ExecuteLookupGetMappedCode(IList<object> parameters)
        {
            var primaryCode = Convert.ToString(parameters[0]);
            var primaryCodeType = Convert.ToString(parameters[1]);
            var mappedCodeType = Convert.ToString(parameters[2]);
            var mappingType = Convert.ToString(parameters[3]);

            return LookupCalculationHelper.LookupGetMappedCode(primaryCode, primaryCodeType, mappedCodeType, mappingType, this._svc);
        }

        /// <summary>
        /// Decodes a code in a named, versioned lookup; the parameters are the lookup name, the
        /// version and the code.
        /// </summary>
        private object ExecuteLookupDecode(IList<object> parameters)
        {
            string lookupName = Convert.ToString(parameters[0]);
            string lookupVersion = Convert.ToString(parameters[1]);
            string code = Convert.ToString(parameters[2]);

            return LookupCalculationHelper.LookupDecode(lookupName, lookupVersion, code, this._svc);
        }

        /// <summary>
        /// True when the row whose attribute equals parameter 0 carries the tag given by parameter
        /// 2 under a tag rule for its entity. Parameter 1 must be a four-part
        /// schema.source.entity.attribute name; any other shape, or an unknown schema, gives false.
        /// </summary>
        private object ExecuteIsInScope(IList<object> parameters)
        {
            var value = Convert.ToString(parameters[0]);
            var scope = Convert.ToString(parameters[1]);
            var scopeLabels = Convert.ToString(parameters[2]);

            MemoryParameter ruleDataParameter = this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA);
            ExceptionBag dataForCurrentRule = (ExceptionBag)ruleDataParameter.Value;

            // Get source entity
            Entity sourceEntity = this._svc.Get<Entity>(dataForCurrentRule.SourceEntityId);

            var scopeParts = scope.Split('.');

            // Verify if the scope is in the form of schema.source.entity.attribute
            if (scopeParts.Length == 4)
            {
                Schema schema = this._svc.Schemas[scopeParts[0]];
                if (schema == null)
                {
                    return false;
                }

                Entity entity = null;
                // For the ldm schema, the entity comes from the shared LDM model; for other
                // schemas it comes from the named schema. Both use part 2, and part 1 takes no
                // part in the lookup.
                if (scopeParts[0].ToLower() == "ldm")
                {
                    entity = this._svc.LDM.Entities[scopeParts[2]];
                }
                else
                {
                    entity = schema.Entities[scopeParts[2]];
                }

                TALLENEX.TM.Framework.DDL.Attribute attriubte = entity.Attributes[scopeParts[3]];

                // Identifiers are bracketed names taken from metadata, and the compared values
                // travel as SQL parameters. A row is found when the entity's first primary key
                // column matches a tag_data ac_id whose tag rule targets "schema.entity" and whose
                // tag has tag_data equal to the labels.
                var sql = new StringBuilder();
                sql.AppendFormat("SELECT TOP 1 NULL ");

                // from
                sql.AppendFormat("FROM [{0}].[{1}] e ", schema.Name, entity.Name);
                sql.AppendFormat("INNER JOIN adm.tag_data atd ON e.[{0}] = atd.ac_id ", entity.PrimaryKeyAttributes[0].Name);
                sql.Append("INNER JOIN adm.tag_rule atr ON atd.tag_rule_id = atr.tag_rule_id AND atr.entity_name=@entityName ");
                sql.Append("INNER JOIN adm.tag at ON atr.tag_id = at.tag_id AND at.tag_data=@tagData ");

                // where
                sql.AppendFormat("WHERE e.[{0}]=@searchValue ", attriubte.Name);
                    
                using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();

                    using (var command = new SqlCommand(sql.ToString(), connection))
                    {
                        command.Parameters.Add("@searchValue", SqlDbType.NVarChar).Value = value;
                        command.Parameters.Add("@tagData", SqlDbType.NVarChar).Value = scopeLabels;
                        command.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = string.Format("{0}.{1}", schema.Name, entity.Name);

                        using (var reader = command.ExecuteReader())
                        { 
                            // Only the existence of a row matters, which is why the query selects
                            // TOP 1 NULL.
                            if (reader.HasRows)
                            {
                                return true;                        
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the value of the attribute in parameter 0 on the most recent earlier time-series
        /// row of the same LDM entity. The entity needs from_date and time_series_type attributes
        /// with values on the current row, and a matching attribute, named by parameter 1, that
        /// also has a value; if any is missing the result is null. Candidate rows must share the
        /// matching value and the time_series_type (when non-empty), have an earlier from_date, and
        /// be mapped from the source schema named in parameter 0.
        /// </summary>
        private object ExecuteGetPreviousTimeSeriesValue(IList<object> parameters)
        {
            string filterSourceName = string.Empty;

            var svc = new DDLService();
            using (var dc = new SimpleDataAccess((SqlConnection)svc.DataContext.Connection))
            {
                // Parameter 0 is read as ldm.source.entity.attribute: part 1 becomes the source
                // filter and part 2 picks the LDM entity.
                var entity = this.GetEntityFromAttributeName(parameters[0].ToString(), svc, out filterSourceName);

                TALLENEX.TM.Framework.DDL.Attribute tsDateAttribute = entity.Attributes.FirstOrDefault(a => a.AttributeName == "from_date");
                if (tsDateAttribute == null)
                {
                    return null;
                }

                object tsDateAttributeValue = this.GetAttributeValue(string.Format("ldm.{0}.{1}.{2}", filterSourceName, entity.EntityName, tsDateAttribute.AttributeName));

                if (tsDateAttributeValue == null)
                {
                    return null;
                }

                TALLENEX.TM.Framework.DDL.Attribute timeSeriesTypeAttribute = entity.Attributes.FirstOrDefault(a => a.AttributeName == "time_series_type");
                if (timeSeriesTypeAttribute == null)
                {
                    return null;
                }

                object timeSeriesTypeValue = this.GetAttributeValue(string.Format("ldm.{0}.{1}.{2}", filterSourceName, entity.EntityName, timeSeriesTypeAttribute.AttributeName));

                if (timeSeriesTypeValue == null)
                {
                    return null;
                }

                TALLENEX.TM.Framework.DDL.Attribute mathcingAttribute = entity.Attributes.FirstOrDefault(a => a.AttributeName == this.GetAttributeName(parameters[1].ToString()));

                if (mathcingAttribute == null)
                {
                    return null;
                }

                object mathcingAttributeValue = this.GetAttributeValue(parameters[1].ToString());
                if (mathcingAttributeValue == null)
                {
                    return null;
                }

                var select = new TALLENEX.TM.Framework.DDL.QueryBuilder.SelectQueryExpression(entity);
                // The current from_date is parsed with DateTime.Parse and written back as text for
                // a strict less-than match, so the current row itself is excluded.
                Criteria selectCriteria = new AND(
                    new MatchCriteria(select.FocusEntity.GetColumn(mathcingAttribute.AttributeLabel), ComparisonOperatorType.Equal, mathcingAttributeValue.ToString()),
                    new MatchCriteria(select.FocusEntity.GetColumn(tsDateAttribute.AttributeLabel), ComparisonOperatorType.LessThan, string.Format("{0:yyyy - MMM - dd HH:mm:ss}", DateTime.Parse(tsDateAttributeValue.ToString()))));

                if (string.IsNullOrEmpty(timeSeriesTypeValue.ToString()))
                {
                    select.AddCriteria(selectCriteria);
                }
                else
                {
                    select.AddCriteria(new AND(
                        selectCriteria,
                        new MatchCriteria(
                            select.FocusEntity.GetColumn(timeSeriesTypeAttribute.AttributeLabel),
                            ComparisonOperatorType.Equal,
                            timeSeriesTypeValue.ToString())));
                }

                // Sorting by from_date descending with TOP 1 leaves the nearest earlier row.
                select.AddSortOrder(tsDateAttribute.ToQueryAttribute(select.FocusEntity), SortOrderType.Descending);
                select.AddTopRowsRestriction(1);

                object value = null;
                // RestrictForSelectedSource adds the mapping joins and the @filterSourceName
                // condition to the generated SQL text.
                using (var command = new SqlCommand(this.RestrictForSelectedSource(select.ToString(), entity.EntityName, entity.PrimaryKeyAttributes[0].AttributeName), dc.Connection))
                {
                    command.Parameters.Add("@filterSourceName", SqlDbType.NVarChar).Value = filterSourceName;

                    using (var reader = command.ExecuteReader())
                    {
                        // The column read is the last part of parameter 0's dotted name. With TOP
                        // 1, at most one row is read, and no row leaves the result null.
                        while (reader.Read())
                        {
                            value = reader.GetValue(reader.GetOrdinal(this.GetAttributeName(parameters[0].ToString())));
                        }
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Returns the text after the last dot, so "ldm.src.price.close" gives "close". With no
        /// dot, LastIndexOf returns -1 and the whole string is returned.
        /// </summary>
        private string GetAttributeName(string parameter)
        {
            return parameter.Substring(
                parameter.LastIndexOf(".") + 1,
                parameter.Length - parameter.LastIndexOf(".") - 1);
        }

        /// <summary>
        /// Inserts joins to adm.mapping_link, mdm._entity and mdm._schema before every WHERE in the
        /// text, and prefixes the original condition with the schema-name filter. Only rows mapped
        /// from that source schema remain.
        /// </summary>
        private string RestrictForSelectedSource(string selectSql, string entityName, string entityPkName)
        {
            return selectSql.Replace("WHERE", string.Format(
            @"
            JOIN [adm].[mapping_link] m ON [{0}].[{1}] = m.[destination_row_id]
	        JOIN [mdm]._entity e ON m.source_entity_id=e.entity_id
	        JOIN [mdm]._schema s ON e.schema_id = s.schema_id
            WHERE s.schema_name=@filterSourceName AND ", entityName, entityPkName));
        }

        /// <summary>
        /// Splits a dotted name and returns the LDM entity named by part 2, with part 1 as the
        /// source name. Fewer than three parts make the array index throw.
        /// </summary>
        private Entity GetEntityFromAttributeName(string attributeName, DDLService ddlService, out string filterSourceName)
        {
            string[] arr = attributeName.Split('.');
            filterSourceName = arr[1];
            return ddlService.LDM.Entities[arr[2]];
        }

        /// <summary>
        /// Returns the attribute value in parameter 0 as it was at the date in parameter 1, read
        /// from the entity's history. Entities without a history entity, and keys with no history
        /// rows at all, fall back to the current value. A missing or unparseable date, a missing
        /// key value, or no history row on or before the date gives null.
        /// </summary>
        private object ExecuteGetHistoricalAttribute(IList<object> parameters)
        {
            DateTime toDate;
            string filterSourceName = string.Empty;

            var ddlService = new DDLService();

            var entity = this.GetEntityFromAttributeName(parameters[0].ToString(), ddlService, out filterSourceName);
            if (entity.HistoryEntity == null)
            {
                return this.GetAttributeValue(parameters[0].ToString());
            }

            if (parameters.Count < 2 || parameters[1] == null)
            {
                return null;
            }

            try
            {
                toDate = DateTime.Parse(parameters[1].ToString());
            }
            catch
            {
                return null;
            }

            // The key is read from the current row under schema.source.entity.primaryKey, with the
            // source taken from part 1 of parameter 0.
            string attributeDottedName = string.Format(
                "{0}.{1}.{2}.{3}", 
                entity.Schema.SchemaName, 
                filterSourceName, 
                entity.EntityName, 
                entity.PrimaryKeyAttributes[0].AttributeName);

            object attributeValue = this.GetAttributeValue(attributeDottedName);
            if (attributeValue == null)
            {
                return null;
            }

            var historyManager = new HistoryManager(entity);
            // History is fetched for the ten years up to the requested date.
            DataTable dataTable = historyManager.GetHistory(
                Convert.ToInt64(attributeValue), 
                toDate.AddYears(-10), 
                toDate);

            if (dataTable.Rows.Count == 0)
            {
                return this.GetAttributeValue(parameters[0].ToString());
            }

            // Takes the first row, in the order GetHistory returns them, whose log_date is on or
            // before the date, and returns its column named after the attribute.
            DataRow rowFromHistory = dataTable.AsEnumerable().FirstOrDefault(r => Convert.ToDateTime(r["log_date"]) <= toDate);
            if (rowFromHistory == null)
            {
                return null;
            }
            
            return rowFromHistory[this.GetAttributeName(parameters[0].ToString())];
        }

        /// <summary>
        /// Raises a business exception for the current row. Parameter 0 is the info text and
        /// parameter 1 the severity id. Parameter 2 is a message with {name} or {name|Label} marks,
        /// and parameters 3 onward are extra attribute names. With exceptions switched off, it
        /// returns true and raises nothing. Any failure, including one thrown by an event handler,
        /// returns false.
        /// </summary>
        private object ExecuteException(IList<object> parameters)
        {
            if (this.IsExceptionsOff())
            {
                return true;
            }

            try
            {
                MemoryParameter ruleDataParameter = LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA);
                ExceptionBag dataForCurrentRule = (ExceptionBag)ruleDataParameter.Value;

                var exceptionMessageWithMarks = Convert.ToString(parameters[2]);
                var valuesaggregatedAttrLabelsMessage = GetValuesMessage(exceptionMessageWithMarks);

                // Attributes named in the message come first and those from the arguments are
                // appended. The source attribute is therefore the first one marked in the message,
                // or the first argument when the message has no marks.
                var attrubuteNamesFromArguments = this.GetAttributeNamesFromParameters(parameters);

                var attributeNamesAndLabelsWithinMessage = this.TryGetAttributeNamesAndLabelsFromMarkedUpMessage(exceptionMessageWithMarks);
                attributeNamesAndLabelsWithinMessage.AddRange(attrubuteNamesFromArguments);

                var sourceAttributeName = GetSourceAttributeName(attributeNamesAndLabelsWithinMessage);

                dataForCurrentRule.ExceptionMessage = valuesaggregatedAttrLabelsMessage;
                dataForCurrentRule.ExceptionInfo = Convert.ToString(parameters[0]);
                dataForCurrentRule.ExceptionTypeId = (long)ExceptionType.Exception;
                dataForCurrentRule.SeverityId = Convert.ToInt64(parameters[1]);
                // The rule id is the one set by the enclosing conditional chain, or 0 when no
                // chain is running on this engine.
                dataForCurrentRule.RuleId = this._currentExecutingRuleId;

                // Retrieve the attributeId from the first attribute name in a message like {source_country_code}
                if (dataForCurrentRule.SourceAttributeId <= 0 &&  // the source attribute ID was not provided
                    !string.IsNullOrEmpty(sourceAttributeName) && // the first attribute name is recognized
                    (dataForCurrentRule.SourceEntity != null))    // the entity is valid
                {
                    // The four-part name is reduced to its attribute name and looked up in the
                    // source entity. An unknown name throws inside the try, and the method returns
                    // false.
                    dataForCurrentRule.SourceAttributeId =
                        dataForCurrentRule.SourceEntity
                        .Attributes[MetadataManager.GetAttributeNameFromFourPartsName(sourceAttributeName)]
                        .ID;
                }

                // Get the source attributes string representation
                dataForCurrentRule.AdditionalAttributes = this.GetExceptionAttributesString(attrubuteNamesFromArguments);

                // Invoke raise exception event
                if (this.RaiseBusinessException != null)
                {
                    // Subscribers receive the filled ExceptionBag. Without subscribers, the bag is
                    // still updated and true is returned.
                    this.RaiseBusinessException(this, new RaiseBusinessExceptionEventArgs(dataForCurrentRule));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the name before any | in the first entry, so "ldm.s.e.price|Price" gives
        /// "ldm.s.e.price". An empty or null list gives an empty string.
        /// </summary>
        private string GetSourceAttributeName(List<string> allSourceAttributeNamesAndLabels)
        {
            if (allSourceAttributeNamesAndLabels == null || allSourceAttributeNamesAndLabels.Count == 0)
            {
                return string.Empty;
            }

            return allSourceAttributeNamesAndLabels[0].Split('|')[0];
        }

        /// <summary>
        /// Builds the stored message: labels replace names inside the marks, and a list of
        /// label=value pairs is appended. For example, "Bad {ldm.s.e.price|Price}" with the value
        /// 12 gives "Bad {Price} , Price=12".
        /// </summary>
        private string GetValuesMessage(string markedUpMessage)
        {
            var attrNamesAndLabels = this.TryGetAttributeNamesAndLabelsFromMarkedUpMessage(markedUpMessage);

            var displayValuesForAttrNamesAndLabels = string.Empty;

            foreach (var attrNameAndLabel in attrNamesAndLabels)
            {
                var attrNameAndLabelParts = attrNameAndLabel.Split('|');
                var attrName    = attrNameAndLabelParts[0];
                var attrLabel   = string.Empty;

                if (attrNameAndLabelParts.Length > 1)
                {
                    attrLabel = attrNameAndLabelParts[1];
                }

                displayValuesForAttrNamesAndLabels = string.Format("{0}, {1}={2}", displayValuesForAttrNamesAndLabels, string.IsNullOrEmpty(attrLabel) ? attrName : attrLabel, this.GetEmptyWhenNullDataForAttribute(attrName));
            }

            return string.Format("{0} {1}", ReplaceAttributeNamesWithLabels(markedUpMessage, attrNamesAndLabels), displayValuesForAttrNamesAndLabels);
        }

        /// <summary>
        /// Replaces each {name|Label} mark with {Label}; marks without a label stay as they are.
        /// </summary>
        private static string ReplaceAttributeNamesWithLabels(string markedUpMessage, List<string> attributeNamesAndLabels)
        {
            foreach (var attributeNameAndLabel in attributeNamesAndLabels)
            {
                var attributeNameAndLabelParts = attributeNameAndLabel.Split('|');
                var attributeLabel = string.Empty;

                if (attributeNameAndLabelParts.Length > 1)
                {
                    attributeLabel = attributeNameAndLabelParts[1];
                }

                // Replace all attribute names with expected labels to the message
                markedUpMessage = markedUpMessage.Replace("{" + attributeNameAndLabel + "}", "{" + (string.IsNullOrEmpty(attributeLabel) ? attributeNameAndLabel : attributeLabel) + "}");
            }

            return markedUpMessage;
        }

        /// <summary>
        /// Collects the text between each { and the next }, from left to right, so "a {x} b {y|Y}"
        /// gives x and y|Y. An unmatched { ends the scan.
        /// </summary>
        public List<string> TryGetAttributeNamesAndLabelsFromMarkedUpMessage(string message)
        {
            var attributeNames = new List<string>();

            int startIndex,
                currentSearchIndex = 0;

            // Searching resumes at the closing brace and nesting is not tracked, so "{a{b}" yields
            // the single entry "a{b".
            while ((startIndex = message.IndexOf("{", currentSearchIndex)) > -1)
            {
                if ((currentSearchIndex = message.IndexOf("}", startIndex)) > -1)
                {
                    attributeNames.Add(message.Substring(startIndex + 1, currentSearchIndex - startIndex - 1));
                }
                else
                {
                    currentSearchIndex = message.Length;
                }
            }
            return attributeNames;
        }

        /// <summary>
        /// Raised when a rule reports a business exception.
        /// </summary>
        [CLSCompliant(false)]
        public event EventHandler<RaiseBusinessExceptionEventArgs> RaiseBusinessException;
       
        /// <summary>
        /// Joins label=value pairs with |, using the label when one is given. For example, names A
        /// and B|Bee with values 1 and 2 give "A=1|Bee=2". Values come from the current row, with
        /// null shown as empty.
        /// </summary>
        private string GetExceptionAttributesString(List<string> attributeNamesAndLabels)
        {
            var result = string.Empty;
            foreach (var attributeNameAndLabel in attributeNamesAndLabels)
            {
                var attributeNameAndLabelParts = attributeNameAndLabel.Split('|');
                var attributeName  = attributeNameAndLabelParts[0];
                var attributeLabel = string.Empty;

                if (attributeNameAndLabelParts.Length > 1)
                {
                    attributeLabel = attributeNameAndLabelParts[1];
                }

                // Retrieves the data for the current attribute name
                var attributeNameData = this.GetEmptyWhenNullDataForAttribute(attributeName);

                result = string.Format("{0}|{1}={2}", result, string.IsNullOrEmpty(attributeLabel) ? attributeName : attributeLabel, attributeNameData);
            }

            // Each pair was prefixed with |, so the leading one is dropped; an empty list gives an
            // empty string.
            if (result.Length > 0)
            {
                // remove the first separator
                result = result.Substring(1);
            }

            return result;
        }
        
        /// <summary>
        /// Returns the non-empty text of parameters 3 onward, the optional attribute names of an
        /// Exception rule; null and empty entries are skipped.
        /// </summary>
        public List<string> GetAttributeNamesFromParameters(IList<object> parameters)
        {
            var attributes = new List<string>();

            if (parameters.Count > 3)
            {
                for (var parameterNumber = 3; parameterNumber < parameters.Count; parameterNumber++)
                {
                    if (parameters[parameterNumber] != null && !string.IsNullOrEmpty(parameters[parameterNumber].ToString()))
                    {
                        attributes.Add(parameters[parameterNumber].ToString());
                    }
                }
            }

            return attributes;
        }
                
        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// The flag lives in LocalMemory. When it was never set, exceptions count as switched on.
        /// </summary>
        public bool IsExceptionsOff()
        {
            if (!this.LocalMemory.Contains(LogicEngineVariables.IS_EXCEPTIONS_OFF))
            {
                return false;
            }

            var isOff = this.LocalMemory.GetElement(LogicEngineVariables.IS_EXCEPTIONS_OFF);
            return isOff.AsLogical();
        }

        public void SetExceptionsOff()
        {
            this.SetIsExceptionsOffVariable(true);
        }

        public void SetExceptionsOn()
        {
            this.SetIsExceptionsOffVariable(false);
        }

        /// <summary>
        /// Stores the flag as a Logical element, which IsExceptionsOff reads back.
        /// </summary>
        public void SetIsExceptionsOffVariable(bool state)
        {
            this.LocalMemory.SetElement(LogicEngineVariables.IS_EXCEPTIONS_OFF, ResultType.Logical, state);
        }

        /// <summary>
        /// Stores the tag list under ScopeTagsVariableName, where GetCurrentScopeTags reads it.
        /// </summary>
        public void SetCurrentScope(List<long> scopeTags)
        {
            this.LocalMemory.SetElement(ExecutionEngine.ScopeTagsVariableName, ResultType.ScriptletDecimal, scopeTags);
        }

        /// <summary>
        /// Parses a comma list of tag ids, skipping blank items, so "1, 2,,3" gives 1, 2 and 3;
        /// Convert.ToInt64 accepts surrounding spaces. Non-numeric items throw FormatException.
        /// </summary>
        public void SetCurrentScope(string scopeTagsList)
        {
            var scopeTags = new List<long>();

            string[] splitScopeTags = scopeTagsList.Split(',');
            foreach (var scopeTag in splitScopeTags)
            {
                if (!string.IsNullOrEmpty(scopeTag.Trim()))
                {
                    scopeTags.Add(Convert.ToInt64(scopeTag));
                }
            }

            this.SetCurrentScope(scopeTags);
        }

        /// <summary>
        /// Returns the value of the LocalMemory element named by the text of parameter 0.
        /// </summary>
        private object ExecuteGetVariable(IList<object> parameters)
        {
            var name = parameters[0].ToString();

            return this.LocalMemory.GetElement(name).Value;
        }

        /// <summary>
        /// Stores parameter 0 under the variable name held in the rule's first configured
        /// parameter, with the result type held in its second. The rule itself yields an empty
        /// string.
        /// </summary>
        private object ExecuteSetVariable(LogicRule rule, IList<object> parameters)
        {
            this.LocalMemory.SetElement(rule.Parameters[0].Data.ToString(), (ResultType)rule.Parameters[1].Data, parameters[0]);
            return string.Empty;
        }

        /// <summary>
        /// Text and string parameters are quoted for the interpreter, with inner quotes doubled, so
        /// He said "hi" becomes "He said ""hi""". The passed list is changed in place, so the
        /// caller sees the quoted values afterwards. Types are matched by index against the rule's
        /// expected parameters.
        /// </summary>
        private object ExecuteExpressionRule(LogicRule rule, IList<object> parameters)
        {
            List<IExpectedParameter> expectedParams = rule.GetExpectedParameters();
            if (expectedParams != null && expectedParams.Count > 0)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (expectedParams[i].Type == ResultType.ScriptletString || expectedParams[i].Type == ResultType.ScriptletText)
                    {
                        parameters[i] = string.Format("\"{0}\"", Escape(parameters[i].ToString()));
                    }
                }
            }
            // rule.Data holds the expression text, which a fresh Interpreter evaluates with the
            // rule's result type.
            return this.ExecuteExpression(rule.Data, rule.ResultType, parameters);
        }

        private string Escape(string raw)
        {
            return raw.Replace("\"", "\"\"");
        }

        private object ExecuteExpression(string expression, ResultType resultType, IList<object> parameters)
        {
            var interpreter = new Interpreter(this);
            return interpreter.Execute(expression, resultType, parameters);
        }

        /// <summary>
        /// RulesInSet[0], [1] and [2] name the condition rule, the true rule and the false rule.
        /// Each is run by name with the same parameters, and the condition must return a boxed bool
        /// or the cast throws.
        /// </summary>
        private object ExecuteConditionalRule(LogicRule rule, IList<object> parameters)
        {
            var boolString = rule.RulesInSet[0].Text;
            var trueString = rule.RulesInSet[1].Text;
            var falseString = rule.RulesInSet[2].Text;
            if ((bool)this.Execute(boolString, parameters))
            {
                return this.Execute(trueString, parameters);
            }

            return this.Execute(falseString, parameters);
        }

        private object ExecuteConditionalChainProcessingRule(LogicRule rule, IList<object> parameters)
        {
            // StackTrace overhead: store the id of the previously executing rule
            int storeRuleId = this._currentExecutingRuleId;

            // StackTrace overhead: set the id of the currently executing rule
            this._currentExecutingRuleId = rule.RuleVersionId;

            try
            {
                // The processor gets this engine, so exceptions raised inside the chain are
                // stamped with rule.RuleVersionId through _currentExecutingRuleId. The finally
                // restores the outer id even when the chain fails.
                var processor = new ConditionalChainProcessingRuleExecutor(this, rule, parameters);
                return processor.Process();
            }
            finally
            {
                // StackTrace overhead: restore the id of the previously executing rule
                this._currentExecutingRuleId = storeRuleId;
            }
        }

        /// <summary>
        /// Pipes child rules in order. The first child runs with the rule's configured parameters,
        /// or with the passed ones when none are configured, and each later child receives only the
        /// previous result as its single parameter. For children A, B and C, B gets A's result and
        /// C gets B's. The last result is returned, or null when there are no children.
        /// </summary>
        private object ExecuteForwardChainRule(LogicRule rule, IList<object> parameters)
        {
            IList<object> currentParameters;

            if (rule.Parameters.Count > 0)
            {
                currentParameters = this.GetParameterListFromRuleParameters(rule);
            }
            else
            {
                currentParameters = parameters;
            }

            object result = null;

            foreach (var ruleChild in rule.RulesInSet)
            {
                result = this.Execute(ruleChild.Text, currentParameters);
                currentParameters = new List<object>();
                currentParameters.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Resolves configured parameters in order: static data is used as is, rules are run by
        /// name without parameters, variables come from LocalMemory, and attributes come from the
        /// current row with null shown as empty. Any other type throws InvalidOperationException.
        /// </summary>
        private IList<object> GetParameterListFromRuleParameters(LogicRule rule)
        {
            var parameterList = new List<object>();

            foreach (var parameter in rule.Parameters)
            {
                switch (parameter.ParameterType)
                {
                    case ParameterType.Static:
                        parameterList.Add(parameter.Data);
                        break;
                    case ParameterType.Rule:
                        parameterList.Add(this.Execute(parameter.RuleName));
                        break;
                    case ParameterType.Variable:
                        parameterList.Add(this.GetParameterValue(parameter));
                        break;
                    case ParameterType.Attribute:
                        parameterList.Add(this.GetEmptyWhenNullDataForAttribute(parameter.RuleName));
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Invalid parameter type: {0}", parameter.ParameterType));
                }
            }

            return parameterList;
        }

        /// <summary>
        /// The parameter's Data holds a variable name, and the value stored under that name is
        /// returned.
        /// </summary>
        private object GetParameterValue(ILogicParameter parameter)
        {
            var parameterValue = Convert.ToString(parameter.Data);
            MemoryParameter parameterWithValue = this.LocalMemory.GetElement(parameterValue);
            return parameterWithValue.Value;
        }

        protected MemoryParameter GetParameterValue(string parameterName)
        {
            return this.LocalMemory.GetElement(parameterName);
        }

        private static object ExecuteInternal(LogicRule rule, IList<object> parameters)
        {
            return rule.Execute(parameters);
        }

        /// <summary>
        /// Loads the assembly at the path in parameter 0 and creates the type namespace.type from
        /// parameters 1 and 2 with its parameterless constructor. It then invokes the public method
        /// named in parameter 3, with parameter 4 as its single argument.
        /// </summary>
        private static object ExecuteExternalAssembly(IList<object> parameters)
        {
            var assemblyName = (string)parameters[0];
            var assembly = Assembly.LoadFrom(assemblyName);
            var type = assembly.GetType(string.Format("{0}.{1}", parameters[1], parameters[2]));
            object instance = Activator.CreateInstance(type);
            MethodInfo method = type.GetMethod((string)parameters[3]);
            var args = new object[1];
            args[0] = parameters[4];
            return method.Invoke(instance, args);
        }

        /// <summary>
        /// Returns the composition view id of the previous run of the current composition, taken
        /// from the current rule data; the composition id is narrowed to int for the call.
        /// </summary>
        private object ExecuteGetPreviousRunCompositionViewId(IList<object> parameters)
        {
            var executionData = (ExceptionBag)this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;

            var ddlService = new DDLService();

            return CompositionCore.GetPreviousCompositionViewIdByRuleId((int)executionData.CompositionId, (SqlConnection)ddlService.DataContext.Connection);
        }

        /// <summary>
        /// Finds the composition whose view has the most recently updated scheduler link, then
        /// returns that composition's newest view created before it. A null result gives 0.
        /// </summary>
        private static object ExecuteGetPreviousRunCompositionViewIdForLatestDistribution(IList<object> parameters)
        {
            var result = new long?(0);
            var ddlService = new DDLService();

            var sql = @"
                    DECLARE @date DATETIME
                    DECLARE @compositionId BIGINT

                    SELECT TOP 1 @compositionId = v.composition_id, @date = v.create_date
                    FROM adm.composition_view v
                    INNER JOIN
	                    adm.scheduler_link s ON s.composition_view_id = v.composition_view_id	
                    WHERE
	                    s.last_update_date IS NOT NULL AND
	                    s.composition_view_id != -1
                    ORDER BY
	                    s.last_update_date DESC

                    SELECT TOP 1 composition_view_id FROM adm.composition_view 
                    WHERE
	                    create_date < @date AND 
	                    composition_id = @compositionId
                    ORDER BY create_date DESC";


            result = SimpleDataAccess.AttachTo(ddlService.DataContext.Connection)
                .Statement(sql)
                .UsingStrategy(SimpleDataAccess.ReturnScalarValue<long?>)
                .Execute();

            return result.HasValue ? result.Value : 0;
        }

        /// <summary>
        /// Looks up the view with the given label for the current composition. Exactly one string
        /// parameter is required, otherwise the result is null, and ExecuteScalar returns null when
        /// no view matches.
        /// </summary>
        private object ExecuteFindCurrentCompositionViewIdByLabel(IList<object> parameters)
        {
            if (parameters.Count != 1)
            {
                return null;
            }

            var label = parameters[0] as string;
            if (string.IsNullOrEmpty(label))
            {
                return null;
            }

            var executionData = (ExceptionBag)this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;

            var sql = @"SELECT TOP 1 [composition_view_id] FROM [adm].[composition_view] c 
                        INNER JOIN [adm].[rules] r ON c.[composition_id] = r.[master_rule_id] 
                        WHERE [rule_name] = @ruleName 
                            AND c.[label] = @compositionLabel";

            var ddlService = new DDLService();

            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            using (var command = new SqlCommand(sql, db.Connection))
            {
                command.Parameters.Add("@ruleName", SqlDbType.NVarChar).Value = executionData.CompositionName;
                command.Parameters.Add("@compositionLabel", SqlDbType.NVarChar).Value = label;

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs the same query as the Current variant, but the rule name comes from parameter 0
        /// instead of the current rule data.
        /// </summary>
        private static object ExecuteFindCompositionViewIdByLabel(IList<object> parameters)
        {
            if (parameters.Count != 2)
            {
                return null;
            }

            var ruleName = parameters[0] as string;
            var label = parameters[1] as string;
            if (string.IsNullOrEmpty(ruleName) || string.IsNullOrEmpty(label))
            {
                return null;
            }

            var sql = @"SELECT TOP 1 [composition_view_id] FROM [adm].[composition_view] c 
                        INNER JOIN [adm].[rules] r ON c.[composition_id] = r.[master_rule_id] 
                        WHERE [rule_name] = @ruleName 
                            AND c.[label] = @compositionLabel";

            var ddlService = new DDLService();

            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            using (var command = new SqlCommand(sql, db.Connection))
            {
                command.Parameters.Add("@ruleName", SqlDbType.NVarChar).Value = ruleName;
                command.Parameters.Add("@compositionLabel", SqlDbType.NVarChar).Value = label;

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Returns the newest view of the current composition created on the calendar date of
        /// parameter 0. The window runs from midnight to 23:59:59.999 of that date, so the time
        /// part of the input is ignored.
        /// </summary>
        private object ExecuteFindCurrentCompositionViewIdByCreationDate(IList<object> parameters)
        {
            if (parameters.Count != 1)
            {
                return null;
            }

            var createDate = Convert.ToDateTime(parameters[0]);
            var executionData = (ExceptionBag)this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;

            var sql = @"SELECT TOP 1 [composition_view_id] FROM [adm].[rules] r 
                        INNER JOIN adm.[composition_view] c ON r.[master_rule_id] = c.[composition_id]
                        WHERE [rule_name] = @ruleName 
                            AND [create_date] BETWEEN @start AND @end
                        ORDER BY [create_date] DESC";

            var ddlService = new DDLService();

            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            using (var command = new SqlCommand(sql, db.Connection))
            {
                command.Parameters.Add("@ruleName", SqlDbType.NVarChar).Value = executionData.CompositionName;
                command.Parameters.Add("@start", SqlDbType.DateTime).Value = new DateTime(createDate.Year, createDate.Month, createDate.Day);
                command.Parameters.Add("@end", SqlDbType.DateTime).Value = new DateTime(createDate.Year, createDate.Month, createDate.Day, 23, 59, 59, 999);

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Same day-window query as the Current variant, with the rule name taken from parameter 0
        /// and the date from parameter 1.
        /// </summary>
        private static object ExecuteFindCompositionViewIdByCreationDate(IList<object> parameters)
        {
            if (parameters.Count != 2)
            {
                return null;
            }

            var ruleName = parameters[0] as string;
            var createDate = Convert.ToDateTime(parameters[1]);
            if (string.IsNullOrEmpty(ruleName))
            {
                return null;
            }

            var sql = @"SELECT TOP 1 [composition_view_id] FROM [adm].[rules] r 
                        INNER JOIN adm.[composition_view] c ON r.[master_rule_id] = c.[composition_id]
                        WHERE [rule_name] = @ruleName 
                            AND [create_date] BETWEEN @start AND @end
                        ORDER BY [create_date] DESC";

            var ddlService = new DDLService();

            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            using (var command = new SqlCommand(sql, db.Connection))
            {
                command.Parameters.Add("@ruleName", SqlDbType.NVarChar).Value = ruleName;
                command.Parameters.Add("@start", SqlDbType.DateTime).Value = new DateTime(createDate.Year, createDate.Month, createDate.Day);
                command.Parameters.Add("@end", SqlDbType.DateTime).Value = new DateTime(createDate.Year, createDate.Month, createDate.Day, 23, 59, 59, 999);

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Like the creation-date variant, but filters on adm.scheduler_link.create_date and
        /// returns the view of the newest matching link.
        /// </summary>
        private object ExecuteFindCurrentCompositionViewIdByDistributionDate(IList<object> parameters)
        {
            if (parameters.Count != 1)
            {
                return null;
            }

            var executionData = (ExceptionBag)this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;
            var distributionDate = Convert.ToDateTime(parameters[0]);

            var sql = @"SELECT TOP 1 s.[composition_view_id] FROM [adm].[scheduler_link] s
                        INNER JOIN [adm].[composition_view] c ON c.[composition_view_id] = s.[composition_view_id]
                        INNER JOIN [adm].[rules] r ON c.[composition_id] = r.[master_rule_id] 
                        WHERE r.[rule_name] = @ruleName 
                            AND s.[create_date] BETWEEN @start AND @end
                        ORDER BY s.[create_date] DESC";

            var ddlService = new DDLService();

            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            using (var command = new SqlCommand(sql, db.Connection))
            {
                command.Parameters.Add("@ruleName", SqlDbType.NVarChar).Value    = executionData.CompositionName;
                command.Parameters.Add("@start", SqlDbType.DateTime).Value       = new DateTime(distributionDate.Year, distributionDate.Month, distributionDate.Day);
                command.Parameters.Add("@end", SqlDbType.DateTime).Value         = new DateTime(distributionDate.Year, distributionDate.Month, distributionDate.Day, 23, 59, 59, 999);

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Same scheduler-link day-window query, with the rule name taken from parameter 0 and the
        /// date from parameter 1.
        /// </summary>
        private static object ExecuteFindCompositionViewIdByDistributionDate(IList<object> parameters)
        {
            if (parameters.Count != 2)
            {
                return null;
            }

            var ruleName = parameters[0] as string;
            var distributionDate = Convert.ToDateTime(parameters[1]);
            if (string.IsNullOrEmpty(ruleName))
            {
                return null;
            }

            var sql = @"SELECT TOP 1 s.[composition_view_id] FROM [adm].[scheduler_link] s
                        INNER JOIN [adm].[composition_view] c ON c.[composition_view_id] = s.[composition_view_id]
                        INNER JOIN [adm].[rules] r ON c.[composition_id] = r.[master_rule_id] 
                        WHERE r.[rule_name] = @ruleName 
                            AND s.[create_date] BETWEEN @start AND @end
                        ORDER BY s.[create_date] DESC";

            var ddlService = new DDLService();

            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            using (var command = new SqlCommand(sql, db.Connection))
            {
                command.Parameters.Add("@ruleName", SqlDbType.NVarChar).Value = ruleName;
                command.Parameters.Add("@start", SqlDbType.DateTime).Value = new DateTime(distributionDate.Year, distributionDate.Month, distributionDate.Day);
                command.Parameters.Add("@end", SqlDbType.DateTime).Value = new DateTime(distributionDate.Year, distributionDate.Month, distributionDate.Day, 23, 59, 59, 999);

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Returns the value of the attribute in parameter 0 for the current source row from the
        /// previous composition run. When a PreviousComposition block is loaded, it alone supplies
        /// the answer: the value as text, or an empty string on a miss. Otherwise the cdm_hdm
        /// entity labelled with the composition name is queried.
        /// </summary>
        private object ExecutePreviousValue(IList<object> parameters)
        {
            var executionData = (ExceptionBag)this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;
            var attributeDottedName = System.Convert.ToString(parameters[0]);
            var sourceRowId = executionData.SourceRowId;
            var compositionCore = new CompositionCore();

            /*
             * Use the precalculated data when it is available
             */
            MemoryBlock compositionFromCache = null;
            if (this.LocalMemory.Contains("PreviousComposition"))
            {
                compositionFromCache = (MemoryBlock)this.LocalMemory.GetElement("PreviousComposition").Value;
            }

            if (compositionFromCache != null)
            {
                var valueFromCache = compositionCore.GetPreviousCompositionValueFromCache(compositionFromCache.PreloadedData, attributeDottedName, sourceRowId);
                if (valueFromCache != null)
                {
                    return valueFromCache.ToString();
                }

                return string.Empty;
            }

            var ddlService = new DDLService();

            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                var compositionEntity = ddlService.Schemas["cdm_hdm"].Entities.FirstOrDefault(e => e.EntityLabel == executionData.CompositionName);

                return compositionCore
                    .GetPreviousCompositionValue(
                        executionData.CompositionId,
                        executionData.CompositionName,
                        executionData.CompositionViewId,
                        attributeDottedName,
                        sourceRowId,
                        compositionEntity,
                        db);
            }
        }

        /// <summary>
        /// Like PreviousValue, but parameter 1 names a composition view id. When it equals the
        /// previous run's id, the cache or history path is used; otherwise the value is read
        /// directly from that linked view.
        /// </summary>
        private object ExecuteNthPreviousValue(IList<object> parameters)
        {
            var executionData = (ExceptionBag)this.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;
            var attributeDottedName = System.Convert.ToString(parameters[0]);
            var sourceRowId = executionData.SourceRowId;
            var linkCompositionViewId = System.Convert.ToInt64(parameters[1]);

            var ddlService = new DDLService();
            var compositionCore = new CompositionCore();

            /*
             * Get the compositionViewId of last run (from ADM metadata)
             */
            var compositionViewId = CompositionCore.GetPreviousCompositionViewIdByRuleId((int)executionData.CompositionId, (SqlConnection)ddlService.DataContext.Connection);

            /*
             * If the compositionViewId from link is identical to the last run
             * we can try to query the history of the current composition
             */
            if (linkCompositionViewId == compositionViewId)
            {
                /*
                 * Customization for using precalculated data
                 */
                MemoryBlock compositionFromCache = null;
                if (this.LocalMemory.Contains("PreviousComposition"))
                {
                    compositionFromCache = (MemoryBlock)this.LocalMemory.GetElement("PreviousComposition").Value;
                }

                if (compositionFromCache != null)
                {
                    var valueFromCache = compositionCore.GetPreviousCompositionValueFromCache(compositionFromCache.PreloadedData, attributeDottedName, sourceRowId);
                    if (valueFromCache != null)
                    {
                        return valueFromCache.ToString();
                    }

                    return string.Empty;
                }
                
                using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
                {
                    var compositionEntity = ddlService.Schemas["cdm_hdm"].Entities.FirstOrDefault(e => e.EntityLabel == executionData.CompositionName);

                    return compositionCore
                        .GetPreviousCompositionValue(
                            executionData.CompositionId,
                            executionData.CompositionName,
                            executionData.CompositionViewId,
                            attributeDottedName,
                            sourceRowId,
                            compositionEntity,
                            db);
                }
            }
            
            /*
             * If the compositionViewId from link is different
             * we query the values of the linked composition view
             */
            using (var db = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                var compositionEntity = ddlService.Schemas["cdm_hdm"].Entities.FirstOrDefault(e => e.EntityLabel == executionData.CompositionName);

                return compositionCore
                        .GetValue(
                            executionData.CompositionName,
                            linkCompositionViewId,
                            attributeDottedName,
                            sourceRowId,
                            compositionEntity,
                            db);
            }
        }
        
        /// <summary>
        /// Percentage variance check with variance = (1 - primary/comparison) * 100 and inclusive
        /// bounds from parameters 0 and 1. Bounds -5 and 5, primary 98 and comparison 100 give 2,
        /// so the result is true. Any blank value gives null, and a zero comparison value makes the
        /// division throw.
        /// </summary>
        private object ExecuteVarianceCheckPercentage(IList<object> parameters)
        {
            if (ContainsNullNumber(parameters))
            {
                return null;
            }

            var minVariance = Convert.ToDecimal(parameters[0]);
            var maxVariance = Convert.ToDecimal(parameters[1]);
            var primaryValue = Convert.ToDecimal(parameters[2]);
            var comparisonValue = Convert.ToDecimal(parameters[3]);
            var variance = (1 - (primaryValue / comparisonValue)) * 100;

            return minVariance <= variance && variance <= maxVariance;
        }

        /// <summary>
        /// Checks the plain difference against exclusive bounds. With lower -1, upper 1, primary
        /// 10.5 and comparison 10, the difference is 0.5 and the result is true, while a difference
        /// of exactly 1 gives false.
        /// </summary>
        private object ExecuteVarianceCheckFixed(IList<object> parameters)
        {
            if (ContainsNullNumber(parameters))
            {
                return null;
            }

            var lowerLimit = Convert.ToDecimal(parameters[0]);
            var upperLimit = Convert.ToDecimal(parameters[1]);
            var primaryValue = Convert.ToDecimal(parameters[2]);
            var comparisonValue = Convert.ToDecimal(parameters[3]);
            var variance = primaryValue - comparisonValue;

            return lowerLimit < variance && variance < upperLimit;
        }

        /// <summary>
        /// True when the text of parameter 0 has exactly the length in parameter 1; null counts as
        /// length 0.
        /// </summary>
        private object ExecuteIsLengthValid(IList<object> parameters)
        {
            var attribute = Convert.ToString(parameters[0]);
            var criteriaLength = Convert.ToInt32(parameters[1]);
            return attribute.Length == criteriaLength;
        }

        /// <summary>
        /// Returns false whatever its parameters.
        /// </summary>
        private object ExecuteIsDeltaPrevious(IList<object> parameters)
        {
            return false;
        }

        private object ExecuteSqlStatement(LogicRule rule, IList<object> parameters)
        {
            object result = null;
            string sql = rule.Data;

            // Replacement runs from the highest index down, so %12 becomes @ruleParameter12 before
            // %1 could match its first two characters. A quoted '%n' is replaced first, so its
            // quotes go with it.
            for (int n = parameters.Count; 0 < n; n--)
            {
                var parameterName = "@ruleParameter" + n.ToString();
                sql = sql.Replace("'%" + n.ToString() + "'", parameterName).Replace("%" + n.ToString(), parameterName);
            }

            using (var dbConnection = new SqlConnection(this.ConnectionString))
            {
                dbConnection.Open();

                using (var cmd = new SqlCommand(sql, dbConnection))
                {
                    cmd.CommandType = CommandType.Text;
                    for (int n = 1; n <= parameters.Count; n++)
                    {
                        // Parameters must be strings or null, since the cast throws on other
                        // types; null is sent as DBNull.
                        var parameterValue = (string)parameters[n - 1];
                        cmd.Parameters.Add("@ruleParameter" + n.ToString(), SqlDbType.NVarChar).Value = (object)parameterValue ?? DBNull.Value;
                    }

                    result = cmd.ExecuteScalar();
                }
            }

            return result;
        }

        private object ExecuteIsInLdmDomain(IList<object> parameters)
        {
            string sourceValue = Convert.ToString(parameters[0]);

            string ldmDomainName = Convert.ToString(parameters[1]);

            return LookupCalculationHelper.IsInDomain(sourceValue, this._svc, ldmDomainName);
        }

        #region SpExecute

        /// <summary>
        /// Runs the stored procedure named in parameter 0 and returns the first column of its first
        /// row, or null. Its parameter list is read from the server, and input and input-output
        /// parameters are filled in order from parameters 1 onward as strings. Return-value and
        /// output parameters are skipped and take no value.
        /// </summary>
        public object ExecuteStoredProcedure(IList<object> parameters)
        {
            object result = null;
            string spName = parameters[0].ToString(); //the SP name

            using (var command = new SqlCommand(spName, this._svc.ApplicationRepository.Connection))
            {
                command.CommandType = CommandType.StoredProcedure;

                //read the parameters definition for the built in rule  
                SqlCommandBuilder.DeriveParameters(command);

                int parameterIndex = 1;
                foreach (SqlParameter cmdParameter in command.Parameters)
                {
                    if (cmdParameter.Direction == ParameterDirection.Input || cmdParameter.Direction == ParameterDirection.InputOutput)
                    {
                        cmdParameter.Value = Convert.ToString(parameters[parameterIndex]);
                        parameterIndex++;
                    }
                }

                using (var rdr = command.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        if (rdr.IsDBNull(0))
                        {
                            result = null;
                        }
                        else
                        {
                            result = rdr.GetValue(0);
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region Sql Io

        /// <summary>
        /// Runs the command text in parameter 1 against the connection string in parameter 0, and
        /// returns the first row as an object array, or null when there is no row.
        /// </summary>
        private static object ExecuteSql(IList<object> parameters, CommandType commandType)
        {
            object results = null;
            var connectionString = (string)parameters[0];
            using (var dbConnection = new SqlConnection(connectionString))
            {
                dbConnection.Open();

                using (var cmd = new SqlCommand((string)parameters[1], dbConnection))
                {
                    cmd.CommandType = commandType;
                    using (var dataReader = cmd.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            var values = new object[dataReader.FieldCount];
                            dataReader.GetValues(values);
                            results = values;
                        }
                    }
                }
            }

            return results;
        }

        #endregion Sql Io

        #region DDL

        /// <summary>
        /// Reads a field of a row stored in LocalMemory: for a.b.c.d, the row is stored under a.b.c
        /// and the field is d. The local names are crossed relative to the out parameters and
        /// crossed again in the call below, so the memory key and the field end up paired
        /// correctly.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            string memoryParameterName;
            string fieldName;
            SetMemoryParameterNameAndField(attributeName, out fieldName, out memoryParameterName);
            return this.GetAttributeValueFromRow(memoryParameterName, fieldName);
        }

        /// <summary>
        /// The memory element must hold a Dictionary&lt;string, string&gt; row. An absent field
        /// makes the indexer throw KeyNotFoundException, unlike GetDataForAttribute, which returns
        /// null.
        /// </summary>
        private object GetAttributeValueFromRow(string fieldName, string memoryParameterName)
        {
            MemoryParameter parameter = this.GetParameterValue(memoryParameterName);

            // Supports only the DataRow for now.
            var row = (Dictionary<string, string>)parameter.Value;
            return row[fieldName];
        }

        /// <summary>
        /// Splits a dotted name: four parts give a.b.c and d, three give a.b and c, and two give a
        /// and b. Any other count gives two empty strings.
        /// </summary>
        private static void SetMemoryParameterNameAndField(string attributeName, out string memoryParmameterName, out string fieldName)
        {
            var names = attributeName.Split('.');
            switch (names.Length)
            {
                case 4:
                    memoryParmameterName = string.Format("{0}.{1}.{2}", names[0], names[1], names[2]);
                    fieldName = names[3];
                    break;
                case 3:
                    memoryParmameterName = string.Format("{0}.{1}", names[0], names[1]);
                    fieldName = names[2];
                    break;
                case 2:
                    memoryParmameterName = string.Format("{0}", names[0]);
                    fieldName = names[1];
                    break;
                default:
                    memoryParmameterName = string.Empty;
                    fieldName = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Returns the field value from the row in LocalMemory, or null when the row or the field
        /// is missing; the row must be a Dictionary&lt;string, string&gt;.
        /// </summary>
        public string GetDataForAttribute(string fullyQualifiedAttributeName)
        {
            string attributeName;
            string filedName;
            SetMemoryParameterNameAndField(fullyQualifiedAttributeName, out attributeName, out filedName);
            if (this.LocalMemory.Contains(attributeName))
            {
                MemoryParameter parameter = this.GetParameterValue(attributeName);

                // Supports only the DataRow for now.
                var row = (Dictionary<string, string>)parameter.Value;
                if (row.ContainsKey(filedName))
                {
                    return row[filedName];
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the same lookup but maps null to an empty string; an empty field value stays empty.
        /// </summary>
        public string GetEmptyWhenNullDataForAttribute(string fullyQualifiedAttributeName)
        {
            var attributeData = this.GetDataForAttribute(fullyQualifiedAttributeName);
            if (string.IsNullOrEmpty(attributeData))
            {
                return string.Empty;
            }

            return attributeData;
        }

        /// <summary>
        /// Returns the scope tags stored by SetCurrentScope, or null when the stored value is null.
        /// </summary>
        public List<long> GetCurrentScopeTags()
        {
            MemoryParameter parameter = this.GetParameterValue(ScopeTagsVariableName);
            if (parameter.Value == null)
            {
                return null;
            }

            return (List<long>)parameter.Value;
        }

        #endregion DDL

        #endregion Methods
    }
}
