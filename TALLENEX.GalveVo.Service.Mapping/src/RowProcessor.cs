/*
 * Maps each row of a source table onto rows of one or more destination entities using mapping
 * rules and a logic engine. It stages new rows in one in-memory table per destination, then pushes
 * them into the database through temporary tables and a series of commit calls. The constructor
 * normalizes complex rule text and groups the rules by destination entity. It also builds each
 * destination's collecting table with five bookkeeping columns and prepares an execution entity
 * per destination. Start reserves a block of ids, loads every source row into the engine's local
 * memory and calls ProcessRowForDestination for each destination, passing the running id along. It
 * then advances the shared identifier counter, rebuilds the temporary tables and runs the commits.
 * Business exceptions raised by the engine build up in a shared list, and each processed group
 * moves them onto the current destination's execution entity.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Utilities;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;
using Entity = TALLENEX.TM.Framework.DDL.Entity;

#endregion

namespace TALLENEX.GalveVo.Service.Mapping
{
    public class RowProcessor
    {
        #region Private/Public Fields and Properties

        private MappingManager _mappingManager;
        private Entity _sourceEntity;
        private List<MappingRule> _rules;
        private DDLService _ddl;
        /// <summary>
        /// These bookkeeping columns are appended to every collecting table. Each staged
        /// destination row records its source entity, source row, unique id, destination entity and
        /// its own id in them.
        /// </summary>
        private const string SOURCE_ENTITY_ID_COLUMN_NAME = "source_entity_id";
        private const string SOURCE_ROW_ID_COLUMN_NAME = "source_row_id";
        private const string SOURCE_UNIQUE_ID_COLUMN_NAME = "source_unique_id";
        private const string DESTINATION_ENTITY_ID_COLUMN_NAME = "destination_entity_id";
        private const string DESTINATION_ROW_ID_COLUMN_NAME = "destination_row_id";
        private MappingExecutionManager _executionManager;
        private string _userId;
        private string _sourceEntityFourPartsName;
        private ExecutionEngine _logicEngine;
        private List<GalveVoExceptionCore> _galveVoExceptions;
        private List<Entity> _destinationEntities;
        private string _sourcePrimaryKeyName;
        /// <summary>
        /// Reset on every call of ProcessRowForDestination. When it is non-zero, it replaces the
        /// source entity id written into source_entity_id.
        /// </summary>
        private long _impersonateEntityId;

        private MappingRulesSets _mappingRulesSets;

        /// <summary>
        /// Keyed by destination entity ID, holding the rules whose destination attribute belongs to
        /// that entity.
        /// </summary>
        private Dictionary<long, List<MappingRule>> _rulesPerEntity;
        private Dictionary<long, MappingRulesSets> _rulesBySetEntity;

        private Dictionary<long, DataRow> _rowInsertTemplate;
        private Dictionary<long, DataRow> _rowUpdateTemplate;
        /// <summary>
        /// Keyed by destination entity ID. The same DataTable is the template row's table and also
        /// accumulates the staged rows that Start commits and that CreateTmpTables bulk-copies.
        /// </summary>
        private Dictionary<long, DataTable> _collectingTablesByEntity;
        /// <summary>
        /// One execution entity per destination, carrying the exception request template, the
        /// attribute-to-rule map and the collected validation exceptions from row to row.
        /// </summary>
        private Dictionary<long, MappingExecutionManager.ExecutionEntity> _executionEntitiesByEntity;

        private RulesCache _rulesCache;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds all per-destination state up front, so Start can rely on every destination ID
        /// being present in the dictionaries below.
        /// </summary>
        public RowProcessor(MappingManager mappingManager, string sourceEntityFullName, List<MappingRule> rules,
                            MappingExecutionManager executionManager, string userId, string sourceEntityFourPartsName, RulesCache rulesRepo)
        {
            _rulesCache = rulesRepo;
            _mappingManager = mappingManager;

            _ddl = new DDLService();
            // The wrapper shares the DDL service connection and is only passed to the
            // MappingRulesSets constructor further down.
            using (var dataAccess = new SimpleDataAccess((System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection))
            {
                _executionManager = executionManager;
                _galveVoExceptions = new List<GalveVoExceptionCore>();

                foreach (MappingRule rule in rules)
                {
                    if (rule.RuleMapIs == MappingRule.MapDescription.Complex)
                    {
                        // Looks for a stored rule whose name equals the rule text with all
                        // whitespace removed, doubling single quotes so the text fits inside the
                        // SQL literal.
                        string rulesWithoutSpacesSql = String.Format("SELECT count(*) FROM adm.rules WHERE rule_name = '{0}' ",Regex.Replace(rule.ComplexRule.Text,@"\s","").Replace("'", "''"));
                        long rulesWithoutSpacesCount = DataAccessGenericHelper.GenericModify(rulesWithoutSpacesSql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, (System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection);
                        // With no such stored rule, each whitespace character becomes an
                        // underscore; otherwise whitespace is removed. For example, "Clean Name"
                        // is looked up as "CleanName" and becomes "Clean_Name" on a count of zero,
                        // or "CleanName" otherwise.
                        if (rulesWithoutSpacesCount == 0)
                        {
                            rule.ComplexRule.Text = Regex.Replace(rule.ComplexRule.Text, @"\s", "_");
                        }
                        else
                        {
                            rule.ComplexRule.Text = Regex.Replace(rule.ComplexRule.Text, @"\s", "");
                        }
                    }
                }

                _rules = rules;
                
                // Yields one entity per distinct destination three-part name, in the order in
                // which each name first appears in the rule list.
                _destinationEntities = _rules.
                    GroupBy(rule => MetadataManager.GetEntityThreePartsNameFromAttributeFourPartsName(rule.DestinationAttributeFourPartsName)).
                    Select(g => MetadataManager.GetEntityByThreePartsName(g.Key, _ddl)).ToList();

                _sourceEntity = MetadataManager.GetEntityByFullName(sourceEntityFullName, _ddl);
                // The source identity attribute name is read here and later used to build
                // exception context for complex rules.
                _sourcePrimaryKeyName = _sourceEntity.IdentityAttribute.Name;
                _userId = userId;

                _sourceEntityFourPartsName = sourceEntityFourPartsName;

                _logicEngine = new ExecutionEngine(rulesRepo);
                _logicEngine.RaiseBusinessException += LogicEngine_RaisingException;

                _mappingRulesSets = new MappingRulesSets(_sourceEntity.ID, dataAccess.Connection);

                _rulesPerEntity = new Dictionary<long, List<MappingRule>>();
                _rulesBySetEntity = new Dictionary<long, MappingRulesSets>();
                _rowInsertTemplate = new Dictionary<long, DataRow>();
                _rowUpdateTemplate = new Dictionary<long, DataRow>();
                _collectingTablesByEntity = new Dictionary<long, DataTable>();
                _executionEntitiesByEntity = new Dictionary<long, MappingExecutionManager.ExecutionEntity>();

                foreach (Entity entity in _destinationEntities)
                {
                    // Rules are matched to the entity by the full name derived from the four-part
                    // destination attribute name.
                    List<MappingRule> rulesByEntity = _rules.Where(rule => MetadataManager.GetEntityFullNameFromAttributeFourPartsName(rule.DestinationAttributeFourPartsName) == entity.FullName).ToList();
                    _rulesPerEntity.Add(entity.ID, rulesByEntity);

                    MappingRulesSets mappingRulesSetsByEntity = MappingRulesSets.RulesToMatchingRuleSets(rulesByEntity, _sourceEntity.ID, (System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection);
                    _rulesBySetEntity.Add(entity.ID, mappingRulesSetsByEntity);

                    // The template's table holds the entity's mapped attribute columns plus its
                    // first primary key column.
                    DataRow rowUpdateTemplate = GetTemplateUpdateRow( rulesByEntity, entity);

                    // Always insert the primary key column
                    if (!rowUpdateTemplate.Table.Columns.Contains(entity.PrimaryKeyAttributes[0].Name))
                        rowUpdateTemplate.Table.Columns.Add(entity.PrimaryKeyAttributes[0].ToDataColumn());
                    _rowUpdateTemplate.Add(entity.ID, rowUpdateTemplate);

                    // The five columns are added after the template is stored, which still works
                    // because both dictionaries hold the same DataTable. An entity attribute
                    // already named like one of them would make Columns.Add throw
                    // DuplicateNameException.
                    rowUpdateTemplate.Table.Columns.Add(SOURCE_ENTITY_ID_COLUMN_NAME, typeof(long));
                    rowUpdateTemplate.Table.Columns.Add(SOURCE_ROW_ID_COLUMN_NAME, typeof(long));
                    rowUpdateTemplate.Table.Columns.Add(SOURCE_UNIQUE_ID_COLUMN_NAME, typeof(string));
                    rowUpdateTemplate.Table.Columns.Add(DESTINATION_ENTITY_ID_COLUMN_NAME, typeof(long));
                    rowUpdateTemplate.Table.Columns.Add(DESTINATION_ROW_ID_COLUMN_NAME, typeof(long));
                    _collectingTablesByEntity.Add(entity.ID, rowUpdateTemplate.Table);

                    MappingExecutionManager.ExecutionEntity executionEntity = new MappingExecutionManager.ExecutionEntity(entity);
                    // The exception template carries the source entity, user and target entity;
                    // ProcessRowForDestination fills in SourceRowId for each staged row.
                    executionEntity.AddExceptionRqst = new AddExceptionRequest { GalveVoException = new GalveVoExceptionCore { SourceEntityId = _sourceEntity.ID, User = _userId, TargetEntityId = entity.ID }, UserId = userId, SaveHistoryAsync = false };
                    _executionEntitiesByEntity.Add(entity.ID, executionEntity);
                }
            }
        }

        /// <summary>
        /// Appends each business exception raised by the engine to the pending list.
        /// ProcessRowForDestination drains this list onto the current destination's execution
        /// entity.
        /// </summary>
        void LogicEngine_RaisingException(object sender, RaiseBusinessExceptionEventArgs e)
        {
            _galveVoExceptions.Add(e.GalveVoException);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Processes every source row, then commits. It returns the insert, update and exception
        /// counts reported by the execution manager.
        /// </summary>
        public DataCounts Start()
        {
            // The identifier block is reserved once, large enough for every id the rows can use:
            // per source row, each destination entity takes one id per group of its rule sets plus
            // the one consumed after it. Every staged destination row takes the current value as
            // its primary key and destination_row_id.
            long idsPerRow = _destinationEntities.Sum(entity => _rulesBySetEntity[entity.ID].RulesSets.SelectMany(set => set.Groups.Keys).Distinct().LongCount() + 1);
            // The returned value is taken as the first id of the reserved block.
            long nextRowId = _ddl.GetNextIdentifier(_mappingManager.SourceTable.Rows.Count * idsPerRow);
            long exceptionsCount = 0;

            LoggingManager.Debug("Rows table - Start");

            using (LoggingManager.LogGalveVoPerformance("rules processing"))
            {
                foreach (DataRow sourceRow in _mappingManager.SourceTable.Rows)
                {
                    // Every column is converted to text under its column name; a DBNull value
                    // becomes an empty string.
                    Dictionary<string, string> sourceRowValues = new Dictionary<string, string>();
                    foreach (DataColumn column in sourceRow.Table.Columns)
                    {
                        sourceRowValues.Add(column.ColumnName, sourceRow[column.ToString()].ToString());
                    }

                    // The row's values sit in engine memory under the source entity's four-part
                    // name, where rules executed for this row can read them.
                    _logicEngine.LocalMemory.SetElement(_sourceEntityFourPartsName, ResultType.Data, sourceRowValues);

                    // Memory blocks are registered again for every source row, after the row data.
                    AssignPreLoadedCache(_logicEngine);

                    foreach (Entity destinationEntity in _destinationEntities)
                    {
                        string externalRefId = destinationEntity.ExternalReferenceAttribute.AttributeName;
                        MappingRulesSets mappingRulesSets = _rulesBySetEntity[destinationEntity.ID];

                        // The method returns the id that follows the last one it consumed, which
                        // keeps the ids contiguous across destinations.
                        nextRowId = ProcessRowForDestination(_logicEngine,
                                                             _sourceEntity,
                                                             mappingRulesSets,
                                                             destinationEntity,
                                                             _executionManager,
                                                             _userId,
                                                             externalRefId,
                                                             sourceRow,
                                                             nextRowId);

                        nextRowId++; // next destination row
                    }
                }
            }

            LoggingManager.Debug("Rows table - End");

            try
            {
                long totalInsertCount = 0;
                long totalUpdateCount = 0;

                using (LoggingManager.LogGalveVoPerformance())
                {
                    LoggingManager.Debug("Commit final - Start");

                    // Update the next row id number of the shared counter, never moving it back over
                    // ids that another run reserved meanwhile
                    DataAccessGenericHelper.GenericModify(
                            "UPDATE mdm._identifier SET last_identifier = @next WHERE object_type_id IS NULL AND last_identifier < @next", new[] { "@next" }, new object[] { nextRowId }, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, (System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection);

                    // Temporary tables are recreated from the collecting tables before the commit
                    // calls and dropped again after them. The catch block also drops them.
                    CreateTmpTables(true);

                    totalInsertCount = _executionManager.CommitInsert(_destinationEntities, _collectingTablesByEntity);
                    totalUpdateCount = _executionManager.CommitUpdate(_destinationEntities, _collectingTablesByEntity);

                    // Mapping links are committed only when at least one row was inserted.
                    if (totalInsertCount > 0)
                    {
                        _executionManager.CommitMappingLink(_destinationEntities, _collectingTablesByEntity);
                    }

                    _executionManager.CommitHistory(_executionEntitiesByEntity, _rulesCache);
                    exceptionsCount = _executionManager.CommitExceptions(_executionEntitiesByEntity, _userId);

                    CreateTmpTables(false);

                    LoggingManager.Debug("Commit final - End");
                }

                return new DataCounts
                           {
                               ExceptionsCount = exceptionsCount,
                               InsertCount = totalInsertCount,
                               UpdateCount = totalUpdateCount
                           };

            }
            catch (Exception ex)
            {
                // Only the message is logged before the temporary tables are dropped; the bare
                // throw keeps the original stack trace.
                LoggingManager.Debug(ex.Message);
                CreateTmpTables(false);
                throw;
            }
        }

        /// <summary>
        /// Registers each of the mapping manager's memory blocks in the engine's local memory under
        /// the block's name.
        /// </summary>
        private void AssignPreLoadedCache(ExecutionEngine logicEngine)
        {
            foreach (MemoryBlock memoryBlock in _mappingManager.MemoryBlocks)
            {
                logicEngine.LocalMemory.SetElement(memoryBlock.Name, ResultType.MemoryBlock, memoryBlock);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs each rule set whose scope matches the row's tags, collecting attribute values per
        /// group id. It then stages one destination row per group that has no existing link and
        /// returns startId advanced by one per group. Any failure is logged and the current id is
        /// returned.
        /// </summary>
        private long ProcessRowForDestination( ExecutionEngine executionEngine,
                                              Entity sourceEntity, MappingRulesSets mappingRulesSets,
                                              Entity destinationEntity,
                                              MappingExecutionManager executionManager,
                                              string userId, string externalrefid, DataRow srcDataRow, long startId)
        {
            try
            {
                // Maps each destination attribute name to {rule version id: source attribute ID,
                // or -1 for complex rules}; the last rule mapping an attribute wins.
                var attributeToRuleId = new Dictionary<string, Dictionary<int, long>>();
                var rowMultiParents = new Dictionary<long, Dictionary<string, string>>();

                long ruleId = -1;
                long parentId = 0;
                // A source row without a FlatTagData column throws here, and the outer catch drops
                // the row for this destination.
                string sourcerowTag = srcDataRow["FlatTagData"].ToString();
                // Cleared per call so that one destination's impersonation does not carry over to
                // the next.
                _impersonateEntityId = 0;

                foreach (MappingRulesSet mappingRuleSet in mappingRulesSets.RulesSets)
                {
                    if (mappingRuleSet.ImpersonateEntityId != null)
                    {
                        // The first rule set carrying an impersonation id wins. This check runs
                        // before the scope test, so a rule set that is skipped can still supply
                        // the id.
                        if (_impersonateEntityId == 0)
                        {
                            _impersonateEntityId = Convert.ToInt64(mappingRuleSet.ImpersonateEntityId);
                        }
                    }

                    bool processRuleSet = IsRuleSetForProcessing(sourcerowTag, mappingRuleSet.ScopeId);
                    if (processRuleSet)
                    {
                        #region multi parent processing

                        //first generated new parents for all rulesets
                        foreach (long mappedGroupId in mappingRuleSet.Groups.Keys)
                        {
                            if (!rowMultiParents.ContainsKey(mappedGroupId))
                            {
                                var aux = new Dictionary<string, string>();
                                rowMultiParents.Add(mappedGroupId, aux);
                            }
                        }


                        foreach (MappingRule mappingRule in mappingRuleSet.MappingRules)
                        {
                            KeyValuePair<string, string> ruleValue = new KeyValuePair<string, string>();
                            parentId = mappingRuleSet.GetGroupIdByRuleId(mappingRule.Id);
                            
                            try
                            {
                                switch (mappingRule.RuleMapIs)
                                {
                                    case MappingRule.MapDescription.Direct:
                                        // For a direct rule, the fourth dot-separated segment of
                                        // the source attribute name selects the source attribute
                                        // whose ID is recorded.
                                        ruleValue = mappingRule.ExecuteMap(executionEngine);

                                        var sourceAttributes = mappingRule.SourceAttributeThreePartsName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                                        ruleId = sourceEntity.Attributes[sourceAttributes[3]].ID;
                                        break;

                                    case MappingRule.MapDescription.Complex:
                                        // Exception context is placed in engine memory before the
                                        // complex rule runs, so any business exception it raises
                                        // carries that context.
                                        LoadExceptionState(mappingRule.DestinationAttributeFourPartsName, destinationEntity, sourceEntity, mappingRule.VersionId, executionEngine, srcDataRow, userId);
                                        ruleValue = mappingRule.ExecuteMap(executionEngine);
                                        ruleId = -1;
                                        break;
                                }

                                // A value with group id 0 that is not the external reference is
                                // copied into every group of the current set, overwriting earlier
                                // values. Otherwise it goes to its own group. A missing group
                                // entry throws KeyNotFoundException, which the catch below logs.
                                if (parentId == 0 && rowMultiParents.Count>0 && ruleValue.Key!= externalrefid)
                                {
                                    // this is a rule that should run for all new sources created due to its being outside the rulesets attribute scope
                                    foreach (long newGroupId in mappingRuleSet.Groups.Keys)
                                    {
                                        rowMultiParents[newGroupId].Remove(ruleValue.Key);
                                        rowMultiParents[newGroupId].Add(ruleValue.Key, ruleValue.Value);
                                    }    
                                }
                                else if (rowMultiParents[parentId].ContainsKey(ruleValue.Key))
                                {
                                    rowMultiParents[parentId].Remove(ruleValue.Key);
                                    rowMultiParents[parentId].Add(ruleValue.Key, ruleValue.Value);
                                }
                                else
                                {
                                    rowMultiParents[parentId].Add(ruleValue.Key, ruleValue.Value);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged and the loop goes on. If ExecuteMap had
                                // already returned, ruleValue still holds its result and the
                                // attribute-to-rule entry below is still recorded.
                                LoggingManager.LogGalveVoSystemError(string.Format("Mapping failed for a column regarding rule {0}; process continued with the other columns", mappingRule.Name), ex);
                            }

                            // An empty result, such as when no case of the switch matched, leaves
                            // the key null and records nothing.
                            if (ruleValue.Key == null)
                            {
                                continue;
                            }

                            Dictionary<int, long> aux2 = new Dictionary<int, long> { { mappingRule.VersionId, ruleId } };
                            
                            // Removing and then adding makes a later rule for the same attribute
                            // replace the earlier entry.
                            if (attributeToRuleId.ContainsKey(ruleValue.Key))
                            {
                                attributeToRuleId.Remove(ruleValue.Key);
                            }
                           
                            attributeToRuleId.Add(ruleValue.Key, aux2);
                            


                        }

                        #endregion

                        
                    }
                }

                // Each group yields one candidate row. A destination with no matching groups
                // stages nothing and consumes no ids here.
                foreach (long parent in rowMultiParents.Keys)
                {
                    Dictionary<string, string> currentRowValues = new Dictionary<string, string>();
                    currentRowValues = rowMultiParents[parent];

                    string sourceUniqueId;
                    // Without an external reference value in the group, the source identity value
                    // as text serves as the unique id.
                    if (currentRowValues.ContainsKey(externalrefid))
                    {
                        sourceUniqueId = currentRowValues[externalrefid];
                    }
                    else
                    {
                        sourceUniqueId = srcDataRow[sourceEntity.IdentityAttribute.Name].ToString();
                    }

                    
                    DataRow destinationRow = _collectingTablesByEntity[destinationEntity.ID].NewRow();

                    
                    // The link key joins unique id, entity and group with a separator. For example,
                    // unique id "A7", entity 12 and group 3 give "A7|12|3". The entity and group are
                    // numbers, so different triples cannot produce the same key.
                    var destinationRowId = sourceUniqueId + "|" + destinationEntity.ID + "|" + parent;

                    // A return of 0 means no link exists for the key. A row that already has a
                    // link is not staged again, but startId still advances below.
                    long existingDestinationRowId = executionManager.GetDestinationRowIdFromLink(destinationRowId, _ddl);
                    
                    //start of not seen row
                    if (existingDestinationRowId == 0)
                    {
                        // The cast requires a long identity column; any other type throws and is
                        // caught by the outer catch.
                        long sourceRowId = (long)srcDataRow[sourceEntity.IdentityAttribute.Name];
                        destinationRow = _collectingTablesByEntity[destinationEntity.ID].NewRow();

                        //Capture error to be updated in final exception if exists
                        _executionEntitiesByEntity[destinationEntity.ID].AddExceptionRqst.GalveVoException.SourceRowId = sourceRowId;
                        // The same attribute-to-rule map is assigned for every group of this
                        // source row.
                        _executionEntitiesByEntity[destinationEntity.ID].AttributeToRule = attributeToRuleId;

                        _executionEntitiesByEntity[destinationEntity.ID].PopulateRow(destinationRow, currentRowValues);
                        long sourceEntityId = _impersonateEntityId==0?sourceEntity.ID:_impersonateEntityId;
                        

                        destinationRow[SOURCE_ENTITY_ID_COLUMN_NAME] = sourceEntityId;
                        destinationRow[SOURCE_ROW_ID_COLUMN_NAME] = sourceRowId;
                        destinationRow[DESTINATION_ENTITY_ID_COLUMN_NAME] = destinationEntity.ID;
                        destinationRow[SOURCE_UNIQUE_ID_COLUMN_NAME] = sourceUniqueId;
                        // Both destination_row_id and the primary key take startId. For example,
                        // with startId 5000 the first new group gets 5000 and the next group gets
                        // 5001.
                        destinationRow[DESTINATION_ROW_ID_COLUMN_NAME] = startId.ToString();
                        destinationRow[destinationEntity.PrimaryKeyAttributes[0].Name] = startId;

                        _collectingTablesByEntity[destinationEntity.ID].Rows.Add(destinationRow);
                        
                        // The link is queued under the same key that was looked up, so a later run
                        // finds it and skips the row.
                        executionManager.QueueMappingLink(destinationRowId, sourceEntity.ID, sourceRowId,
                                                          sourceUniqueId, destinationEntity.ID, startId);
                    }
                    
                    // Pending engine exceptions are attached to this destination after each group
                    // and the list is then replaced, so exceptions from the rule sets land on the
                    // first group processed.
                    if (_galveVoExceptions != null)
                    {
                        _executionEntitiesByEntity[destinationEntity.ID].ValidationExceptions.AddRange(_galveVoExceptions);
                        _galveVoExceptions = new List<GalveVoExceptionCore>();
                    }
                    // Advances for every group, staged or not, matching the per-group reservation
                    // made in Start.
                    startId++;
                }
            }
            catch (Exception ex)
            {
                // The remaining groups of this source row are dropped for this destination. The id
                // reached so far is returned, and Start still adds one to it.
                LoggingManager.LogGalveVoSystemError("Row mapping process failed for source values, row was dropped", ex);
            }

            return startId;
        }

        /// <summary>
        /// Creates tables with the insert/update data
        /// </summary>
        private void CreateTmpTables(bool createTables)
        {
            try
            {
                foreach (Entity entity in _destinationEntities)
                {
                    string tableName = entity.EntityName.Replace(" ", "_") + "_tmp";

                    // The existence check and the DROP are sent together as one batch.
                    string dropTable = string.Format(@"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'U')) {1}", tableName, Environment.NewLine);
                    dropTable += string.Format(@"DROP TABLE {0}", tableName);

                    LoggingManager.Debug("CreateTmpTables - Start droping tables");
                    DataAccessGenericHelper.GenericModify(dropTable, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, (System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection);
                    LoggingManager.Debug("CreateTmpTables - End droping tables");

                    if (createTables)
                    {
                        var tableCreator = new TableCreator((System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection, null) { DestinationTableName = tableName };
                        tableCreator.CreateFromDataTable(_collectingTablesByEntity[entity.ID]);
                        BulkOperationManager.BulkInsert(_collectingTablesByEntity[entity.ID], tableName, (System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and rethrown, so Start's catch block
                // still runs.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the exception context for one complex rule. The ruleId parameter receives the
        /// rule's version id.
        /// </summary>
        private void LoadExceptionState(string destinationAttributeName, Entity destinationEntity, Entity sourceEntity, int ruleId, ExecutionEngine executionEngine, DataRow sourceValues, string userId)
        {
            try
            {
                ExceptionBag exceptionBag = new ExceptionBag
                {
                    ActivityId = (int)ActivityType.Mapping,
                    RuleId = ruleId,
                    SourceEntityId = sourceEntity.ID,
                    SourceRowId = Convert.ToInt64(sourceValues[_sourcePrimaryKeyName.ToUpper()]),
                    SourceRowPrimaryKey = sourceValues[_sourcePrimaryKeyName].ToString(),
                    TargetEntityId = destinationEntity.ID,
                    TargetAttributeId = destinationEntity.Attributes[MetadataManager.GetAttributeNameFromFourPartsName(destinationAttributeName)].ID,
                    User = userId,
                    SourceEntity = sourceEntity
                };

                // Stored under CURRENT_RULE_DATA, replacing the bag left by the previous complex
                // rule.
                executionEngine.LocalMemory.SetElement(LogicEngineVariables.CURRENT_RULE_DATA, ResultType.ExceptionData, exceptionBag);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed loading the exception state for destination attribute {0}, destination entity {1}, source entity {2} and rule id {3}", destinationAttributeName, destinationEntity, sourceEntity, ruleId), ex);
                throw;
            }
        }

        /// <summary>
        /// A scope id of 0 or less always processes the set, and a positive scope with no tags
        /// never does. Otherwise the scope id must appear exactly as one comma-separated tag: tags
        /// "4,12" with scope 12 give true, while "4, 12" gives false because " 12" does not match.
        /// </summary>
        private bool IsRuleSetForProcessing(string tags, long scopeId)
        {
            if (tags.Length == 0 && scopeId > 0)
            {
                return false;
            }

            if (tags.Length > 0 && scopeId <= 0)
            {
                return true;
            }

            if (tags.Length == 0 && scopeId <= 0)
            {
                return true;
            }

            if (scopeId > 0 && tags.Length > 0)
            {
                string[] tagsBySeparator = tags.Split(new[] { ',' });

                return tagsBySeparator.Contains(scopeId.ToString());
            }

            return true;
        }

        /// <summary>
        /// Builds an empty row whose table has a column for each entity attribute named by a rule,
        /// in the entity's attribute order, plus the first primary key column.
        /// </summary>
        private DataRow GetTemplateUpdateRow(List<MappingRule> rulesByEntity, Entity entity)
        {
            using (DataTable threePartNamedTable = new DataTable())
            {
                var destinationColumns= new List<string>();
                
                foreach (var mrule in rulesByEntity)
                {
                    // The fourth dot-separated segment of the four-part destination name is taken
                    // as the attribute name.
                    var destinationAttributes = mrule.DestinationAttributeFourPartsName.Split(new[] {'.'});
                    var attributeName = destinationAttributes[3];
                    destinationColumns.Add(attributeName);
                    
                }

                foreach (Attribute entityattribute in entity.Attributes)
                {
                    // Names that match no entity attribute are ignored, and a name repeated across
                    // rules still adds a single column because the loop runs over the entity's
                    // attributes.
                    if (destinationColumns.Contains(entityattribute.Name))
                        threePartNamedTable.Columns.Add(entity.Attributes[entityattribute.Name].ToDataColumn());
                }

                // Always insert the primary key column
                if (!threePartNamedTable.Columns.Contains(entity.PrimaryKeyAttributes[0].ToDataColumn().ColumnName))
                    threePartNamedTable.Columns.Add(entity.PrimaryKeyAttributes[0].ToDataColumn());

                return threePartNamedTable.NewRow();
            }
        }
        #endregion
    }
}
