/*
 * Runs the mapping step for one source entity, and offers static helpers that read, add, update
 * and disable mapping rules, rule groups and rule sets. Process first clears the entity's earlier
 * mapping exceptions. ProcessNotLogged then loads the entity's rules and prepares FX memory blocks
 * for the functions those rules call. It loads the needed source columns into SourceTable through
 * StartSourceReader and hands everything, including this instance, to a RowProcessor, whose counts
 * land in Stats and decide what Process writes to the process log. MappingProcessManager
 * separately records, under a new process id, which rule versions and conditional rule versions a
 * run uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using LogicRules = TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using MappingRulesSetLogic = TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRulesSet;
using TALLENEX.GalveVo.Service.StateMachine;
using DataCounts = TALLENEX.GalveVo.Utilities.Logging.Manager.DataCounts;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;


namespace TALLENEX.GalveVo.Service.Mapping
{
    /// <summary>
    /// Static members are wrappers over the LogicRules types. The instance members (_sourceTable,
    /// MemoryBlocks, Stats) hold per-run state that each Process call overwrites and that
    /// RowProcessor can reach through the reference it is given.
    /// </summary>
    public class MappingManager
    {
        #region Constructor & Properties

        private IDataReader _sourceReader;
        /// <summary>
        /// Filled by StartSourceReader with the whole query result. It is read through SourceTable,
        /// which substitutes an empty table while this field is null.
        /// </summary>
        private DataTable _sourceTable;

        #endregion

        #region Static Methods & Nested Classes


        #region Data Contract Object Preparation

        /// <summary>
        /// Flattens a mapping rule into the UI contract, turning stored names into display labels
        /// through MetadataManager. map.ComplexRule must be non-null in both branches, because its
        /// Text and RuleId are copied whatever the map kind.
        /// </summary>
        public static MappingRuleUI CreateContractMappingRule(LogicRules.MappingRule map, DDLService ddlService)
        {
            // Rules without a group or scope show the literal "None" instead of a null label.
            string ruleGroup = "None";
            string ruleScope = "None";

            if (map.RuleGroup != null )
            {
                ruleGroup = map.RuleGroup.RuleGroupName;
            }
            
            if (map.RuleScope != null )
            {
                ruleScope = map.RuleScope.Label;
            }

            MappingRuleUI mappingRuleUI;
            string targetAttribute = MetadataManager.GetAttributeThreePartsLabelFromFourPartsName( map.DestinationAttributeFourPartsName
                                                                                                 , ddlService);

            // Direct maps show one source attribute label. Any other kind shows only the source
            // entity label followed by ". ", so an entity label X becomes "X. ".
            if (map.RuleMapIs == LogicRules.MappingRule.MapDescription.Direct)
            {
                string sourceAttribute = MetadataManager.GetAttributeThreePartsLabelFromFourPartsName( map.SourceAttributeThreePartsName
                                                                                                     , ddlService);
                mappingRuleUI = new MappingRuleUI(map.Id, map.VersionId, targetAttribute, sourceAttribute                
                                                 , map.Label, map.Name, map.Description, map.ComplexRule.Text
                                                 , map.ComplexRule.RuleId, ruleScope, ruleGroup);
            }
            else
            {
                string sourceEntity = MetadataManager.GetEntityTwoPartsLabelFromThreePartsName( map.SourceEntityThreePartsName
                                                                                              , ddlService);
                mappingRuleUI = new MappingRuleUI(map.Id, map.VersionId, targetAttribute, sourceEntity + @". "
                                                 , map.Label, map.Name, map.Description, map.ComplexRule.Text
                                                 , map.ComplexRule.RuleId, ruleScope, ruleGroup);



            }

            return mappingRuleUI;
        }

        #endregion

        #region Mapping Rules

        public static List<LogicRules.MappingRule> GetRulesByRuleSetId(long ruleSetId)
        {
            return LogicRules.MappingRule.GetRulesByRuleSetId(ruleSetId);
        }

        /// <summary>
        /// Deletion by name or by id goes through MappingRule.Disable, so the rule is disabled
        /// rather than removed by this class, and the result is whatever Disable reports.
        /// </summary>
        public static bool DeleteMapByName(string ruleName, string userName)
        {
            return LogicRules.MappingRule.Disable(ruleName, userName);
        }

        public static bool DeleteMapById(int ruleId, string userName)
        {
            return LogicRules.MappingRule.Disable(ruleId, userName);
        }

        /// <summary>
        /// The argument named ruleId is passed to DeleteMappingRuleSet as the rule set id.
        /// </summary>
        public static bool DeleteSetById(int ruleId)
        {
            return LogicRules.MappingRulesSet.DeleteMappingRuleSet(ruleId);
        }


        #endregion

        #region Mapping Rule Groups

        /// <summary>
        /// GetMappingRuleGroups fills the collection object in place, so its RulesGroups list is
        /// read only after that call.
        /// </summary>
        public static List<LogicRules.MappingRuleGroup> GetMappingRuleGroups()
        {
            var mappingRuleGroups = new LogicRules.MappingRuleGroups();

            mappingRuleGroups.GetMappingRuleGroups();

            return mappingRuleGroups.RulesGroups;
        }

        /// <summary>
        /// The connection is created here and disposed on return, so it lives only for the single
        /// AddMappingRuleGroup call. This method does not open it.
        /// </summary>
        public static long AddMappingRuleGroup(string groupName)
        {
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                var ruleGroup = new LogicRules.MappingRuleGroup(connection);
                return ruleGroup.AddMappingRuleGroup(groupName);
            }
        }
        #endregion

        #region RuleSets

        /// <summary>
        /// The MappingRulesSets constructor loads the sets while the connection exists. The
        /// returned List stays readable after the connection is disposed.
        /// </summary>
        public static List<LogicRules.MappingRulesSet> GetAllRuleSets()
        {
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                return new LogicRules.MappingRulesSets(connection).RulesSets;
            }
        }

        /// <summary>
        /// Appends a new set at the end of the entity's sequence and saves it. It then reloads from
        /// the store, so the returned object is the saved one rather than the local instance.
        /// </summary>
        public static LogicRules.MappingRulesSet AddRuleSet( string ruleSetName, long sourceEntityId, long tagId, bool isEnabled)
        {
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                // Loads only the sets of this source entity, so the sequence position is counted
                // within that entity.
                var ruleSets = new LogicRules.MappingRulesSets(sourceEntityId, connection);

                // Example: with three existing sets for the entity, Count is 3 and the new set
                // gets Sequence 3.
                var ruleSet = new LogicRules.MappingRulesSet()
                {
                    RuleSetName = ruleSetName
                  , SourceEntityId = sourceEntityId
                  , ScopeId = tagId
                  , Sequence = ruleSets.RulesSets.Count //Sets the sequence to be the end of the list
                  , Enabled = isEnabled
                };

                ruleSets.Add(ruleSet);
                ruleSets.SaveMappingRulesSets(connection);

                // The lookup is by name. If no saved set has that name, null is returned; if
                // several share it, the first in the reloaded list is returned.
                ruleSets = new LogicRules.MappingRulesSets(sourceEntityId, connection);
                ruleSet = ruleSets.RulesSets.Where(rs => rs.RuleSetName == ruleSetName).FirstOrDefault();
                return ruleSet;
            }
        }

        /// <summary>
        /// Every field is overwritten with the given values, so callers must pass the current
        /// values for the fields they do not mean to change. The caller owns the connection and its
        /// lifetime.
        /// </summary>
        public static bool UpdateRuleSet( long ruleSetId, string name, long scopeId, long sourceEntityId
                                        , int sequence, bool isEnabled, SqlConnection connection)
        {
            var mappingRuleSet = new LogicRules.MappingRulesSet(ruleSetId, connection)
            {
                RuleSetName = name
              , ScopeId = scopeId
              , SourceEntityId = sourceEntityId
              , Sequence = sequence
              , Enabled = isEnabled
            };

            return mappingRuleSet.SaveRulesSet();

        }
        #endregion
        #endregion

        #region Instance Properties
        /// <summary>
        /// Never returns null. While no source has been read, each get returns a new empty table
        /// that is not stored, so its row count is 0.
        /// </summary>
        public DataTable SourceTable
        {
            get { return _sourceTable ?? new DataTable(); }
            set { _sourceTable = value; }
        }
        #endregion

        #region Instance Methods

        /// <summary>
        /// Runs one logged mapping pass and reports the outcome as a boolean instead of throwing.
        /// useThreading is handed on to ProcessNotLogged.
        /// </summary>
        public bool Process(string sourceEntityFullName, string userId, bool useThreading)
        {
            using (var mappingProcess = LoggingManager.LogGalveVoProcess("Acquisition.Mapping", sourceEntityFullName))
            {
                try
                {
                    // The entity is looked up here only for the id that DeleteMappingExceptions
                    // needs.
                    var entity = MetadataManager.GetEntityByFullName(sourceEntityFullName, new DDLService());

                    DeleteMappingExceptions(entity.EntityID);

                    // Stats is kept on the instance so the catch block can still read counts. It
                    // is assigned only when ProcessNotLogged returns.
                    Stats = ProcessNotLogged(sourceEntityFullName, userId, useThreading);

                    // Counts are logged only when the exception count is above -1 and rows were
                    // read. A run that never read the source still has an empty SourceTable and
                    // falls to the alert branch.
                    if (Stats.ExceptionsCount > -1 && SourceTable.Rows.Count > 0)
                    { 
                        mappingProcess.ProcessSucceeded(Stats.ExceptionsCount, Stats.InsertCount, Stats.UpdateCount); 
                    }
                    else
                    {
                        // The checks run in order, so a zero rule count wins over the other cases,
                        // and an exception count of -1 gets the same "No Rules" text. If none
                        // matches, no alert text is set, but the run is still logged as succeeded.
                        if (Stats.RulesCount == 0)
                        {
                            mappingProcess.ProcessLogDetails.AlertDescription = "No Rules to process!";
                        }
                        else if (Stats.ExceptionsCount == -1)
                        {
                            mappingProcess.ProcessLogDetails.AlertDescription = "No Rules to process!";
                        }
                        else if (SourceTable.Rows.Count == 0)
                        {
                            mappingProcess.ProcessLogDetails.AlertDescription = "No rows in source to process!";
                        }

                        //Log the process even if we have no rules or source rows, so just a 'No Rules' or 'No rows' alert text is recorded
                        mappingProcess.ProcessSucceeded(0, 0, 0);
                    }
                    return true; //we succeeded!

                }
                catch (Exception e)
                {
                    LoggingManager.LogGalveVoSystemError(
                        string.Format(@"Mapping process failed for source entity {0}", sourceEntityFullName), e);
                    // On a first failure Stats is still null, so 0 exceptions are reported. Insert
                    // and update counts are always reported as 0 here.
                    mappingProcess.ProcessFailed(Stats == null ? 0 : Stats.ExceptionsCount, 0, 0);
                    return false; //we failed! 
                }
            }
        }

        /// <summary>
        /// Static, so it can be called without a mapping run. It creates a new MappingService for
        /// each call and passes the entity id.
        /// </summary>
        public static void DeleteMappingExceptions(long sourceEntityId)
        {
            var mappingService = new MappingService();
            mappingService.DeleteMappingExceptions(sourceEntityId);
        }

        #endregion

        #region Instance Functions

        /// <summary>
        /// Inserts "source." right after the first dot, so "abc.xyz" gives "abc.source.xyz". With
        /// no dot, IndexOf returns -1 and the insert lands at position 0, so "xyz" gives
        /// "source.xyz".
        /// </summary>
        private static string GetThreePartsSourceEntityName(string sourceEntityFullName)
        {
            //split the full name to a three part name e.g. source.export to source.source.export 

            var sb = new StringBuilder(sourceEntityFullName);
            sb.Insert(sourceEntityFullName.IndexOf(".") + 1, "source.");

            return sb.ToString();
        }

        /// <summary>
        /// Does the mapping work without the process log of Process. Errors are logged, then
        /// rethrown, so Process logs them again and marks the process failed. The finally block
        /// disposes _sourceReader when it is set, after success or failure.
        /// </summary>
        private DataCounts ProcessNotLogged(string sourceEntityFullName, string userId, bool useThreading)
        {

            DDLService ddl = new DDLService();

            try
            {
                using (var readerFetch = LoggingManager.LogGalveVoPerformance())
                {
                    LogicEngineAdmin logicEngineAdmin;
                    string fourPartSourceEntityName;
                    LogicRules.MappingRuleManager mappingRuleManager;
                    List<LogicRules.MappingRule> rules;

                    using (var mappingPreRead = LoggingManager.LogGalveVoPerformance("mapping pre-read activities"))
                    {
                        logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());

                        fourPartSourceEntityName = GetThreePartsSourceEntityName(sourceEntityFullName);

                        mappingRuleManager = new LogicRules.MappingRuleManager(logicEngineAdmin);

                        // Rules are sorted by the three-part entity name of their destination
                        // attribute, so rules that write to the same target entity sit next to
                        // each other. OrderBy is stable, so the retrieved order is kept within one
                        // entity.
                        rules = mappingRuleManager.GetRules(null, new List<string>{sourceEntityFullName}, false, false, true)
                                                  .OrderBy(r => MetadataManager.GetEntityThreePartsNameFromAttributeFourPartsName(r.DestinationAttributeFourPartsName)).ToList();

                        //Get the Functions used in the rules
                        var functions = new List<string>();
                        // Each rule is analysed for the function names it calls. The list may hold
                        // repeats, which is harmless because it is only searched with Contains.
                        foreach (var rule in rules)
                        {
                            functions.AddRange(mappingRuleManager.Analyse(rule, ddl).FunctionNames);
                        }

                        // MemoryBlocks is replaced on each run, before the no-rules return. A
                        // block is added only for an FX function that some rule uses, each
                        // starting as an empty SortedList that RowProcessor can reach through this
                        // instance.
                        MemoryBlocks = new List<MemoryBlock>();

                        if (functions.Contains("GetFXConversionRate"))
                        {
                            MemoryBlocks.Add(new MemoryBlock { Name = "FXConversionTable", Data = new SortedList<string, string>() });
                        }


                        if (functions.Contains("GetFXConversionRate12MonthAverage"))
                        {
                            MemoryBlocks.Add(new MemoryBlock { Name = "FXConversion12MonthAverageTable", Data = new SortedList<string, string>() });
                        }
                    }

                    // With no rules, the source is never read, so SourceTable stays empty and
                    // Process records an alert.
                    if (rules.Count == 0)
                    {
                        return DataCounts.Empty();
                    }

                    //Read the source rows
                    StartSourceReader(sourceEntityFullName, mappingRuleManager, rules);

                    // The rules cache is fetched from the logic engine with these two fixed keys
                    // and passed down to row processing.
                    var rulesRepository = logicEngineAdmin.GetRulesCache("Acquisition", "Feedmapping");

                    var executionManager = new MappingExecutionManager(userId, rules);

                    LoggingManager.Debug(String.Format("Is threading enabled? for mapping? {0}", useThreading));

                    // The row processor receives the entity name, the sorted rules, the execution
                    // manager, the user id, the name built by GetThreePartsSourceEntityName and
                    // the rules cache.
                    var stats = ProcessRowsNonThreaded(sourceEntityFullName, rules, executionManager, userId, fourPartSourceEntityName, rulesRepository);

                    // Only the size of the FX conversion block is logged; 0 is written when no
                    // rule uses GetFXConversionRate.
                    var fxmemoryBlock = MemoryBlocks.FirstOrDefault(b => b.Name == "FXConversionTable");
                    LoggingManager.Debug("FXConversionTable rows " + ((fxmemoryBlock == null) ? 0 : fxmemoryBlock.Data.Count));

                    // A null result from row processing becomes DataCounts.Empty(), so Process
                    // always gets an object to read.
                    return stats ?? DataCounts.Empty();
                }
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(
                        String.Format(@"Mapping process failed for source entity {0}", sourceEntityFullName), e);
                throw;
            }
            finally
            {
                //Ensure the source reader is disposed of 
                if (_sourceReader != null) _sourceReader.Dispose();
            }
        }

        /// <summary>
        /// Null until the first ProcessNotLogged call.
        /// </summary>
        public List<MemoryBlock> MemoryBlocks { get; set; }

        protected long ExceptionCount { get; set; }

        protected DataCounts Stats { get; set; }

        #endregion

        #region Queries
        #region Reading Source

        /// <summary>
        /// Loads the source rows for mapping into _sourceTable. The name needs at least two
        /// dot-separated parts, schema then entity: "abc.xyz.q" uses schema abc and entity xyz, and
        /// a name with no dot throws when the array is indexed.
        /// </summary>
        internal void StartSourceReader( string sourceEntityName
                                       , LogicRules.MappingRuleManager mappingRuleManager
                                       , List<LogicRules.MappingRule> mappingRules)
        {
            var ddlService = new DDLService();

            string[] entityNameParts = sourceEntityName.Split('.');
            var sourceEntity = ddlService.Schemas[entityNameParts[0]].Entities[entityNameParts[1]];
            // Only the attributes the rules need are selected, not every column of the entity.
            var uniqueRequiredAttributes = GetUniqueRequiredAttributes(mappingRuleManager, mappingRules, sourceEntity, ddlService);

            var selectQuery = new SelectQueryExpression(uniqueRequiredAttributes, sourceEntity.EntityLabel, false);
            // Tagging columns are added to the query on top of the required attributes.
            selectQuery.AddTaggingInformation();

            var selectSql = selectQuery.ToString();

            using (var readerFetch = LoggingManager.LogGalveVoPerformance("Read tagged data for mapping"))
            {
                using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();
                    using (var command = new SqlCommand(selectSql, connection))
                    {
                        // A CommandTimeout of 0 lets the query run with no time limit, since the
                        // whole source is read in one call.
                        command.CommandTimeout = 0; //Wait forever
                        using (var dataSet = new DataSet())
                        {
                            using (var adapter = new SqlDataAdapter(command))
                            {
                                // Fill reads every row into memory, and only the first table of
                                // the result is kept.
                                adapter.Fill(dataSet);
                                _sourceTable = dataSet.Tables[0];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the attributes each rule needs from the entity and drops repeats with Distinct.
        /// Distinct uses the Attribute type's equality, so an attribute shared by several rules is
        /// queried once when equal instances are returned.
        /// </summary>
        private List<Attribute> GetUniqueRequiredAttributes( LogicRules.MappingRuleManager mappingRuleManager
                                                           , List<LogicRules.MappingRule> mappingRules
                                                           , Entity entity
                                                           , DDLService ddlService)
        {
            var requiredAttributes = new List<Attribute>();
            
            foreach (var rule in mappingRules)
            {
                requiredAttributes.AddRange(mappingRuleManager.DetermineRequiredAttributes(rule, entity, ddlService));
            }

            return requiredAttributes.Distinct().ToList();
        }


        #endregion

        /// <summary>
        /// Runs one RowProcessor over the loaded rows inside a performance log scope and returns
        /// its counts unchanged. ProcessNotLogged handles a null result.
        /// </summary>
        private DataCounts ProcessRowsNonThreaded(string sourceEntityFullName, List<LogicRules.MappingRule> rules, MappingExecutionManager executionManager, string userId, string fourPartSourceEntityName, TALLENEX.GalveVo.Framework.LogicEngine.RulesCache rulesRepo)
        {
            DataCounts dataCounts;

            using (var so = LoggingManager.LogGalveVoPerformance())
            {
                var rowProcessor = new RowProcessor(this, sourceEntityFullName, rules, executionManager, userId, fourPartSourceEntityName, rulesRepo);
                dataCounts = rowProcessor.Start();
            }

            return dataCounts;
        }


        #endregion
    }

    /// <summary>
    /// Records, under a fresh process id, which rule versions a mapping run uses, with one link row
    /// per rule.
    /// </summary>
    public class MappingProcessManager
    {

        public static long CreateMappingProcess(List<LogicRules.MappingRule> rules
                                              , TALLENEX.GalveVo.Framework.LogicEngine.RulesCache rulesCache)
        {
            // The id is taken before the empty check, so a null or empty rule list still gets a
            // new id with no link rows.
            long processId = DDLObjectManager.Instance.GetNextIdentifier();

            if (rules == null  || rules.Count <=0)
            {
                return processId;
            }

            // One open connection is shared by all inserts. No transaction is used here, so if one
            // insert fails, the rows already inserted stay.
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();

                foreach(var rule in rules)
                {
                    if (rule.RuleMapIs == LogicRules.MappingRule.MapDescription.Complex)
                    {
                        LogicRule conditionalRule;

                        if (rule.ComplexRule.RuleId == 0) //if the Feedmapping rule doesn't have the RuleId set (e.g. older rules)
                        {
                            conditionalRule = rulesCache.Get(rule.ComplexRule.Text);
                        }
                        else
                        {
                            conditionalRule = rulesCache.Get(rule.ComplexRule.RuleId);
                        }

                        // The mapping rule's VersionId is stored as rule_id, alongside the version
                        // id of the cached conditional rule.
                        SaveRule(processId, rule.VersionId, conditionalRule.RuleVersionId, connection);
                    }
                    else
                    {
                        // Rules that are not complex get a link row without a conditional version.
                        SaveRule(processId, rule.VersionId, null, connection);
                    }
                }
            }

            return processId;
        }

        /// <summary>
        /// Chooses the INSERT with or without conditional_rule_version_id by whether a value is
        /// given, so the column is left out rather than sent as null. The connection must already
        /// be open, as ExecuteNonQuery requires.
        /// </summary>
        private static void SaveRule(long processId, int ruleId, int? conditionalRuleVersionId, SqlConnection connection)
        {
            string sql = @"INSERT INTO adm.mapping_process_rule_link(mapping_process_id, rule_id) VALUES(@mapping_process_id, @rule_id)";
            if (conditionalRuleVersionId.HasValue)
            {
                sql = @"INSERT INTO adm.mapping_process_rule_link(mapping_process_id, rule_id, conditional_rule_version_id) VALUES(@mapping_process_id, @rule_id, @conditional_rule_version_id)";
            }
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@mapping_process_id", SqlDbType.BigInt).Value = processId;
                // The int id is sent as BigInt, like the process id.
                command.Parameters.Add("@rule_id", SqlDbType.BigInt).Value = ruleId;
                if (conditionalRuleVersionId.HasValue)
                {
                    command.Parameters.Add("@conditional_rule_version_id", SqlDbType.BigInt).Value = conditionalRuleVersionId.Value;
                }
                command.ExecuteNonQuery();
            }
        }


    }

}
