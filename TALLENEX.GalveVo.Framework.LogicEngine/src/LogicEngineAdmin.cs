/*
 * Loads, stores and versions logic-engine rules and engine parameters kept in SQL Server tables
 * under the adm schema. Rule reads run one batch that gathers matching rule ids and returns five
 * result sets: rules, child rules, parameters, keywords and scopes. CreateDataSet or
 * GetRule(string, SqlParameter[]) fills these into a DataSet, and CreateRuleInstance turns each
 * rule row and its related rows into a LogicRule. Versions of a rule share a master id taken from
 * adm.master_rules; UpdateRule disables the current version row and inserts a new one inside one
 * SqlTransaction. Engine parameters follow a similar disable-then-insert pattern, storing each
 * value as XML next to its assembly-qualified type name. Each database call builds its own
 * connection from the stored connection string, and the only other instance state is the lazily
 * built operator map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Holds no open connection between calls, so one instance can serve many calls in sequence.
    /// Its only mutable state is the cached operator dictionary.
    /// </summary>
    public class LogicEngineAdmin
    {
        /// <summary>
        /// Set once by the constructor and read by every database method, either for a new
        /// SqlConnection or for the data adapter in the private GetRule.
        /// </summary>
        private string ConnectionString { get; set; }

        /// <summary>
        /// The string is not checked here. Any problem with it shows up only when a method first
        /// builds a connection from it.
        /// </summary>
        public LogicEngineAdmin(string connectionString)
        {
            // Stored as given, with no copy or normalisation.
            ConnectionString = connectionString;
        }


        /// <summary>
        /// Passes forEdit as true, so each returned rule carries its note. Null process or
        /// sub-process becomes '' further down, which makes that filter match any value.
        /// </summary>
        public List<LogicRule> GetRules(string process, string subProcess)
        {
            return GetRules(process, subProcess, true);
        }
        /// <summary>
        /// Returns enabled rules that carry at least one of the given keywords. An empty process or
        /// sub-process matches every value. isInner is not used by this query.
        /// </summary>
        public List<LogicRule> GetRules(string process, string subProcess, List<string> keywords, bool isInner)
        {
            // An empty list gets past this check and fails later, when the trailing comma is
            // removed.
            if (keywords == null) throw new ArgumentNullException("keywords");
            
            // Collects the comma-separated parameter names for the IN list. With keywords "A" and
            // "b", it ends as "@keyword0,@keyword1".
            string keywordsInClause = string.Empty;
            // The list's Count gives the next parameter index, so names stay unique and match the
            // order of the keywords.
            var keywordParameters = new List<SqlParameter>();
            foreach (string keyword in keywords)
            {
                 // Each keyword gets its own numbered parameter, for example @keyword0,@keyword1,
                 // so the IN list is built from parameter names and no keyword text goes into the
                 // SQL.
                 string parameterName = "@keyword" + keywordParameters.Count;
                 // Every name is followed by a comma, and the single trailing comma is cut off
                 // after the loop.
                 keywordsInClause += parameterName + ",";
                 // Keywords are lowercased before matching, so the IN filter finds stored keywords
                 // only when they are stored in lower case.
                 keywordParameters.Add(new SqlParameter(parameterName, SqlDbType.NVarChar) { Value = keyword.ToLower() });
            }

            // An empty keyword list leaves the clause empty, and Remove(-1) then throws
            // ArgumentOutOfRangeException, so callers must pass at least one keyword.
            keywordsInClause = keywordsInClause.Remove(keywordsInClause.Length - 1);

            // The matching ids go into a table variable first so that every result set below is
            // limited to the same rules. The table order matters: CreateRuleInstance reads rules,
            // child rules, parameters, keywords and scopes as Tables[0] to [4].
            string sql = string.Format(@"declare @rule_ids table (rule_id int)

                    insert into @rule_ids
                    select r.rule_id
                    from adm.rules r
                    where r.[enabled] = 1 
                        and (r.process = @process or @process = '')
                        and (r.sub_process = @sub_process or @sub_process = '')
                        and r.rule_id in (select rule_id from adm.rule_keywords k where keyword in ({0}))

                select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, r.sources,
                        r.not_result, r.data, r.[enabled], r.priority, r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    inner join @rule_ids i on r.rule_id = i.rule_id
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id", keywordsInClause);
            // The four related result sets join to the same @rule_ids table, so they hold rows
            // only for the rules in the first set. Child rules and parameters are sorted by their
            // identity column. Keywords and scopes are not sorted, so they come in whatever order
            // the server returns.
            sql += @"
select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                                inner join @rule_ids i on c.parent_rule_id = i.rule_id
                                order by child_rule_id
                            select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                                inner join @rule_ids i on p.rule_id = i.rule_id
                                order by p.rule_parameter_id
                            select k.rule_id, k.keyword, k.internal from adm.rule_keywords k
                                inner join @rule_ids i on k.rule_id = i.rule_id
                            select s.rule_id, s.tag_id from adm.rule_scopes s
                                inner join @rule_ids i on s.rule_id = i.rule_id";

            // The connection is not opened here. SqlDataAdapter.Fill opens a closed connection for
            // the fill and closes it again afterwards.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                // Adds @process and @sub_process, with null turned into '' so that the "or @param
                // = ''" branches in the batch match any value.
                AddGroupingParameters(process, subProcess, command);
                // The keyword parameters are added after the grouping parameters. Their names
                // match the ones formatted into the IN list above.
                command.Parameters.AddRange(keywordParameters.ToArray());

                // Fill creates one DataTable for each result set in batch order. That is why the
                // tables are read by index 0 to 4 below.
                DataSet result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                // Builds one LogicRule for each returned rule row. When no rule matches, every
                // table is empty and the result is an empty list.
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    // This is the version id (rule_id), not the master id. It is the key that the
                    // related tables are filtered on.
                    int ruleID = Convert.ToInt32(dr["rule_id"]);
                    // Each related table is filtered once per rule with DataTable.Select. The id
                    // is an int, so the filter text is always a plain number.
                    DataRow[] subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    DataRow[] paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // forEdit is true, so the note column is read into the rule.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true));
                }

                // The rules come back in the server's row order for the first result set. The
                // batch has no ORDER BY, so callers should not rely on that order.
                return rules;
            }

        }

        /// <summary>
        /// Returns the enabled versions of the rules assigned to the rule set. An unknown set id,
        /// or a set with no assignments, gives an empty list. The only input is formatted into the
        /// text, so the command carries no parameters.
        /// </summary>
        public List<LogicRule> GetRulesByRuleSetId(long ruleSetId)
        {
            // The rule set id is a long and is formatted straight into the SQL, so only a number
            // can reach the statement. Rules are matched to the set by master_rule_id, so the set
            // follows the enabled version of each rule.
            var sql = string.Format(@"declare @rule_ids table (rule_id int)

                  insert into @rule_ids
                      select r.rule_id
                          from adm.rules r
                              inner join adm.rule_set_assigment a on r.master_rule_id = a.rule_id 
                          where r.[enabled] = 1 and a.ruleset_id = {0}   
                
                
                  select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, r.sources,
                      r.not_result, r.data, r.[enabled], r.priority, r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                  from adm.rules r
                      inner join @rule_ids i on r.rule_id = i.rule_id
                  left outer join adm.rule_notes n on r.rule_id = n.rule_id", ruleSetId);
            // These are the same four related result sets as in the keyword query, limited through
            // @rule_ids to the rules of this set.
            sql += @"
select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                                inner join @rule_ids i on c.parent_rule_id = i.rule_id
                                order by child_rule_id
                            select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                                inner join @rule_ids i on p.rule_id = i.rule_id
                                order by p.rule_parameter_id
                            select k.rule_id, k.keyword, k.internal from adm.rule_keywords k
                                inner join @rule_ids i on k.rule_id = i.rule_id
                            select s.rule_id, s.tag_id from adm.rule_scopes s
                                inner join @rule_ids i on s.rule_id = i.rule_id";

            // As with the other list reads, Fill opens and closes the connection. The using blocks
            // dispose it when the method returns.
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // No grouping parameters are added, because this batch does not refer to @process
                // or @sub_process.
                var result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                // The assembly loop is the same as in the other list methods: one rule per row,
                // with related rows picked out by rule id.
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    var ruleID = Convert.ToInt32(dr["rule_id"]);
                    var subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    var paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    var keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    var scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // These rules are built with forEdit true, so notes are included.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true));
                }

                return rules;
            }

        }

        /// <summary>
        /// Drops any rule whose internal keywords contain "ignore". The match is exact and
        /// case-sensitive.
        /// </summary>
        public List<LogicRule> GetNotIgnoredRules(string process, string subProcess, List<string> keywords, bool isInner)
        {
            // Runs the keyword query, so the same rule applies: the keyword list must hold at
            // least one entry.
            var allRules = GetRules(process, subProcess, keywords, isInner);
            var result = new List<LogicRule>();
            // The filtered list keeps the order of the query result.
            foreach (var r in allRules)
            {
                // Only internal keywords are checked. A user keyword "ignore" does not exclude the
                // rule.
                if (!r.InternalKeywords.Contains("ignore"))
                    result.Add(r);
            }
            // A new list is returned, and the rules in it are the same instances that GetRules
            // produced.
            return result;
        }

        /// <summary>
        /// tableName becomes a LIKE prefix, so any % or _ it contains acts as a wildcard. A null
        /// tableName formats as an empty string, giving the pattern ".%". The first query has no
        /// enabled condition, so every stored version of a matching rule is returned, each with its
        /// own Enabled flag.
        /// </summary>
        public List<LogicRule> GetRulesForDestinationTable(string process, string subProcess, string tableName)
        {
            // Picks rules of type 10 whose first child rule (the lowest child_rule_id) starts with
            // "<table>.". The lookup tables after the first one are read whole and are filtered
            // per rule later.
            string sql = @"
                select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                    r.not_result, r.data, r.[enabled], r.priority, r.sources,
                    r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                from
                (select parent_rule_id, min(child_rule_id) first_child_rule_id
                from adm.child_rules
                group by parent_rule_id) c
                inner join adm.rules r on r.rule_id = c.parent_rule_id
                inner join adm.child_rules cr on r.rule_id = cr.parent_rule_id and c.first_child_rule_id = cr.child_rule_id
                left outer join adm.rule_notes n on r.rule_id = n.rule_id
                where r.rule_type = 10
                and (r.process = @process or @process = '')
                and (r.sub_process = @sub_process or @sub_process = '')
                and cr.child_rule like @rule_name

                select parent_rule_id, child_rule, parameter_type_id from adm.child_rules
                order by child_rule_id
                select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                order by p.rule_parameter_id
                select rule_id, keyword, internal from adm.rule_keywords
                select rule_id, tag_id from adm.rule_scopes";
            // The four related result sets here are whole tables, including rows of rules that
            // were not selected. The per-rule Select below keeps only the rows that belong to each
            // returned rule.
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // Grouping parameters work as in the other list reads: null or '' matches any
                // process or sub-process.
                AddGroupingParameters(process, subProcess, command);

                // Rule name for destination tables always in format [Table].[Column].
                command.Parameters.Add("@rule_name", SqlDbType.NVarChar).Value = String.Format("{0}.%", tableName);

                // The DataSet holds five tables in batch order. Table 0 holds only the type-10
                // rules whose first child rule matches.
                DataSet result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                // One LogicRule is built for each matched row. An unmatched table name gives an
                // empty list.
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    int ruleID = Convert.ToInt32(dr["rule_id"]);
                    DataRow[] subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    DataRow[] paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // Rules are built with forEdit true, so notes are included.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true));
                }

                // The result keeps the server's row order, and the query has no ORDER BY.
                return rules;
            }

        }

        /// <summary>
        /// forEdit decides whether the note column is read into the rule. The rule caches pass
        /// false, so cached rules have no note.
        /// </summary>
        private List<LogicRule> GetRules(string process, string subProcess, bool forEdit)
        {
            // GetDomainRulesSql selects every enabled rule of the process and sub-process. With
            // both empty, that is every enabled rule in the table.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(GetDomainRulesSql(), connection))
            {
                // Here the grouping parameters are the only parameters in the batch.
                AddGroupingParameters(process, subProcess, command);

                // Tables 0 to 4 follow the batch order of GetDomainRulesSql.
                DataSet result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    int ruleID = Convert.ToInt32(dr["rule_id"]);
                    DataRow[] subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    DataRow[] paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // forEdit is passed on unchanged, so only this overload can build rules
                    // without notes.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, forEdit));
                }

                // Both the public GetRules overload and the cache builders use this list.
                return rules;
            }

        }

        /// <summary>
        /// Takes no input. The batch selects enabled rules of every process, leaving out the type
        /// numbers listed in GetAvailableFunctionsAndRulesSql.
        /// </summary>
        public List<LogicRule> GetAvailableFunctionsAndRules()
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(GetAvailableFunctionsAndRulesSql(), connection))
            {
                // The batch declares no parameters, so none are added before filling.
                DataSet result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    int ruleID = Convert.ToInt32(dr["rule_id"]);
                    DataRow[] subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    DataRow[] paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // Built with notes, as forEdit is true.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true));
                }
                return rules;
            }

        }

        /// <summary>
        /// Returns enabled rules of every process whose type number is in the list in
        /// GetAvailableFunctionsSql.
        /// </summary>
        public List<LogicRule> GetAvailableFunctions()
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(GetAvailableFunctionsSql(), connection))
            {
                // No parameters are needed. The type list is part of the SQL text.
                DataSet result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    int ruleID = Convert.ToInt32(dr["rule_id"]);
                    DataRow[] subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    DataRow[] paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // Built with notes, as forEdit is true.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true));
                }
                return rules;
            }

        }

        /// <summary>
        /// Returns every enabled rule of type 8 across all processes. Type 8 is also in the
        /// available-functions list, so these rules appear in GetAvailableFunctions as well.
        /// </summary>
        public List<LogicRule> GetExpressionRules()
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(GetExpressionRulesSql(), connection))
            {
                // No parameters are needed. The type number is part of the SQL text.
                DataSet result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    int ruleID = Convert.ToInt32(dr["rule_id"]);
                    DataRow[] subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    DataRow[] paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // Built with notes, as forEdit is true.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true));
                }
                return rules;
            }

        }
        /// <summary>
        /// Process and sub-process are used twice: GetRulesByTypeSql uses them to decide which
        /// filter clauses to include, and AddGroupingParameters binds their values. A null or empty
        /// value drops its clause, so it matches every value.
        /// </summary>
        public List<LogicRule> GetRulesByType(string process, string subprocess, RuleType ruleType)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(GetRulesByTypeSql(process, subprocess, ruleType), connection))
            {
                // Both parameters are always added, even when their clause was left out of the
                // SQL. SQL Server accepts a parameter that the text never uses.
                AddGroupingParameters(process, subprocess, command);

                // Tables 0 to 4 follow the batch order of GetRulesByTypeSql.
                DataSet result = CreateDataSet(command);
                var rules = new List<LogicRule>();
                foreach (DataRow dr in result.Tables[0].Rows)
                {
                    int ruleID = Convert.ToInt32(dr["rule_id"]);
                    DataRow[] subRows = result.Tables[1].Select(string.Format("parent_rule_id = {0}", ruleID));
                    DataRow[] paramRows = result.Tables[2].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] keywordRows = result.Tables[3].Select(string.Format("rule_id = {0}", ruleID));
                    DataRow[] scopeRows = result.Tables[4].Select(string.Format("rule_id = {0}", ruleID));
                    // Built with notes, as forEdit is true.
                    rules.Add(CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true));
                }
                // The list keeps the server's row order, and there is no ORDER BY.
                return rules;
            }

        }
        /// <summary>
        /// Signal rules are left out of the cache. Rules from the "Global" process are added after
        /// the process rules, so a process rule wins when both have the same name.
        /// </summary>
        public RulesCache GetRulesCache(string process, string subProcess)
        {
            // Loads every enabled rule of the process and sub-process without notes, before signal
            // rules are filtered out.
            var rules = GetRules(process, subProcess, false);
            // A fresh cache is built on every call. Nothing is kept between calls on this
            // instance.
            var cache = new RulesCache();
            foreach (var rule in rules)
            {
                // The type check runs before AddRule, so signal rules never reach the cache from
                // this list.
                if (rule.RuleType != RuleType.SignalRule) cache.AddRule(rule);
            }
            // Global rules must be merged after the process rules, because GetGlobalRules skips
            // names that are already present. GetGlobalRules itself does not check rule types.
            GetGlobalRules(cache);
            return cache;
        }
        /// <summary>
        /// The keyword filter applies only to the process rules. The global rules merged afterwards
        /// are loaded in full, whatever their keywords.
        /// </summary>
        public RulesCache GetRulesCache(string process, string subProcess,List<string> keywords)
        {
            // The keyword query rules apply: an empty keyword list throws, and isInner has no
            // effect.
            var rules = GetRules(process, subProcess, keywords, false);
            var cache = new RulesCache();
            foreach (var rule in rules)
            {
                // Signal rules are skipped the same way as in the overload without keywords.
                if (rule.RuleType != RuleType.SignalRule) cache.AddRule(rule);
            }
            // Global rules are merged last, under the same name-precedence rule.
            GetGlobalRules(cache);
            return cache;
        }

        /// <summary>
        /// Adds to the cache passed in and returns nothing. When the cache was built for the
        /// "Global" process itself, every name is already present and nothing is added.
        /// </summary>
        private void GetGlobalRules(RulesCache repo)
        {
            // Passing null as the sub-process turns into '', which matches any sub-process of the
            // Global process.
            var rules = GetRules("Global",null, false);
            // The loop follows the query's row order. If two global rules share a name, the first
            // one added stays.
            foreach (var rule in rules)
            {
                // Only names that are not in the cache yet are added, so process-specific rules
                // are never replaced by global ones.
                if (!repo.ContainsRule(rule.Name))
                    repo.AddRule(rule);
            }
        }

        /// <summary>
        /// Unlike the list queries, the process and sub-process must match exactly here. An empty
        /// string matches only rules stored with an empty value. If several enabled rows match, the
        /// variable keeps the last one that was assigned.
        /// </summary>
        public LogicRule GetRule(string name, string process, string subProcess)
        {
            // Null process or sub-process becomes '', but here '' is compared with plain equality
            // and not used as a wildcard.
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@rule_name", SqlDbType.NVarChar){ Value=name },
                new SqlParameter("@process", SqlDbType.NVarChar){ Value=process ?? String.Empty },
                new SqlParameter("@sub_process", SqlDbType.NVarChar){ Value=subProcess ?? String.Empty},
                };
            // When no rule matches, @rule_id stays null, every result set is empty, and GetRule
            // returns null.
            return GetRule(@"declare @rule_id int
                    select @rule_id = r.rule_id
                    from adm.rules r
                    where rule_name = @rule_name and process = @process 
                        and sub_process = @sub_process
                        and enabled = 1

                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id
                    where r.rule_id = @rule_id

                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                    where c.parent_rule_id = @rule_id

                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                    where p.rule_id = @rule_id

                    select rule_id, keyword, internal from adm.rule_keywords where rule_id = @rule_id
                    
                    select rule_id, tag_id from adm.rule_scopes where rule_id = @rule_id", parameters);
        }

        /// <summary>
        /// Looks up a single stored version by rule_id, whether or not it is enabled.
        /// </summary>
        public LogicRule GetRuleByVersionId(int ruleId)
        {
            // The version id is the only input, and the batch filters every set on it directly. An
            // unknown id returns null.
            return GetRule(@"
                select R.rule_id, R.master_rule_id, R.rule_name, R.rule_type, R.result_type, 
                       R.not_result, R.data, R.[enabled], R.priority, R.sources,
                       R.process, R.sub_process, N.note, R.expected_parameter_string, R.label
                from adm.rules R
                left outer join adm.rule_notes N on R.rule_id = N.rule_id
                where R.rule_id = @rule_id;

                select C.parent_rule_id, C.child_rule, C.parameter_type_id
                from adm.child_rules C
                where C.parent_rule_id = @rule_id;

                select P.rule_id, P.result_type_id, P.data, P.parameter_type_id
                from adm.rule_parameters P
                where P.rule_id = @rule_id;

                select rule_id, keyword, internal
                from adm.rule_keywords
                where rule_id = @rule_id;

                select rule_id, tag_id
                from adm.rule_scopes
                where rule_id = @rule_id;", new SqlParameter[] { new SqlParameter("@rule_id", SqlDbType.Int) { Value = ruleId } });
        }

        /// <summary>
        /// Takes the enabled version of the given master id. The id here is the master_rule_id, not
        /// the version rule_id.
        /// </summary>
        public LogicRule GetRuleByAlternateId(int ruleId)
        {
            // The master id is the only input and is sent as an int parameter.
            SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@master_rule_id", SqlDbType.Int)
                        {
                            Value=ruleId
                        },
                };
            // If the master has no enabled version, @rule_id stays null, the first result set is
            // empty, and null is returned.
            return GetRule(@"declare @rule_id int
                    select @rule_id = r.rule_id
                    from adm.rules r
                    where r.master_rule_id = @master_rule_id
                    and r.[enabled] = 1

                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id
                    where r.rule_id = @rule_id
                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                    where c.parent_rule_id = @rule_id
                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                    where p.rule_id = @rule_id
                    select rule_id, keyword, internal from adm.rule_keywords where rule_id = @rule_id
                    select rule_id, tag_id from adm.rule_scopes where rule_id = @rule_id", parameters);
        }

        /// <summary>
        /// Same lookup as GetRuleByAlternateId: the enabled version of the given master id, or
        /// null.
        /// </summary>
        public LogicRule GetRuleByMasterId(int masterRuleId)
        {
            return GetRuleByAlternateId(masterRuleId);
        }

        /// <summary>
        /// Looks up the rule by name alone, across all processes. If several enabled rows have this
        /// name, the variable keeps the last one that was assigned.
        /// </summary>
        public LogicRule GetRuleByName(string ruleName)
        {
            // The parameter is named @master_rule_name, but it is compared with rule_name.
            SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@master_rule_name", SqlDbType.NVarChar)
                        {
                            Value=ruleName
                        },
                };
            // When no enabled row has this name, the result is null.
            return GetRule(@"declare @rule_id int
                    select @rule_id = r.rule_id
                    from adm.rules r
                    where r.rule_name = @master_rule_name
                    and r.[enabled] = 1

                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id
                    where r.rule_id = @rule_id
                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                    where c.parent_rule_id = @rule_id
                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                    where p.rule_id = @rule_id
                    select rule_id, keyword, internal from adm.rule_keywords where rule_id = @rule_id
                    select rule_id, tag_id from adm.rule_scopes where rule_id = @rule_id", parameters);
        }

        /// <summary>
        /// Only the version this object was loaded or saved as is disabled. If a newer version has
        /// replaced it since, the newer version stays enabled.
        /// </summary>
        public void DisableRule(LogicRule rule)
        {
            DisableRuleVersion(rule.RuleVersionId);
        }
        /// <summary>
        /// The argument is a version rule_id. Only that one row is disabled; the other versions of
        /// the same master are left as they are.
        /// </summary>
        public void DisableRuleVersion(int ruleId)
        {
            // The connection is opened explicitly here because ExecuteNonQuery, unlike Fill, needs
            // an open connection.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                // Opened before the private DisableRule runs, which expects an open connection.
                connection.Open();

                // A null transaction lets the update commit on its own.
                DisableRule(ruleId, connection, null);
            }
        }
        /// <summary>
        /// Used by DisableRuleVersion without a transaction and by UpdateRule inside one. The
        /// caller owns the connection and must have opened it.
        /// </summary>
        private static void DisableRule(int ruleId, SqlConnection connection, SqlTransaction transaction)
        {
            using (SqlCommand command = new SqlCommand("update adm.rules set enabled = 0 where rule_id = @rule_id", connection))
            {
                // The command must be enlisted in the open transaction, if there is one, or
                // SqlClient throws when it runs.
                if (transaction != null)
                    command.Transaction = transaction;

                // Text is also the default command type.
                command.CommandType = CommandType.Text;
                command.Parameters.Add("@rule_id", SqlDbType.Int).Value = ruleId;
                // The affected row count is not checked. An unknown id, or a row that is already
                // disabled, ends without error.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Finds rules whose name equals any child_rule text of this version and disables every
        /// version of them in the same process, or in any process when Process is ''. Sub-process
        /// is not compared.
        /// </summary>
        public void DisableChildRules(LogicRule rule)
        {

            // The connection is opened explicitly, because ExecuteNonQuery needs it open.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                // The ids are collected first and the update runs afterwards in the same batch, on
                // this one connection, with no explicit transaction.
                using (SqlCommand command = new SqlCommand(@"
                declare @rule_ids table
                (
                  id int not null
                )

                insert into @rule_ids
                select rule_id
                from adm.rules
                where rule_name in
                (select child_rule
                from adm.child_rules
                where parent_rule_id = @rule_id)
                and (process = @process or @process = '')

                update adm.rules
                set enabled = 0
                where rule_id in (select id from @rule_ids)", connection))
                {
                    command.CommandType = CommandType.Text;
                    // The child rows are read by the version id, so only the children of this
                    // version count.
                    command.Parameters.Add("@rule_id", SqlDbType.Int).Value = rule.RuleVersionId;
                    // rule.Process is bound as given, with no null-to-empty replacement.
                    command.Parameters.Add("@process", SqlDbType.NVarChar).Value = rule.Process;
                    // Child texts that match no rule name simply select nothing.
                    command.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Disables every version of the master rule and removes it from all rule sets. The rows
        /// themselves stay in adm.rules.
        /// </summary>
        public void DeleteRule(int masterRuleId)
        {

            // The connection is opened explicitly, because ExecuteNonQuery needs it open.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                // Both statements run as one batch. adm.rule_set_assigment.rule_id holds master
                // ids, the same ids GetRulesByRuleSetId joins on. An unknown master id changes
                // nothing.
                using (SqlCommand command = new SqlCommand("update adm.rules set enabled = 0 where master_rule_id = @master_rule_id; delete from adm.rule_set_assigment where rule_id = @master_rule_id", connection))
                {
                    command.CommandType = CommandType.Text;
                    // The two-argument SqlParameter constructor infers the SQL type from the int
                    // value.
                    command.Parameters.Add(new SqlParameter("@master_rule_id", masterRuleId));
                    // Row counts from both statements are ignored.
                    command.ExecuteNonQuery();
                }
            }
        }       
        
        /// <summary>
        /// Only the rule_set row is deleted. Its rule assignments are not touched by this
        /// statement.
        /// </summary>
        public void DeleteRuleSet(int ruleSetId)
        {

            // The connection is opened explicitly, because ExecuteNonQuery needs it open.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                // Removes one adm.rule_set row. An unknown id deletes nothing and raises no error.
                using (SqlCommand command = new SqlCommand("delete from adm.rule_set where ruleset_id = @ruleset_id", connection))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.Add(new SqlParameter("@ruleset_id", ruleSetId));
                    // The number of deleted rows is not returned.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates a new master id and its first version in one transaction. The master id is
        /// written back into rule.RuleId, and the new version id into rule.RuleVersionId.
        /// </summary>
        public int AddRule(LogicRule rule,string userid)
        {
            // On success the rule object holds the new master and version ids. After a rollback it
            // may still hold ids that were assigned and then rolled back.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                // All inserts below must use this transaction, because the connection now has a
                // pending local transaction.
                SqlTransaction transaction = connection.BeginTransaction("SampleTransaction");
                try
                {
                    // The master row must exist before the version insert, because the version row
                    // carries its id as master_rule_id.
                    rule.RuleId = AddMasterRule(connection,transaction);
                    // The private AddRule enlists each of its commands in the transaction passed
                    // here.
                    AddRule(rule, connection, transaction,userid);
                }
                catch (Exception e)
                {
                    // The message is written to the trace listeners before the rollback.
                    System.Diagnostics.Trace.WriteLine(string.Format("Insert error {0}", e.Message));
                // Roll back the transaction.
                    transaction.Rollback();
                    // A bare throw keeps the original exception and its stack trace.
                    throw;
                }

                // Commit sits outside the try, so a failing commit is not handled by the catch
                // above.
                transaction.Commit();
            }
            // Returns the master id, not the version id. The version id is in rule.RuleVersionId.
            return rule.RuleId;
        }

        /// <summary>
        /// The caller must pass an open connection and its transaction. The insert and
        /// scope_identity run in one batch, so the id read is the one from this insert.
        /// </summary>
        private int AddMasterRule(SqlConnection connection, SqlTransaction transaction)
        {
            // If the reader returns no row, the method returns 0.
            int returnValue = 0;
            // Inserts a row made only of default values. scope_identity() returns a numeric value,
            // which Convert.ToInt32 turns into an int.
            using (SqlCommand command = new SqlCommand(
                @"
                    insert into [adm].[master_rules] default values
                    select scope_identity() as master_rule_id", 
                    connection, transaction))
            {
                // The reader is disposed before the connection runs its next command. Without
                // that, a second command could not run while the reader is open.
                using (SqlDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        returnValue = Convert.ToInt32(rdr["master_rule_id"]);  
                    } 
                }
            }
            // The caller stores this value in rule.RuleId.
            return returnValue;
        }

        /// <summary>
        /// Inserts one version row and then its note, child rules, keywords, parameters and scopes,
        /// all on the same command and transaction. rule.RuleId must already hold the master id.
        /// </summary>
        private static void AddRule(LogicRule rule, SqlConnection connection, SqlTransaction transaction, string userId)
        {
            // The command is built without the transaction, and the transaction is attached before
            // its first execution. The same command object is reused for every insert that
            // follows.
            using (SqlCommand command = new SqlCommand(
@"insert into adm.rules (master_rule_id, rule_name, rule_type, result_type, not_result, data, 
                        process, sub_process, priority, sources, expected_parameter_string, user_id, label)
                    values (@master_rule_id, @rule_name, @rule_type, @result_type, @not_result, @data, 
                        @process, @sub_process, @priority, @sources, @expected_parameter_string, @user_id, @label)
                    select scope_identity() as rule_id", connection))
            {

                // The name is bound without a null replacement.
                command.Parameters.Add("@rule_name", SqlDbType.NVarChar).Value = rule.Name;
                // Enum values are stored as their integer numbers. GetRuleType and GetResultType
                // check them when the rule is read back.
                command.Parameters.Add("@rule_type", SqlDbType.Int).Value = Convert.ToInt32(rule.RuleType);
                command.Parameters.Add("@result_type", SqlDbType.Int).Value = Convert.ToInt32(rule.ResultType);
                // InvertResult is read back from not_result. Literal rules do not read that
                // column.
                command.Parameters.Add("@not_result", SqlDbType.Bit).Value = rule.InvertResult;
                // Holds the master id that the caller put in rule.RuleId: a new one from
                // AddMasterRule, or the kept one in UpdateRule.
                command.Parameters.Add("@master_rule_id", SqlDbType.Int).Value = rule.RuleId;
                // Null data is stored as an empty string, so on read it comes back as "", not
                // null.
                if (rule.Data != null)
                    command.Parameters.Add("@data", SqlDbType.NVarChar).Value = rule.Data;
                else
                    command.Parameters.Add("@data", SqlDbType.NVarChar).Value = String.Empty;
                // Null process is stored as ''. The list queries treat '' as a wildcard for the
                // filter value, not for the stored value.
                if (rule.Process != null)
                    command.Parameters.Add("@process", SqlDbType.NVarChar).Value = rule.Process;
                else
                    command.Parameters.Add("@process", SqlDbType.NVarChar).Value = String.Empty;

                // Null sub-process is stored as '', and GetRule(name, process, subProcess) matches
                // it with an empty subProcess argument.
                if (rule.SubProcess != null)
                    command.Parameters.Add("@sub_process", SqlDbType.NVarChar).Value = rule.SubProcess;
                else
                    command.Parameters.Add("@sub_process", SqlDbType.NVarChar).Value = String.Empty;

                // Convert.ToInt32 throws OverflowException if Priority is outside the int range.
                command.Parameters.Add("@priority", SqlDbType.Int).Value = Convert.ToInt32(rule.Priority);
                // The sources are stored as one comma-joined string and split again on read by
                // GetSources, so a source that contains a comma would come back as two sources.
                // Sources must not be null.
                command.Parameters.Add("@sources", SqlDbType.NVarChar).Value = String.Join(",", rule.Sources.ToArray());

                // A null expected parameter string is stored as '' and comes back as "".
                if (rule.ExpectedParameterString != null)
                    command.Parameters.Add("@expected_parameter_string", SqlDbType.NVarChar).Value = rule.ExpectedParameterString;
                else
                    command.Parameters.Add("@expected_parameter_string", SqlDbType.NVarChar).Value = String.Empty;

                // userId is not replaced when it is null. A null value leaves the parameter unset,
                // and the insert then fails with a missing-parameter error.
                command.Parameters.Add("@user_id", SqlDbType.NVarChar, 256).Value = userId;

                // A null label is stored as '' and comes back as "".
                if (rule.Label != null)
                    command.Parameters.Add("@label", SqlDbType.NVarChar).Value = rule.Label;
                else
                    command.Parameters.Add("@label", SqlDbType.NVarChar).Value = string.Empty;

                // The transaction is attached before the first execution, because the connection
                // holds a pending transaction.
                command.Transaction = transaction;
                // Text is also the default command type.
                command.CommandType = CommandType.Text;
                // Runs the version insert and reads scope_identity. The reader is closed at the
                // end of this block, before the next ExecuteNonQuery on the same connection.
                using (SqlDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        // The new version id has to be set before the inserts that follow, because
                        // they all use it as their rule_id.
                        rule.RuleVersionId = Convert.ToInt32(rdr["rule_id"]);
                    }
                }

                // A note row is written only when the note is non-empty. On read, a missing note
                // row comes back as an empty string.
                if (!string.IsNullOrEmpty(rule.Note))
                {
                    // The command text is replaced, so the command now inserts notes.
                    command.CommandText = "insert into adm.rule_notes (rule_id, note) values (@rule_id, @note)";
                    // Removes the version insert's parameters, so only @rule_id and @note are
                    // sent.
                    command.Parameters.Clear();
                    command.Parameters.Add(new SqlParameter("@rule_id", rule.RuleVersionId));
                    command.Parameters.Add(new SqlParameter("@note", rule.Note));
                    // One note row is written, keyed by the new version id.
                    command.ExecuteNonQuery();
                }

                // Child rows are inserted in list order. Reads sort them by child_rule_id, so
                // their order is kept when identity values grow with each insert.
                command.CommandText = "insert into adm.child_rules (parent_rule_id, child_rule, parameter_type_id) values (@parent_rule_id, @child_rule, @parameter_type_id)";
                // An empty child list writes no rows. A Literal rule is read back without children
                // anyway.
                foreach (RuleChild child in rule.RulesInSet)
                {
                    // Null child text is stored as ''. The parameter type is taken from
                    // child.Type.
                    SqlParameter[] addChildRuleParameters = new SqlParameter[] { 
                            new SqlParameter("@parent_rule_id", rule.RuleVersionId), 
                            new SqlParameter("@child_rule", SqlDbType.NVarChar) {Value = child.Text ?? String.Empty}, 
                            new SqlParameter("@parameter_type_id", child.Type)
                       };
                    // Cleared for each child, because all iterations share one command.
                    command.Parameters.Clear();
                    command.Parameters.AddRange(addChildRuleParameters);
                    // Each insert gets its own identity value, which the reads sort by.
                    command.ExecuteNonQuery();
                }

                // The text is set once here, because AddKeywords changes only the parameters.
                command.CommandText = "insert into adm.rule_keywords (rule_id, keyword, internal) values (@rule_id, @keyword, @internal)";

                // User keywords are stored with internal = 0, exactly as given. No lowercasing
                // happens on write.
                AddKeywords(rule.RuleVersionId, rule.Keywords, false, command);
                // Internal keywords are stored with internal = 1. GetNotIgnoredRules looks for
                // "ignore" in these.
                AddKeywords(rule.RuleVersionId, rule.InternalKeywords, true, command);

                // AddLogicParameters sets its own command text, so the keyword text above stops
                // applying from here on.
                AddLogicParameters(rule, command);
                // Scopes are written last. This method commits nothing; the caller's transaction
                // decides whether the rows stay.
                AddScopes(rule, command);
            }
        }

        /// <summary>
        /// The old version is disabled and the new one is added in one transaction, so there is
        /// never a moment with zero or two enabled versions. The rule keeps its RuleId, so the new
        /// row shares the master id.
        /// </summary>
        public void UpdateRule(LogicRule rule, string userName)
        {
            // Every command in this method runs on this one connection and its transaction.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                // The connection is opened explicitly before the transaction starts.
                connection.Open();

                // Both the disable and the inserts use this transaction, so other sessions see
                // either the old version or the new one.
                SqlTransaction transaction = connection.BeginTransaction("SampleTransaction");
                try
                {
                    // Uses the version id held by the object before the update. After AddRule
                    // runs, the object holds the new id.
                    DisableRule(rule.RuleVersionId, connection, transaction);
                    // The rule keeps its RuleId, so the new row shares the master id.
                    // rule.RuleVersionId is overwritten with the new version id.
                    AddRule(rule, connection, transaction, userName);
                    // Unlike the public AddRule, Commit is inside the try here, so a failing
                    // commit also leads to Rollback.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    // The original exception is rethrown after the rollback.
                    throw;
                }

            }
        }

        /// <summary>
        /// exists starts as true, so if the query returns no row the name counts as taken.
        /// </summary>
        public bool NameExists(string name)
        {
            // The default is used only if Read returns false. count(*) always returns exactly one
            // row, so in practice it is replaced.
            bool exists = true;
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                // The connection is opened explicitly, because ExecuteReader needs it open.
                connection.Open();
                using (SqlCommand command = new SqlCommand(
                    "select count(*) amount from adm.rules where rule_name = @rule_name and enabled = 1",
                    connection))
                {
                    // The name is compared across every process and sub-process. For example, two
                    // enabled rows named the same in different processes give amount 2, and the
                    // method returns true.
                    command.Parameters.Add("@rule_name", SqlDbType.NVarChar).Value = name;
                    using (SqlDataReader rdr = command.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            // Any count above zero means the name is in use.
                            exists = 0 < Convert.ToInt32(rdr["amount"]);
                        }
                    }
                }
            }

            // The connection is closed by the using block before the result is returned.
            return exists;
        }

        /// <summary>
        /// The caller must set CommandText, the connection and the transaction first. Duplicates in
        /// the list become duplicate rows, and an empty list inserts nothing.
        /// </summary>
        private static void AddKeywords(int ruleId, List<string> keywords, bool systemKeyword, SqlCommand command)
        {
            // Parameters are cleared and added again on each pass, because the same command is
            // used for every row.
            foreach (String keyword in keywords)
            {
                command.Parameters.Clear();
                command.Parameters.Add("@rule_id", SqlDbType.Int).Value = ruleId;
                command.Parameters.Add("@keyword", SqlDbType.NVarChar).Value = keyword;
                command.Parameters.Add("@internal", SqlDbType.Bit).Value = systemKeyword;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a new enabled row without disabling the existing one. Repeated calls with the
        /// same name leave several enabled rows, which GetParameters returns together.
        /// </summary>
        public void AddParameter(string process, string subProcess, string machine, string name, TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType dataType, object value)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                // The connection is opened explicitly, because the private AddParameter runs
                // ExecuteNonQuery on it.
                connection.Open();
                // With a null transaction, the batch's own begin and commit make the insert atomic
                // on its own.
                AddParameter(process, subProcess, machine, name, dataType, value, connection, null);
            }
        }

        /// <summary>
        /// The T-SQL starts and commits its own transaction: the enabled row with the same name,
        /// process, sub-process and machine is disabled, and a new row is inserted. A value row is
        /// added only when the value is not null.
        /// </summary>
        public void SetParameter(MemoryParameterDefinition parameter)
        {
            // The update matches rows after the null-to-'' replacement. For example, a null
            // MachineName disables only rows stored with machine_name ''.
            using(SqlConnection connection = new SqlConnection(ConnectionString))
            using(SqlCommand command = new SqlCommand(
                @"
                    begin transaction
                    declare @parameter_id int

                    update adm.engine_parameters
                    set [enabled] = 0
                    where
                      [name] = @name
                      and [process] = @process
                      and [sub_process] = @sub_process
                      and [machine_name] = @machine_name
                      and [enabled] = 1

                    insert into adm.engine_parameters
                    (
                      [name],
                      [result_type],
                      [process],
                      [sub_process],
                      [machine_name],
                      [enabled]
                    )
                    values
                    (
                      @name,
                      @result_type,
                      @process,
                      @sub_process,
                      @machine_name,
                      1
                    )

                    set @parameter_id = scope_identity()

                    if @value is not null
                    begin
                        insert into adm.engine_parameter_values
                        (
                          parameter_id,
                          type_name,
                          value
                        )
                        values
                        (
                          @parameter_id,
                          @type_name,
                          @value
                        )
                    end
                    commit transaction", connection))
            {
                // The connection is opened after the command is built, and before parameters are
                // added and the batch runs.
                connection.Open();
                // Binds the seven parameters the batch uses, including the serialized value and
                // its type name.
                CreateSqlAddUpdateParameters(command, parameter.Process, parameter.SubProcess, parameter.MachineName, parameter.Name, parameter.DataType, parameter.Value);
                // The batch has no error handling. If a statement fails, the open transaction is
                // left for the server to roll back when the connection closes.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Disables the row by parameter.Id, not by name, and then inserts a fresh row.
        /// Parameter.Id must therefore be the id of the row being replaced.
        /// </summary>
        public void UpdateParameter(MemoryParameterDefinition parameter)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                // The private AddParameter batch has its own begin and commit transaction. In SQL
                // Server these nest inside this transaction: the inner commit only lowers
                // @@TRANCOUNT, and nothing is final until Commit below.
                SqlTransaction transaction = connection.BeginTransaction();
                try
                {
                    // Disable the parameter.
                    DisableParameter(parameter.Id, connection, transaction);

                    // Add the new instance.
                    AddParameter(parameter.Process, parameter.SubProcess, parameter.MachineName, parameter.Name, parameter.DataType, parameter.Value, connection, transaction);

                    // Both the disable and the insert become visible together at this point.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // Rollback is attempted for any failure, including a failing Commit.
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (InvalidOperationException)
                    {
                        // An InvalidOperationException from Rollback propagates in place of the
                        // original exception.
                        throw;
                    }
                    // When the rollback succeeds, the original exception is rethrown with its
                    // stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// scope_identity() is read only when a value is given. A parameter with a null value gets
        /// no row in engine_parameter_values and comes back as null.
        /// </summary>
        private void AddParameter(string process, string subProcess, string machineName, string name, TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType dataType, object value, SqlConnection connection, SqlTransaction transaction)
        {
            // Expects an open connection. The insert and the optional value insert run in one
            // batch, so scope_identity refers to this insert.
            using(SqlCommand command = new SqlCommand(
                    @"declare @parameter_id int
                    begin transaction
                    insert into adm.engine_parameters
                    (
                      [name],
                      [result_type],
                      [process],
                      [sub_process],
                      [machine_name],
                      [enabled]
                    )
                    values
                    (
                      @name,
                      @result_type,
                      @process,
                      @sub_process,
                      @machine_name,
                      1
                    )

                    if @value is not null
                    begin
                        set @parameter_id = scope_identity()

                        insert into adm.engine_parameter_values
                        (
                          parameter_id,
                          type_name,
                          value
                        )
                        values
                        (
                          @parameter_id,
                          @type_name,
                          @value
                        )
                    end
                    commit transaction", 
                    connection))
            {
                // When a transaction is given, the command must be enlisted in it, or it fails on
                // a connection with a pending transaction.
                if(transaction != null)
                {
                    command.Transaction = transaction;
                }

                // Adds every parameter the batch uses. A null value binds DBNull to both
                // @type_name and @value.
                CreateSqlAddUpdateParameters(command, process, subProcess, machineName, name, dataType, value);

                // Returns nothing. The new parameter_id is not reported to the caller.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Disables one row by id. An unknown id changes nothing. The only caller passes an open
        /// connection and a transaction.
        /// </summary>
        private void DisableParameter(int parameterId, SqlConnection connection, SqlTransaction transaction)
        {
            // Only the enabled flag is changed. The value row stays linked to the disabled
            // parameter.
            using (SqlCommand command = new SqlCommand("update adm.engine_parameters set enabled = 0 where parameter_id = @parameter_id", connection))
            {
                // Assigned without a null check. The caller in this file always supplies a
                // transaction.
                command.Transaction = transaction;

                command.Parameters.Add("@parameter_id", SqlDbType.Int).Value = parameterId;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns enabled parameters matching the filters, with each value deserialized back to
        /// its stored type. The left join means a parameter without a value row still appears, with
        /// a null value.
        /// </summary>
        public List<MemoryParameterDefinition> GetParameters(string process, string subProcess, string machineName)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(
                @"select e.[parameter_id], e.[name], e.[result_type], e.[process],
                            e.[sub_process], e.[machine_name], ev.[type_name], ev.[value]
                            from adm.engine_parameters e 
                            left outer join adm.engine_parameter_values ev on e.parameter_id = ev.parameter_id
                            where e.enabled = 1 
                                and (e.process = @process or @process = '')
                                and (e.sub_process = @sub_process or @sub_process = '')
                                and (e.machine_name = @machine_name or @machine_name = '')",
                connection))
            {
                // The connection is opened explicitly, because ExecuteReader needs it open.
                connection.Open();

                // An empty filter matches every row, so null process, sub-process or machine means
                // "any". Several enabled rows with the same name can then be returned.
                AddGroupingParameters(process, subProcess, command);
                // Null machine name becomes '', which the query treats as any machine.
                command.Parameters.Add("@machine_name", SqlDbType.NVarChar).Value = machineName ?? String.Empty;

                // Stays empty when nothing matches.
                var parameters = new List<MemoryParameterDefinition>();

                // The reader streams the rows. Every row is read and deserialized before the
                // connection is closed.
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // A stored result_type that ResultType does not define throws, which ends
                        // the whole read.
                        TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType resultType = GetResultType(Convert.ToInt32(dr["result_type"]));

                        // dr["type_name"] is DBNull when no value row exists. ToString then gives
                        // "", but ConvertParameterToDataType returns null before it uses the type
                        // name.
                        MemoryParameterDefinition item = new MemoryParameterDefinition(
                            Convert.ToInt32(dr["parameter_id"]),
                            Convert.ToString(dr["name"]),
                            resultType,
                            ConvertParameterToDataType(dr["type_name"].ToString(), dr["value"]),
                            Convert.ToString(dr["process"]),
                            Convert.ToString(dr["sub_process"]),
                            Convert.ToString(dr["machine_name"])
                        );

                        // Rows are added in reader order. The query has no ORDER BY.
                        parameters.Add(item);
                    }
                }

                // The list is returned after the reader is disposed, and the connection is closed
                // by the using block.
                return parameters;
            }
        }

        /// <summary>
        /// Same filters as GetParameters plus an exact name match. Null or '' process, sub-process
        /// or machine still match any value.
        /// </summary>
        public MemoryParameterDefinition GetParameter(string process, string subProcess, string machineName, string name)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(
                @"select e.[parameter_id], e.[name], e.[result_type], e.[process],
                            e.[sub_process], e.[machine_name], ev.[type_name], ev.[value]
                            from adm.engine_parameters e 
                            left outer join adm.engine_parameter_values ev on e.parameter_id = ev.parameter_id
                            where e.enabled = 1 
                                and (e.[name] = @name)
                                and (e.process = @process or @process = '')
                                and (e.sub_process = @sub_process or @sub_process = '')
                                and (e.machine_name = @machine_name or @machine_name = '')",
                connection))
            {
                // The connection is opened explicitly, because ExecuteReader needs it open.
                connection.Open();

                AddGroupingParameters(process, subProcess, command);

                // The name is compared exactly and is not replaced when null.
                command.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;
                command.Parameters.Add("@machine_name", SqlDbType.NVarChar).Value = machineName ?? String.Empty;

                // Stays null when no row matches, and that null is returned.
                MemoryParameterDefinition definition = null;

                using (SqlDataReader dr = command.ExecuteReader())
                {
                    // Only the first matching row is used. When the filters are empty and several
                    // rows match, which one comes first is not fixed.
                    if (dr.Read())
                    {
                        TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType resultType = GetResultType(Convert.ToInt32(dr["result_type"]));

                        // The name argument is used rather than the column value. Equality in SQL
                        // can depend on collation, so the returned name keeps the caller's
                        // spelling.
                        definition = new MemoryParameterDefinition(
                            Convert.ToInt32(dr["parameter_id"]),
                            name,
                            resultType,
                            ConvertParameterToDataType(dr["type_name"].ToString(), dr["value"]),
                            Convert.ToString(dr["process"]),
                            Convert.ToString(dr["sub_process"]),
                            Convert.ToString(dr["machine_name"])
                        );
                    }
                }

                // The result is null or the first matching row.
                return definition;
            }
        }

        /// <summary>
        /// The same command runs once for each non-null context. A name found in a later context is
        /// written with SetElement after an earlier one, so the later context's value is the one
        /// that stays if SetElement overwrites.
        /// </summary>
        public MemoryModule GetParameterCache(ICollection<GroupingContext> contextList)
        {
            // One command and one connection serve every context. Only process and sub-process
            // filter the rows here, so rows from any machine are included.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(
                @"select e.[parameter_id], e.[name], e.[result_type], ev.[type_name], ev.[value]
                            from adm.engine_parameters e 
                            left outer join adm.engine_parameter_values ev on e.parameter_id = ev.parameter_id
                            where e.enabled = 1
                            and (e.process = @process or @process = '')
                            and (e.sub_process = @sub_process or @sub_process = '')",
                connection))
            {
                // The connection is opened once and reused for each context's query.
                connection.Open();

                // An empty context list, or one holding only nulls, returns an empty module.
                var cache = new MemoryModule();
                // The list's enumeration order decides which context's value wins for a name found
                // in several contexts.
                foreach (var context in contextList)
                    if (context != null)
                    {
                        // Parameters are cleared before each context, because
                        // AddGroupingParameters adds @process and @sub_process again.
                        command.Parameters.Clear();
                        AddGroupingParameters(context.Process, context.SubProcess, command);

                        // Each reader is disposed before the next context's query runs on the same
                        // connection.
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // A stored result_type that ResultType does not define throws and
                                // aborts the whole cache build.
                                TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType resultType = GetResultType(Convert.ToInt32(dr["result_type"]));

                                // Values are keyed by name only. For example, parameter "X" in two
                                // contexts produces one entry holding the later context's value,
                                // if SetElement replaces existing entries.
                                cache.SetElement(
                                    Convert.ToString(dr["name"]),
                                    resultType,
                                    ConvertParameterToDataType(dr["type_name"].ToString(), dr["value"])
                                );
                            }
                        }
                    }
                // The module is returned after the connection is closed.
                return cache;
            }
        }

        private static void CreateSqlAddUpdateParameters(SqlCommand command, string process, string subProcess, string machineName, string name, TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType dataType, object value)
        {
            AddGroupingParameters(process, subProcess, command);

            // Null machine name is stored as '', to match the '' wildcard used in reads.
            command.Parameters.Add("@machine_name", SqlDbType.NVarChar).Value = machineName ?? String.Empty;
            SqlParameter p = new SqlParameter("@name", SqlDbType.NVarChar);
            p.Value = name;
            command.Parameters.Add(p);

            p = new SqlParameter("@result_type", SqlDbType.Int);
            // The enum is stored as its integer number. GetResultType checks it on read.
            p.Value = (int)dataType;
            command.Parameters.Add(p);

            // The assembly-qualified name is stored so that the read side can give DataSerializer
            // the exact runtime type to deserialize.
            p = new SqlParameter("@type_name", SqlDbType.NVarChar);
            // Nullable, because a null value binds DBNull here, and the batches use that to skip
            // the value row.
            p.IsNullable = true;
            if (value != null)
                p.Value = value.GetType().AssemblyQualifiedName;
            else
                p.Value = DBNull.Value;
            command.Parameters.Add(p);

            // The parameter is typed Xml, so the serializer's output must be well-formed XML, or
            // SQL Server rejects the batch.
            p = new SqlParameter("@value", SqlDbType.Xml);
            p.IsNullable = true;
            // Serialized only when non-null. The batches test @value for null to decide whether a
            // value row is written.
            if (value != null)
                p.Value = DataSerializer.SerializeObject(value);
            else
                p.Value = DBNull.Value;
            command.Parameters.Add(p);
        }

        /// <summary>
        /// Builds an NVarChar parameter that never carries null: null becomes ''.
        /// </summary>
        private static SqlParameter CreateStringSqlParameter(String name, String value)
        {
            SqlParameter p = new SqlParameter(name, SqlDbType.NVarChar);
            if (value != null)
                p.Value = value;
            else
                p.Value = String.Empty;
            // Returned without adding it to a collection, so the caller chooses the command.
            return p;
        }

        /// <summary>
        /// Turns a stored value column back into an object, using the type name saved beside it.
        /// </summary>
        private static object ConvertParameterToDataType(String typeName, object value)
        {
            // NULL here comes from the left join when there is no value row, and it is read as a
            // null value.
            if (value == DBNull.Value)
                return null;

            // value.ToString() gives the XML text. typeName must be the name that was stored with
            // it.
            return DataSerializer.DeserializeObject(typeName, value.ToString());
        }

        /// <summary>
        /// The adapter is built from the connection string, so it creates, opens and closes its own
        /// connection. The batch must return five result sets in the usual order.
        /// </summary>
        private LogicRule GetRule(string sql, SqlParameter[] sqlParameters)
        {
            // The DataSet is disposed on exit, after CreateRuleInstance has copied what it needs
            // into the rule.
            using (DataSet ds = new DataSet())
            {
                using (SqlDataAdapter sda = new SqlDataAdapter(sql, ConnectionString))
                {
                    // The parameter objects are created fresh by each caller, so adding them to
                    // this command's collection does not clash with another command.
                    sda.SelectCommand.Parameters.AddRange(sqlParameters);
                    // Fill opens the adapter's connection, reads every result set into its own
                    // table and closes the connection.
                    sda.Fill(ds);
                }

                // When there is no row, the result is null and the other tables are not read.
                // Otherwise the first row is taken, and every row of the other tables belongs to
                // that rule, because each query filters them by the same @rule_id.
                if (ds.Tables[0].Rows.Count == 0) return null;

                // Only the first row is used. The single-rule queries filter on one rule_id, so at
                // most one row is expected.
                DataRow dr = ds.Tables[0].Rows[0];
                // The id comes from the row and not from any argument, so name and master-id
                // lookups still get the version id.
                int ruleID = Convert.ToInt32(dr["rule_id"]);
                // Select() with no filter returns all rows in table order, which keeps the
                // child_rule_id order only where the batch sorted.
                DataRow[] subRows = ds.Tables[1].Select();
                DataRow[] paramRows = ds.Tables[2].Select();
                DataRow[] keywordRows = ds.Tables[3].Select();
                DataRow[] scopeRows = ds.Tables[4].Select();
                // Built with forEdit true, so single-rule lookups always include the note.
                return CreateRuleInstance(ruleID, dr, subRows, paramRows, keywordRows, scopeRows, true);
            }
        }

        /// <summary>
        /// Expects a command whose connection is not yet open, or already open. Fill opens a closed
        /// connection and closes it again, and leaves an open one open.
        /// </summary>
        private DataSet CreateDataSet(SqlCommand selectCommand)
        {
            var result = new DataSet();
            using (SqlDataAdapter da = new SqlDataAdapter(selectCommand))
            {
                // One table is added per result set, named Table, Table1 and so on. Callers index
                // them by position.
                da.Fill(result);
            }
            return result;
        }

        /// <summary>
        /// Adds both parameters to the command without clearing first. Calling it twice on one
        /// command without Parameters.Clear() adds duplicate names.
        /// </summary>
        private static void AddGroupingParameters(string process, string subProcess, SqlCommand command)
        {
            // Null becomes '', which the queries treat as "match any". The list queries depend on
            // this, because a null parameter would match nothing.
            command.Parameters.Add("@process", SqlDbType.NVarChar).Value = process ?? String.Empty;
            command.Parameters.Add("@sub_process", SqlDbType.NVarChar).Value = subProcess ?? String.Empty;
        }

        /// <summary>
        /// Turns one rule row and its related rows into a LogicRule or a LiteralRule. It sets the
        /// extra fields that the constructors do not take. Every stored enum number is checked, and
        /// an unknown one throws.
        /// </summary>
        private static LogicRule CreateRuleInstance(int ruleId, DataRow row, DataRow[] childRows, DataRow[] parameters, DataRow[] keywords, DataRow[] scopes, bool forEdit)
        {
            // Convert.ToString turns a DBNull column into "", so null columns never come back as
            // null strings.
            string name = Convert.ToString(row["rule_name"]);
            RuleType type = GetRuleType(Convert.ToInt32(row["rule_type"]));
            TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType resultType = GetResultType(Convert.ToInt32(row["result_type"]));
            string process = Convert.ToString(row["process"]);
            // Stays null when forEdit is false. When forEdit is true and there is no note row, it
            // becomes "", because Convert.ToString(DBNull) is "".
            string note = null;
            var expectedParameterString = Convert.ToString(row["expected_parameter_string"]);
            var label = Convert.ToString(row["label"]);
            // The note column is read only here. The other columns are read either way.
            if (forEdit) note = Convert.ToString(row["note"]);
            LogicRule rule;
            // Filled by GetKeywordParameters through its out parameter in either branch, and added
            // to the rule afterwards.
            List<string> internalKeywords;
            // Literal rules are built without child rules, parameters or the not_result flag.
            // Every other type gets the full set.
            if (type == RuleType.Literal)        //LiteralRule
                rule = new LiteralRule
                    (
                    ruleId, Convert.ToInt32(row["master_rule_id"]), name, Convert.ToString(row["data"]), resultType,
                    process, Convert.ToString(row["sub_process"]), note,
                    GetKeywordParameters(keywords, out internalKeywords), Convert.ToBoolean(row["enabled"]),
                    Convert.ToInt32(row["priority"])
                    );
            else
                rule = new LogicRule
                    (
                    ruleId, Convert.ToInt32(row["master_rule_id"]), name, resultType, type,
                    GetChildRuleBag(childRows), GetRuleParameters(parameters),
                    process, Convert.ToString(row["sub_process"]), Convert.ToBoolean(row["not_result"]),
                    Convert.ToString(row["data"]), note, GetKeywordParameters(keywords, out internalKeywords),
                    Convert.ToBoolean(row["enabled"]), Convert.ToInt32(row["priority"])
                    );
            // Internal keywords are added to the list the constructor created, rather than passed
            // in.
            rule.InternalKeywords.AddRange(internalKeywords);
            // Sources are appended to the rule's existing Sources list, not assigned.
            rule.Sources.AddRange(GetSources(row));
            rule.ExpectedParameterString = expectedParameterString;
            // Scopes replace any list the constructor set.
            rule.Scopes = GetRuleScopes(scopes);
            rule.Label = label;
            // The rule holds only values copied out of the rows, so it stays valid after the
            // DataSet is disposed.
            return rule;
        }

        /// <summary>
        /// Reverses the comma join done on write. For example, "a,b" gives ["a","b"], and "a,,b"
        /// gives three entries, with an empty one in the middle.
        /// </summary>
        private static IEnumerable<string> GetSources(DataRow row)
        {
            // An empty or null sources column gives no sources, not a single empty one.
            var value = Convert.ToString(row["sources"]);
            return
                string.IsNullOrEmpty(value)
                    ? new string[]{}
                    : value.Split(',');
        }

        /// <summary>
        /// Converts a stored integer into ResultType. Rule rows, rule parameter rows and engine
        /// parameter rows all go through this check.
        /// </summary>
        private static TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType GetResultType(int storedValue)
        {
            // Casting an int to an enum never fails, so IsDefined is what rejects stored numbers
            // the enum does not know.
            var resultType = (TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType) storedValue;
            // For example, if 99 is not a ResultType member, the read fails with "Invalid result
            // type: 99.".
            if (!Enum.IsDefined(typeof (TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType), resultType))
            {
                throw new InvalidOperationException(string.Format("Invalid result type: {0}.", storedValue));
            }
            return resultType;
        }

        /// <summary>
        /// Same check as GetResultType, for the rule_type column.
        /// </summary>
        private static RuleType GetRuleType(int storedValue)
        {
            var ruleType = (RuleType)storedValue;
            // An unknown number stops the whole list read, because the exception is not caught by
            // the callers in this file.
            if (!Enum.IsDefined(typeof(RuleType), ruleType))
            {
                throw new InvalidOperationException(string.Format("Invalid rule type: {0}.", storedValue));
            }
            return ruleType;
        }

        /// <summary>
        /// Keeps the order of the rows it is given. The batches sort child rows by child_rule_id.
        /// </summary>
        private static List<IRuleChild> GetChildRuleBag(DataRow[] childRules)
        {
            var childBag = new List<IRuleChild>();
            foreach (var child in childRules)
            {
                // The unboxing cast here has no IsDefined check, so any number of the right
                // underlying type passes. A number of the wrong type throws InvalidCastException.
                childBag.Add(new RuleChild(
                                 Convert.ToString(child["child_rule"]),
                                 (ParameterType)child["parameter_type_id"]));
            }

            return childBag;
        }

        /// <summary>
        /// Keeps row order, which the batches sort by rule_parameter_id, so the list order matches
        /// the insert order.
        /// </summary>
        private static List<ILogicParameter> GetRuleParameters(DataRow[] parameters)
        {
            var ruleParameters = new List<ILogicParameter>();
            foreach (DataRow param in parameters)
            {
                TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType paramType =
                    GetResultType(Convert.ToInt32(param["result_type_id"]));

                object paramValue;
                // A null data column becomes a null parameter value. It is stored back as DBNull
                // by AddLogicParameters.
                if (!param.IsNull("data"))
                {
                    // The stored value is passed on as it came from the column. No type conversion
                    // is done here.
                    paramValue = param["data"];
                }
                else
                {
                    paramValue = null;
                }
                // Both enum columns are checked. Either one holding an unknown value throws
                // InvalidOperationException.
                LogicParameter logicParameter = new LogicParameter(paramValue, paramType,
                                                                   GetParameterType(param["parameter_type_id"]));
                ruleParameters.Add(logicParameter);
            }
            return ruleParameters;
        }

        /// <summary>
        /// Reads each tag_id as a long, whatever integer type the column has, through
        /// Convert.ToInt64.
        /// </summary>
        private static List<long> GetRuleScopes(DataRow[] scopes)
        {
            var scopeList = new List<long>();
            foreach (DataRow param in scopes)
            {
                // Convert.ToInt64 throws if tag_id is null.
                long paramValue = Convert.ToInt64(param["tag_id"]);
                scopeList.Add(paramValue);
            }
            return scopeList;
        }

        /// <summary>
        /// Splits keyword rows by the internal flag. The returned list holds user keywords and the
        /// out list holds internal ones, each in row order.
        /// </summary>
        private static List<string> GetKeywordParameters(DataRow[] keywords, out List<string> internalKeywords)
        {
            var keywordList = new List<string>();
            internalKeywords = new List<string>();
            foreach (DataRow keyword in keywords)
            {
                string keywordValue = Convert.ToString(keyword["keyword"]);
                // Convert.ToBoolean on a null flag throws. A stored 0 or 1 maps to false or true.
                if (Convert.ToBoolean(keyword["internal"]))
                {
                    internalKeywords.Add(keywordValue);
                }
                else
                {
                    keywordList.Add(keywordValue);
                }
            }

            return keywordList;
        }

        /// <summary>
        /// Used for rule parameter rows. Child rows do their cast in GetChildRuleBag without this
        /// check.
        /// </summary>
        private static ParameterType GetParameterType(object storedValue)
        {
            // Also an unboxing cast: a stored type that does not match the enum's underlying type
            // throws before IsDefined is reached.
            var parameterType = (ParameterType) storedValue;
                
            // The IsDefined check catches numbers of the right type that ParameterType does not
            // name.
            if (!Enum.IsDefined(typeof (ParameterType), parameterType))
            {
                throw new InvalidOperationException(string.Format("Invalid parameter type: {0}.", storedValue));
            }
            return parameterType;
        }

        /// <summary>
        /// The base rule-list batch: no type filter, with '' acting as a wildcard for process and
        /// sub-process. Its five result sets are in the order every loader indexes.
        /// </summary>
        private static string GetDomainRulesSql()
        {
            return @"declare @rule_ids table (rule_id int)

                    insert into @rule_ids
                    select r.rule_id
                    from adm.rules r
                    where r.[enabled] = 1 
                            and (r.process = @process or @process = '')
                            and (r.sub_process = @sub_process or @sub_process = '')
                    
                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    inner join @rule_ids i on r.rule_id = i.rule_id
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id

                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                        inner join @rule_ids i on c.parent_rule_id = i.rule_id
                        order by child_rule_id
                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                        inner join @rule_ids i on p.rule_id = i.rule_id
                        order by p.rule_parameter_id
                    select k.rule_id, k.keyword, k.internal from adm.rule_keywords k
                    inner join @rule_ids i on k.rule_id = i.rule_id

                    select s.rule_id, s.tag_id from adm.rule_scopes s
                    inner join @rule_ids i on s.rule_id = i.rule_id";
        }

        /// <summary>
        /// Uses no parameters. The excluded type numbers are part of the text.
        /// </summary>
        private static string GetAvailableFunctionsAndRulesSql()
        {
            // Leaves out the listed rule type numbers and returns every other enabled rule of any
            // process.
            return @"declare @rule_ids table (rule_id int)

                    insert into @rule_ids
                    select r.rule_id
                    from adm.rules r
                    where r.[enabled] = 1 
                            and  rule_type not in (10,15,16,17,32,33,34,35)
                    
                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    inner join @rule_ids i on r.rule_id = i.rule_id
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id

                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                        inner join @rule_ids i on c.parent_rule_id = i.rule_id
                        order by child_rule_id
                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                        inner join @rule_ids i on p.rule_id = i.rule_id
                        order by p.rule_parameter_id
                    select k.rule_id, k.keyword, k.internal from adm.rule_keywords k
                    inner join @rule_ids i on k.rule_id = i.rule_id

                    select s.rule_id, s.tag_id from adm.rule_scopes s
                    inner join @rule_ids i on s.rule_id = i.rule_id";
        }

        /// <summary>
        /// The list includes 8, so the rules from GetExpressionRules are a subset of this result.
        /// </summary>
        private static string GetAvailableFunctionsSql()
        {
            // Only the listed rule type numbers are returned, across all processes.
            return @"declare @rule_ids table (rule_id int)

                    insert into @rule_ids
                    select r.rule_id
                    from adm.rules r
                    where r.[enabled] = 1 
                            and  rule_type in (8,18,19,20,21,22,23,25,26,27,28,29,30,31,36)
                    
                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    inner join @rule_ids i on r.rule_id = i.rule_id
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id

                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                        inner join @rule_ids i on c.parent_rule_id = i.rule_id
                        order by child_rule_id
                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                        inner join @rule_ids i on p.rule_id = i.rule_id
                        order by p.rule_parameter_id
                    select k.rule_id, k.keyword, k.internal from adm.rule_keywords k
                    inner join @rule_ids i on k.rule_id = i.rule_id

                    select s.rule_id, s.tag_id from adm.rule_scopes s
                    inner join @rule_ids i on s.rule_id = i.rule_id";
        }

        /// <summary>
        /// The type filter is the literal 8. There are no process filters and no parameters.
        /// </summary>
        private static string GetExpressionRulesSql()
        {
            return @"declare @rule_ids table (rule_id int)

                    insert into @rule_ids
                    select r.rule_id
                    from adm.rules r
                    where r.[enabled] = 1 
                            and  rule_type = 8
                    
                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    inner join @rule_ids i on r.rule_id = i.rule_id
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id

                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                        inner join @rule_ids i on c.parent_rule_id = i.rule_id
                        order by child_rule_id
                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                        inner join @rule_ids i on p.rule_id = i.rule_id
                        order by p.rule_parameter_id
                    select k.rule_id, k.keyword, k.internal from adm.rule_keywords k
                    inner join @rule_ids i on k.rule_id = i.rule_id

                    select s.rule_id, s.tag_id from adm.rule_scopes s
                    inner join @rule_ids i on s.rule_id = i.rule_id";
        }

        private static string GetRulesByTypeSql(string process, string subprocess, RuleType ruleType)
        {
            // The rule type is formatted in as an int. The process and sub-process filters are
            // added only when the values are non-empty, and they always compare through
            // parameters.
            return String.Format(@"declare @rule_ids table (rule_id int)

                    insert into @rule_ids
                    select r.rule_id
                    from adm.rules r
                    where r.[enabled] = 1 
                            and  rule_type = {0}
                            {1}
                            {2}
                    select r.rule_id, r.master_rule_id, r.rule_name, r.rule_type, r.result_type, 
                        r.not_result, r.data, r.[enabled], r.priority, r.sources,
                        r.process, r.sub_process, n.note, r.expected_parameter_string, r.label
                    from adm.rules r
                    inner join @rule_ids i on r.rule_id = i.rule_id
                    left outer join adm.rule_notes n on r.rule_id = n.rule_id

                    select parent_rule_id, child_rule, parameter_type_id from adm.child_rules c
                        inner join @rule_ids i on c.parent_rule_id = i.rule_id
                        order by child_rule_id
                    select p.rule_id, p.result_type_id, p.data, p.parameter_type_id from adm.rule_parameters p
                        inner join @rule_ids i on p.rule_id = i.rule_id
                        order by p.rule_parameter_id
                    select k.rule_id, k.keyword, k.internal from adm.rule_keywords k
                    inner join @rule_ids i on k.rule_id = i.rule_id

                    select s.rule_id, s.tag_id from adm.rule_scopes s
                    inner join @rule_ids i on s.rule_id = i.rule_id", (int)ruleType, GetProcessPartOfWhereClause(process), GetSubProcessPartOfWhereClause(subprocess));
        }

        /// <summary>
        /// The returned clause starts with " and", so it can follow the rule_type condition
        /// directly.
        /// </summary>
        private static string GetProcessPartOfWhereClause(string process)
        {
            // Leaving the clause out means every process matches. In that case the @process
            // parameter is still added but not used.
            if (string.IsNullOrEmpty(process))
                return string.Empty;
            // Compares by parameter, so the process text never enters the SQL.
            return " and process = @process ";
        }

        private static string GetSubProcessPartOfWhereClause(string subprocess)
        {
            if (string.IsNullOrEmpty(subprocess))
                return string.Empty;
            // The leading " and" joins it to the earlier conditions.
            return " and sub_process = @sub_process ";
        }

        /// <summary>
        /// Needs rule.RuleVersionId to be set already. The caller's command keeps its connection
        /// and transaction, and only CommandText and parameters change.
        /// </summary>
        private static void AddLogicParameters(LogicRule rule, SqlCommand command)
        {
            // Each parameter row keeps list order through its identity rule_parameter_id, which
            // reads use for sorting.
            command.CommandText = @"insert into adm.rule_parameters (rule_id, result_type_id, data, parameter_type_id) 
                            values (@rule_id, @result_type_id, @data, @parameter_type_id)";
            // An empty parameter list writes no rows. A Literal rule is read back without
            // parameters anyway.
            foreach (LogicParameter parameter in rule.Parameters)
            {
                // Null data is bound as DBNull, so GetRuleParameters reads it back as null.
                SqlParameter[] addParameters = new SqlParameter[] { 
                                                        new SqlParameter("@rule_id", rule.RuleVersionId), 
                                                        new SqlParameter("@data", parameter.Data != null ? parameter.Data : DBNull.Value),
                                                        new SqlParameter("@result_type_id", parameter.DataType), 
                                                        new SqlParameter("@parameter_type_id", parameter.ParameterType)};
                // Cleared for each row, because the command is shared.
                command.Parameters.Clear();
                command.Parameters.AddRange(addParameters);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Writes one row per scope tag, keyed by the new version id. Duplicate tags become
        /// duplicate rows.
        /// </summary>
        private static void AddScopes(LogicRule rule, SqlCommand command)
        {
            // Replaces the previous CommandText on the shared command.
            command.CommandText = "insert into adm.rule_scopes (rule_id, tag_id) values (@rule_id, @tag_id)";
            foreach(long scope in rule.Scopes)
            {
                SqlParameter[] scopeParameters = new SqlParameter[] { 
                    new SqlParameter("@rule_id", rule.RuleVersionId),
                    new SqlParameter("@tag_id", scope)
                };
                // Cleared for each scope, because the same command is reused.
                command.Parameters.Clear();
                command.Parameters.AddRange(scopeParameters);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Null until the first GetConditionOperators call, then reused for the life of this
        /// instance.
        /// </summary>
        private Dictionary<int, string> _conditionOperators;

        /// <summary>
        /// The operator map is built once for each instance and then shared. Callers get the same
        /// dictionary each time, so changes they make affect later calls.
        /// </summary>
        public Dictionary<int, string> GetConditionOperators()
        {
            // Built on first use only, so later calls skip the Add calls.
            if (_conditionOperators == null)
            {
                // Holds two entries, keyed by the integer value of each ConditionOperator member.
                _conditionOperators = new Dictionary<int, string>();
                _conditionOperators.Add((int)ConditionOperator.IsTrue, "Is True");
                _conditionOperators.Add((int)ConditionOperator.IsFalse, "Is False");
            }
            // The same dictionary instance is returned on every call.
            return _conditionOperators;
        }
    }
}
