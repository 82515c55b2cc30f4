/*
 * Builds, stores and reads composition rules through one logic engine admin, and keeps a database
 * structure in step with each rule. Analyse collects the attribute and function names a rule's
 * columns refer to, and DetermineRequiredAttributes maps them to attribute lists for the focus
 * entity, the related entities and the data sources. SaveComposition can first create or extend
 * the composition entity in the "cdm" schema, with its history entity in "cdm_hdm", then rebuild
 * the latest view, and only then store the rule. That order matters because building the structure
 * may rename rule columns, and the saved rule and the view must carry the final names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using DataTypes = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Service.Composition.LogicRules
{
    public class CompositionRuleManager
    {
        /// <summary>
        /// Schema that holds the composition entities; SaveComposition uses it to build the data
        /// model manager.
        /// </summary>
        private const string CompositionSchemaName = "cdm";
        /// <summary>
        /// Schema that holds the history entities paired with composition entities.
        /// </summary>
        private const string CompositionHistorySchemaName = "cdm_hdm";
        /// <summary>
        /// One admin instance, built in the constructor from the default connection string, serves
        /// every rule read, write and delete in this class.
        /// </summary>
        private readonly LogicEngineAdmin _logicEngineAdmin;

        public CompositionRuleManager()
        {
            _logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
        }

        /// <summary>
        /// Merges the rule contents of every column into one result with empty and repeated names
        /// removed. A column counts only if its entry is present, not empty, and has either a
        /// nonzero RuleId or non-empty Text. Rule, Logic and RuleReference entries add both the
        /// analysis of the rule loaded by RuleId and the entry's own analysis. SqlExpression and
        /// Input entries add their Text as an attribute name. Other types add nothing.
        /// </summary>
        public RuleContents Analyse(CompositionRule compositionrule, DDLService ddlService)
        {
            var content = new RuleContents {FunctionNames = new List<string>(), AttributeNames = new List<string>()};
            foreach (CompositionRuleColumn column in compositionrule.Columns)
            {
                if (column.ColumnRuleEntry != null && !column.ColumnRuleEntry.IsEmpty
                    && (column.ColumnRuleEntry.RuleId != 0 || !string.IsNullOrEmpty(column.ColumnRuleEntry.Text)))
                {
                    if (column.ColumnRuleEntry.Type == DataTypes.ParameterType.Rule || column.ColumnRuleEntry.Type == DataTypes.ParameterType.Logic
                        || column.ColumnRuleEntry.Type == DataTypes.ParameterType.RuleReference)
                    {
                        LogicRule logicRule = _logicEngineAdmin.GetRuleByMasterId(column.ColumnRuleEntry.RuleId);
                        RuleContents columnContent = LogicRuleAnalyser.Analyse(_logicEngineAdmin, logicRule, ddlService);
                        content.AttributeNames.AddRange(columnContent.AttributeNames);
                        content.FunctionNames.AddRange(columnContent.FunctionNames);

                        RuleContents ruleEntryContent = column.ColumnRuleEntry.Analyse(_logicEngineAdmin, ddlService);
                        content.AttributeNames.AddRange(ruleEntryContent.AttributeNames);
                        content.FunctionNames.AddRange(ruleEntryContent.FunctionNames);
                    }
                    if (column.ColumnRuleEntry.Type == DataTypes.ParameterType.SqlExpression || column.ColumnRuleEntry.Type == DataTypes.ParameterType.Input)
                    {
                        content.AttributeNames.Add(column.ColumnRuleEntry.Text);
                    }
                }
            }

            // remove duplicates
            return new RuleContents
                   {
                       AttributeNames = content.AttributeNames.Where(a => !string.IsNullOrEmpty(a)).Distinct().ToList(),
                       FunctionNames = content.FunctionNames.Where(f => !string.IsNullOrEmpty(f)).Distinct().ToList()
                   };
        }


        /// <summary>
        /// Each attribute name from Analyse must have at least four dot-separated parts, since
        /// ChangeToThreeParts indexes the fourth. Entities must not repeat an id, because
        /// SortedList.Add throws on a duplicate key.
        /// </summary>
        public RequiredAttributesSets DetermineRequiredAttributes(CompositionRule compositionRule,
                                                                  DDLService ddlService)
        {
            RuleContents ruleContents = Analyse(compositionRule, ddlService);
            var attributeNames = new List<string>();

            // Converts every name to schema.entity.attribute form; the helpers below index these
            // three parts.
            attributeNames = ruleContents.AttributeNames.Select(a => ChangeToThreeParts(a)).ToList();

            var reqAttributeSet = new RequiredAttributesSets();
            reqAttributeSet.RelatedEntitiesAttributes = new SortedList<long, List<Attribute>>();
            reqAttributeSet.FocusEntityAttributes = GetEntityAttributes(compositionRule.Focus, attributeNames,
                                                                        ddlService);
            foreach (long ruleEntity in compositionRule.Entities)
            {
                reqAttributeSet.RelatedEntitiesAttributes.Add(ruleEntity,
                                                              GetEntityAttributes(ruleEntity, attributeNames,
                                                                                  ddlService));
            }

            // get the attributes who are part of data sources
            reqAttributeSet.SourceAttributes = GetAttributesFromSources(compositionRule.DataSources, attributeNames,
                                                                        ddlService);

            return reqAttributeSet;
        }

        /// <summary>
        /// Groups the three-part names whose text contains a data source followed by a dot, keyed
        /// by entity id. When an entity is seen for the first time, its list gets the requested
        /// attribute plus the entity's first primary key attribute. Later names for the same entity
        /// add only their attribute. Unknown schema, entity or attribute keys are not caught here.
        /// </summary>
        private SortedList<long, List<Attribute>> GetAttributesFromSources(
            List<string> dataSources, List<string> attributeNames, DDLService ddlService)
        {
            List<string> attributesFromDataSource =
                attributeNames.Where(a => IsFromAnySource(dataSources, a)).ToList();
            var reqAttributeSets = new SortedList<long, List<Attribute>>();
            foreach (string attributeFromSource in attributesFromDataSource)
            {
                string[] attributeParts = attributeFromSource.Split('.');
                Entity entity = ddlService.Schemas[attributeParts[0]].Entities[attributeParts[1]];
                if (reqAttributeSets.ContainsKey(entity.EntityID))
                {
                    reqAttributeSets[entity.EntityID].Add(entity.Attributes[attributeParts[2]]);
                }
                else
                {
                    reqAttributeSets.Add(entity.EntityID,
                                         new List<Attribute>
                                         {entity.Attributes[attributeParts[2]], entity.PrimaryKeyAttributes[0]});
                }
            }
            return reqAttributeSets;
        }

        private bool IsFromAnySource(List<string> dataSources, string attributeName)
        {
            // Matches anywhere in the name, not only at its start: source "src" matches
            // "src.Orders.Id" and also "x.src.Id".
            return dataSources.FirstOrDefault(d => attributeName.Contains(d + ".")) != null;
        }

        /// <summary>
        /// Loads the entity by id and keeps the attributes whose name's second part equals the
        /// entity name and whose third part names an existing attribute. The first part, the
        /// schema, is not compared. Names that match no attribute are skipped silently.
        /// </summary>
        private List<Attribute> GetEntityAttributes(long entityId, List<string> attributeNames,
                                                                       DDLService ddlService)
        {
            var returnAttributes = new List<Attribute>();
            Entity entity = ddlService.Get<Entity>(entityId);
            foreach (string attributeName in attributeNames)
            {
                string[] attributeNameParts = attributeName.Split('.');
                if (entity.EntityName == attributeNameParts[1])
                {
                    Attribute attribute =
                        entity.Attributes.FirstOrDefault(a => a.Name == attributeNameParts[2]);
                    if (attribute != null)
                    {
                        returnAttributes.Add(attribute);
                    }
                }
            }
            //always add Primary Key
            if (returnAttributes.Count > 0)
            {
                returnAttributes.Add(entity.PrimaryKeyAttributes[0]);
            }
            return returnAttributes;
        }

        /// <summary>
        /// Drops the second of four dot-separated parts: "s.x.Customer.Name" becomes
        /// "s.Customer.Name". Parts after the fourth are discarded, and fewer than four parts
        /// throws.
        /// </summary>
        private string ChangeToThreeParts(string attributeName)
        {
            string[] atrNameParts = attributeName.Split('.');
            return String.Format("{0}.{1}.{2}", atrNameParts[0], atrNameParts[2], atrNameParts[3]);
        }

        /// <summary>
        /// With saveOnlyRule true, the table, history and view are left untouched and only the rule
        /// is stored. Returns MasterRuleId as it stands after SaveCompositionRule has run.
        /// </summary>
        public int SaveComposition(CompositionRule compositionRule, string userId, bool saveOnlyRule)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                if (!saveOnlyRule)
                {
                    var cdmm = new CompositionDataModelManager(CompositionSchemaName);
                    // Must run before the view and the rule are saved, because
                    // UpdateCompositionStructure may rename columns that both of them use.
                    SaveCompositionStructure(compositionRule, cdmm);
                    SaveCompositionLatestView(compositionRule, cdmm);
                }
                SaveCompositionRule(compositionRule, userId);

                return compositionRule.MasterRuleId;
            }
        }

        private void SaveCompositionLatestView(CompositionRule compositionRule, CompositionDataModelManager cdmm)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                List<string> selectedFields = GetCompositionStructureForTheLatestView(compositionRule);
                cdmm.CreateLatestView(compositionRule.CompositionName, selectedFields);
            }
        }

        /// <summary>
        /// Produces one select item per column, in ColumnOrder order. Each item reads the column's
        /// attribute in the composition entity, which is loaded fresh, and aliases it with the
        /// column's display name.
        /// </summary>
        private List<string> GetCompositionStructureForTheLatestView(CompositionRule compositionRule)
        {
            var content = new List<string>(compositionRule.Columns.Count);
            Entity compositionEntity = GetCompositionEntity(compositionRule);
            foreach (
                CompositionRuleColumn column in compositionRule.Columns.OrderBy(c => c.ColumnOrder).ToList<CompositionRuleColumn>())
            {
                // First throws if the composition entity has no attribute with this name, so every
                // column must already exist in the structure.
                var attr = compositionEntity.Attributes.Where(a => a.AttributeName == column.CompositionAttributeName)
                    .First();

                if (attr != null && attr.DataType.DataTypeID == DataTypeEnum.Decimal &&
                    attr.Precision != null)
                {
                    // Example: a decimal attribute with precision 38 and no scale, shown as
                    // "Net]Total", gives "CAST([Col] AS DECIMAL(38, 10)) AS [Net]]Total]".
                    // Doubling "]" keeps the name inside its brackets.
                    content.Add(string.Format("CAST([{0}] AS DECIMAL({1}, {2})) AS [{3}]",
                                                  column.CompositionAttributeName,
                                                  attr.Precision.Value,
                                                  attr.Scale != null ? attr.Scale.Value : 10,
                                                  column.Name.Replace("]", "]]")
                                            ));

                }
                else
                {
                    // Non-decimal attributes, and decimals without a precision, are selected as
                    // they are, giving "[Col] [Name]".
                    content.Add(string.Format("[{0}] [{1}]", column.CompositionAttributeName, column.Name.Replace("]", "]]")));
                }
            }

            return content;
        }

        /// <summary>
        /// A MasterRuleId of 0 marks a rule never stored, so it is added; any other value updates
        /// the stored rule.
        /// </summary>
        private void SaveCompositionRule(CompositionRule compositionRule, string userId)
        {
            LogicRule logicRule = compositionRule.AsLogicRule();
            if (compositionRule.MasterRuleId == 0)
            {
                _logicEngineAdmin.AddRule(logicRule, userId);
            }
            else
            {
                _logicEngineAdmin.UpdateRule(logicRule, userId);
            }
        }

        /// <summary>
        /// Stores the rule only. Renamed columns are not reflected in the table or the latest view
        /// until SaveComposition runs without saveOnlyRule.
        /// </summary>
        public int UpdateCompositionColumnName(CompositionRule compositionRule, string userId)
        {
            SaveCompositionRule(compositionRule, userId);
            return compositionRule.MasterRuleId;
        }

        /// <summary>
        /// Looks up the composition entity by label in the manager's schema, then extends it if
        /// found or creates it if not.
        /// </summary>
        private void SaveCompositionStructure(CompositionRule compositionRule, CompositionDataModelManager cdmm)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                var compositionStructure = GetCompositionStructure(compositionRule, cdmm.Schema);
                if (compositionStructure != null)
                {
                    UpdateCompositionStructure(compositionStructure, compositionRule, cdmm);
                }
                else
                {
                    AddCompositionStructure(compositionRule, cdmm);
                }
            }
        }

        /// <summary>
        /// Declares the entity and one attribute per rule column, with types from
        /// GetMetadataDataType, then creates and commits it. The history entity is built only after
        /// this commit and is committed by its own manager. Column names are used as given, without
        /// the clash check done on update.
        /// </summary>
        private void AddCompositionStructure(CompositionRule compositionRule, CompositionDataModelManager cdmm)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                Entity entity = cdmm.AddEntity(compositionRule.CompositionName);
                using (LoggingManager.LogGalveVoPerformance("add all default attributes"))
                {
                    foreach (CompositionRuleColumn column in compositionRule.Columns)
                    {
                        var mdt = GetMetadataDataType(cdmm.DDLObjectManager, column);
                        cdmm.AddAttribute(entity, column.CompositionAttributeName, false, false, mdt.DataType, mdt.Length,
                                          mdt.Precission, mdt.Scale);
                    }
                }
                cdmm.CreateEntity(entity);
                cdmm.Commit();

                CreateHistoryStructure(entity);
                cdmm.Commit();
            }
        }

        /// <summary>
        /// Gives SqlExpression columns whose text contains "ldm." the type, length, precision and
        /// scale of the attribute they reference. Every other column gets Text with no length,
        /// precision or scale.
        /// </summary>
        internal MetadataDataType GetMetadataDataType(DDLObjectManager ddlObjectManager,
            CompositionRuleColumn compositionRuleColumn)
        {
            var returnDataType = new MetadataDataType();

            if (compositionRuleColumn.ColumnRuleEntry != null &&
                compositionRuleColumn.ColumnRuleEntry.Type == DataTypes.ParameterType.SqlExpression &&
                IsLdmAttributeBasedColumn(compositionRuleColumn))
            {
                returnDataType = GetDataType(compositionRuleColumn.ColumnRuleEntry.Text, ddlObjectManager);

                if (returnDataType == null)
                {
                    // If we have problems parsing the outgoing datatype then we use NVarChar as default
                    returnDataType = new MetadataDataType()
                    {
                        DataType = DataTypeEnum.Text,
                        Length = null,
                        Precission = null,
                        Scale = null
                    };
                }
            }
            else
            {
                // If outgoing column type is not SQL an attribute-based column then we use NVarChar as default
                returnDataType.DataType = DataTypeEnum.Text;
                returnDataType.Length = null;
                returnDataType.Precission = null;
                returnDataType.Scale = null;
            }

            return returnDataType;
        }

        /// <summary>
        /// Expects a four-part name and reads schema from part 0, entity from part 2 and attribute
        /// from part 3. Any failure, such as too few parts or an unknown key, is caught and
        /// reported as null, so the caller falls back to Text.
        /// </summary>
        private MetadataDataType GetDataType(string attributeName, DDLObjectManager ddlObjectManager)
        {
            MetadataDataType mdt = new MetadataDataType();

            string[] attributeNameParts = attributeName.Split('.');
            try
            {
                var attribute =
                    ddlObjectManager.Schemas[attributeNameParts[0]].Entities[attributeNameParts[2]].Attributes[
                        attributeNameParts[3]];

                mdt.DataType = attribute.DataType.DataTypeID;
                mdt.Length = attribute.Length;
                // Decimals without precision or scale get 38 and 10, so a plain decimal becomes
                // DECIMAL(38, 10) in the table and later in the latest view cast.
                mdt.Precission = ((attribute.Precision == null) && (attribute.DataType.DataTypeID == DataTypeEnum.Decimal))
                ? 38 : attribute.Precision;
                mdt.Scale = ((attribute.Scale == null) && (attribute.DataType.DataTypeID == DataTypeEnum.Decimal))
                ? 10 : attribute.Scale;
            }
            catch
            {
                return null;
            }

            return mdt;
        }

        private bool IsLdmAttributeBasedColumn(CompositionRuleColumn compositionRuleColumn)
        {
            // Case-insensitive: "LDM.Sales.Order.Total" and "ldm.sales.order.total" both count.
            return compositionRuleColumn.ColumnRuleEntry.Text.ToLower().Contains("ldm.");
        }

        /// <summary>
        /// Builds the history master entity from the composition entity in its own manager, then
        /// creates and commits it there.
        /// </summary>
        private void CreateHistoryStructure(Entity compositionEntity)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                var hdmm = new HistoricDataModelManager(CompositionHistorySchemaName);
                Entity hEntity = hdmm.AddMasterEntity(compositionEntity);
                hdmm.CreateEntity(hEntity);
                hdmm.Commit();
            }
        }

        /// <summary>
        /// Adds only columns whose final name is not yet an attribute. New attributes are created
        /// as one batch and committed, then mirrored into the history entity, then committed again.
        /// </summary>
        private void UpdateCompositionStructure(Entity compositionStructure, CompositionRule compositionRule,
                                                CompositionDataModelManager cdmm)
        {
            var attributesToCreate = new List<Attribute>();
            foreach (CompositionRuleColumn column in compositionRule.Columns)
            {
                var mdt = GetMetadataDataType(cdmm.DDLObjectManager, column);
                // May change column.CompositionAttributeName when the name is already taken with a
                // different type, precision or scale. The change is made on the rule object
                // itself.
                string compositionAttributeName = DetermineCompositionAttributeName(column, compositionStructure, mdt, 0);
                if (compositionStructure.Attributes.FirstOrDefault(a => a.AttributeName == compositionAttributeName) == null)
                {
                    // we add only if that attribute is unknown
                    Attribute attribute = cdmm.AddAttribute(compositionStructure, compositionAttributeName, false, false, mdt.DataType, mdt.Length,
                                      mdt.Precission, mdt.Scale);
                    attributesToCreate.Add(attribute);
                }
                
            }
            if (attributesToCreate.Count > 0)
            {
                cdmm.CreateAttributeList(attributesToCreate);
                cdmm.Commit();

                UpdateHistoryStructure(compositionStructure, attributesToCreate);
                cdmm.Commit();
            }
        }

        /// <summary>
        /// Keeps the name if it is free, or if an attribute with that name already has the same
        /// type, precision and scale, so the existing column is reused. Otherwise it appends "_"
        /// plus complement and checks again. Because complement is passed on unchanged, a taken
        /// "Amount" becomes "Amount_0", and if that is taken too, "Amount_0_0". Length is not
        /// compared.
        /// </summary>
        private string DetermineCompositionAttributeName(CompositionRuleColumn compositionRuleColumn, Entity compositionStructure, MetadataDataType metadataDataType, int complement)
        {
            // check that the name is not already used
            if (compositionStructure.Attributes.FirstOrDefault(a => a.AttributeName == compositionRuleColumn.CompositionAttributeName) == null)
            {
                return compositionRuleColumn.CompositionAttributeName;
            }

            // the name is used
            // check that is not used by the same attribute
            if (compositionStructure.Attributes.FirstOrDefault(a => a.AttributeName == compositionRuleColumn.CompositionAttributeName
                && a.DataType.DataTypeID == metadataDataType.DataType
                && a.Precision == metadataDataType.Precission
                && a.Scale == metadataDataType.Scale) != null)
            {
                return compositionRuleColumn.CompositionAttributeName;
            }

            // the name is used and not only by the same attribute
            compositionRuleColumn.CompositionAttributeName = String.Format("{0}_{1}", compositionRuleColumn.CompositionAttributeName, complement);
            return DetermineCompositionAttributeName(compositionRuleColumn, compositionStructure, metadataDataType, complement);

        }

        /// <summary>
        /// If the composition entity has no history entity yet, the whole history structure is
        /// built instead of being extended.
        /// </summary>
        private void UpdateHistoryStructure(Entity compositionEntity, List<Attribute> attributes)
        {
            if (compositionEntity.HistoryEntity == null)
            {
                CreateHistoryStructure(compositionEntity);
                return;
            }
            var hdmm = new HistoricDataModelManager(CompositionHistorySchemaName);
            // Automatic creation is turned off so that database objects are made in one explicit
            // call, and only when something was added.
            hdmm.AutoCreateDatabaseObjects = false;

            Entity hEntity = hdmm.Schema.Entities[compositionEntity.HistoryEntity.EntityName];

            var attributesToCreate = new List<Attribute>();
            foreach (Attribute attribute in attributes)
            {
                // Skips attributes the history entity already has. For each new one, it reuses the
                // history attribute group of the same name or creates that group first.
                if (!hEntity.Attributes.Contains(attribute.AttributeName))
                {
                    AttributeGroup attributeGroup;
                    if (!hEntity.AttributeGroups.Contains(attribute.AttributeGroup.AttributeGroupName))
                    {
                        attributeGroup = hdmm.AddAttributeGroup(hEntity, attribute.AttributeGroup.AttributeGroupName);
                    }
                    else
                    {
                        attributeGroup = hEntity.AttributeGroups[attribute.AttributeGroup.AttributeGroupName];
                    }

                    Attribute hAttribute = hdmm.AddAttribute(attributeGroup, attribute.AttributeName);
                    attributesToCreate.Add(hAttribute);
                }
            }

            if (attributesToCreate.Count > 0)
            {
                hdmm.CreateAttributeList(attributesToCreate);
                hdmm.CreateDatabaseObjects(hEntity);
            }
            // Commits even when nothing was added.
            hdmm.Commit();
        }

        /// <summary>
        /// Matches on EntityLabel rather than entity name. When several entities carry the label,
        /// the first one is returned.
        /// </summary>
        private Entity GetCompositionStructure(CompositionRule compositionRule, Schema compositionSchema)
        {
            if (compositionSchema.Entities.FirstOrDefault(e => e.EntityLabel == compositionRule.CompositionName) != null)
            {
                return compositionSchema.Entities
                    .Where(e => e.EntityLabel == compositionRule.CompositionName).First();
            }
            return null;
        }

        /// <summary>
        /// Looks the rule up by alternate id; the two overloads below use the name and the version
        /// id. Each returns null when the engine finds no rule.
        /// </summary>
        public CompositionRule GetCompositionRule(int compositionRuleId)
        {
            LogicRule logicRule = _logicEngineAdmin.GetRuleByAlternateId(compositionRuleId);
            if (logicRule != null)
            {
                return new CompositionRule(logicRule);
            }
            return null;
        }

        public CompositionRule GetCompositionRule(string compositionName)
        {
            LogicRule logicRule = _logicEngineAdmin.GetRuleByName(compositionName);
            if (logicRule != null)
            {
                return new CompositionRule(logicRule);
            }
            return null;
        }

        public CompositionRule GetCompositionRuleByVersionId(int compositionRuleVersionId)
        {
            LogicRule logicRule = _logicEngineAdmin.GetRuleByVersionId(compositionRuleVersionId);
            if (logicRule != null)
            {
                return new CompositionRule(logicRule);
            }
            return null;            
        }

        /// <summary>
        /// The id must match an existing rule, since the result of GetCompositionRule is used
        /// without a null check.
        /// </summary>
        public Entity GetCompositionEntity(int compositionRuleId)
        {
            CompositionRule compositionRule = GetCompositionRule(compositionRuleId);
            return new CompositionService().GetCompositionEntity(compositionRule.CompositionName, new DDLService());
        }

        public Entity GetCompositionEntity(CompositionRule compositionRule)
        {
            return new CompositionService().GetCompositionEntity(compositionRule.CompositionName, new DDLService());
        }

        public void DeleteComposition(int ruleId)
        {
            _logicEngineAdmin.DeleteRule(ruleId);
        }

        /// <summary>
        /// Reserves the system row fields and all current column names, then finds the first free
        /// name starting from the given complement. A complement of 0 tries the bare name.
        /// </summary>
        public string GetUniqueAttributeName(string proposedAttributeName, int complement, CompositionRule compositionRule)
        {
            var allCompositionAttributeNames = new List<string>
                                               {
                                                   CompositionDataModelManager.CompositionRowHashField,
                                                   CompositionDataModelManager.CompositionSourceRowIdField,
                                                   LogicalDataModelManager.ROW_ID_FIELD_NAME,
                                                   CompositionDataModelManager.CompositionViewIdRowField,
                                                   LogicalDataModelManager.ROW_REF_ID_FIELD_NAME
                                               };

            allCompositionAttributeNames.AddRange(compositionRule.Columns.Select(c => c.CompositionAttributeName));

            return GetUniqueAttributeName(proposedAttributeName, complement, allCompositionAttributeNames);
        }

        /// <summary>
        /// Example: proposed "Amount" with "Amount" and "Amount_1" in use tries "Amount", then
        /// "Amount_1", then returns "Amount_2". Each step raises complement by one and recurses
        /// until a name is free.
        /// </summary>
        private string GetUniqueAttributeName(string proposedAttributeName, int complement,
                                              List<string> compositionAttributeNames)
        {
            string tempAttributeName = proposedAttributeName;
            if (complement > 0)
            {
                tempAttributeName = tempAttributeName + "_" + complement;
            }

            if (compositionAttributeNames.Count == 0)
            {
                // No composition attributes yet. Use proposed name
                return tempAttributeName;
            }

            // Check if any attribute have this temporaty name
            if ((compositionAttributeNames.FirstOrDefault(c => c == tempAttributeName) == null))
            {
                //We have a name that is not in use. That is a unique name.
                return tempAttributeName;
            }

            return GetUniqueAttributeName(proposedAttributeName, complement = complement + 1,
                                          compositionAttributeNames);
        }

        /// <summary>
        /// Wraps every logic rule the engine returns for these two names and the composition rule
        /// type. The returned list may be empty.
        /// </summary>
        public List<CompositionRule> ListAllCompositionRules()
        {
            List<LogicRule> logicRules =
                _logicEngineAdmin.GetRulesByType("Delivery", "Composition",
                                                 DataTypes.RuleType.CompositionRule);
            var compositionRules = new List<CompositionRule>();
            foreach (LogicRule logicRule in logicRules)
            {
                compositionRules.Add(new CompositionRule(logicRule));
            }
            return compositionRules;
        }
    }

    /// <summary>
    /// Carries the type settings that GetMetadataDataType works out, for AddAttribute to use. Null
    /// length, precision or scale means the value is not set.
    /// </summary>
    internal class MetadataDataType
    {
        public DataTypeEnum DataType { get; set; }
        public long? Length { get; set; }
        public long? Precission { get; set; }
        public long? Scale { get; set; }
    }
}
