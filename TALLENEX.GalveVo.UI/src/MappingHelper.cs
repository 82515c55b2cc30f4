/*
 * Serves the UI's mapping screens by reading, creating, updating and deleting mapping rules, rule
 * groups and rule sets, and by listing entities, source schemas and tag scopes for the mapping
 * tree. Most methods build a request, or a new MappingService, MappingRuleManager or
 * LogicEngineAdmin on the default connection string, and return one field of the reply, so no
 * service or connection is kept between calls. Rules come in two shapes: direct, where one source
 * attribute is copied, and complex, where a rule entry is applied over a source entity. Each shape
 * has an overload that takes labels and one that takes metadata objects and builds the dotted
 * labels itself. The CreateOrUpdate methods choose between the update and create paths, and
 * create, update and delete calls pass the session user name. The only state is a
 * VisualizationHelper created on first use.
 */
#region "namespaces"

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;

#endregion

namespace TALLENEX.GalveVo.UI
{
    public class MappingHelper
    {
        #region "Properties"

        /// <summary>
        /// Starts as null and is set by GetVisualizationHelper the first time it is called; after
        /// that it is reused for the life of this MappingHelper.
        /// </summary>
        VisualizationHelper _visualizationHelper;

        #endregion 

        #region "Public"

        /// <summary>
        /// Asks the mapping service for the rules between the given source and destination lists,
        /// passing the session user as UserId, and returns only the Rules list from the reply.
        /// </summary>
        public List<MappingRuleUI> GetRules(List<string> sourceList, List<string> destinationList)
        {
            var request = new GetRulesRequest
                {
                    SourceList = sourceList,
                    DestinationList = destinationList,
                    UserId = TALLENEX.GalveVo.UI.SessionCommon.UserName
                };

            var mappingService = new MappingService();

            return mappingService.GetRulesList(request).Rules;
        }

        /// <summary>
        /// Returns the rules that belong to one rule set. DeleteMappingSetById uses this list to
        /// remove a set's rules before it removes the set.
        /// </summary>
        public List<MappingRuleUI> GetRulesByRuleSetId(long ruleSetId)
        {
            var request = new GetRulesByRuleSetRequest { RuleSetId = ruleSetId };
            var mappingService = new MappingService();
            return mappingService.GetRulesByRuleSet(request).Rules;
        }

        public MappingRule GetMappingRuleByMasterRuleId(int masterRuleId)
        {
            var mr = new MappingRuleManager();
            return mr.GetMappingRule(masterRuleId);
        }

        public MappingRuleUI GetRuleById(int ruleId)
        {
            var mr = new MappingRuleManager();
            return mr.GetMappingRuleById(ruleId);
        }

        public MappingRuleUI CreateMapDirect(string destinationAttributeLabel, string sourceAttributeLabel, string groupName, string ruleSetName)
        {
            // Create
            var prToDestination = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            // The sub-rule points at the source attribute by its four-part name, which
            // MetadataManager derives from the four-part label the caller passes in.
            var subRule = new RuleEntry(ParameterType.ReferenceAttribute,MetadataManager.GetAttributeFourPartsNameFromFourPartsLabel(sourceAttributeLabel));
            var mm = new MappingRuleManager(prToDestination);
            // The source entity label is the source attribute label cut at its last dot, so
            // "crm.source.Customer.Email" gives "crm.source.Customer". A label with no dot makes
            // LastIndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
            return mm.CreateMappingRule(MappingRule.MapDescription.Direct, 
                                        sourceAttributeLabel,
                                        destinationAttributeLabel,
                                        sourceAttributeLabel.Substring(0, sourceAttributeLabel.LastIndexOf(".")), groupName, ruleSetName,
                                        SessionCommon.UserName, subRule);
        }

        public MappingRule CreateMapDirect(MappingRuleSet ruleSet, LightAttribute sourceAttribute, LightAttribute destinationAttribute, string groupName)
        {

            // Builds the source label as schema.source.entity.attribute. For schema "crm", entity
            // "Customer" and attribute "Email" the label is "crm.source.Customer.Email".
            var sourceAttributeLabel = String.Format("{0}.source.{1}.{2}", sourceAttribute.EntityObject.Schema.Name, sourceAttribute.EntityObject.Name, sourceAttribute.Name);

            // Create
            var subRule = new RuleEntry(ParameterType.ReferenceAttribute, sourceAttributeLabel);

            var mm = new MappingRuleManager(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));

            // Passes null for the source entity because the attribute objects already identify the
            // source.
            return mm.CreateMappingRule(ruleSet, MappingRule.MapDescription.Direct,
                                        sourceAttribute,
                                        destinationAttribute,
                                        null, groupName,
                                        SessionCommon.UserName, subRule);
        }

        private static MappingRuleUI CreateMapComplex(string destinationAttributeLabel, RuleEntry subRule, string sourceEntityLabel, string groupName, string ruleSetName)
        {
            // Create           
            var mm = new MappingRuleManager(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));
            // A complex rule has no single source attribute, so it passes an empty source
            // attribute label and names only the source entity.
            return mm.CreateMappingRule(MappingRule.MapDescription.Complex, string.Empty, destinationAttributeLabel, sourceEntityLabel, groupName, ruleSetName,
                                        SessionCommon.UserName, subRule);
        }

        private static MappingRule CreateMapComplex(MappingRuleSet ruleSet, RuleEntry subRule, LightAttribute destinationAttribute, LightEntity sourceEntity, string groupName)
        {
            // Create           
            var mm = new MappingRuleManager(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));
            return mm.CreateMappingRule(ruleSet, MappingRule.MapDescription.Complex,
                null, destinationAttribute,
                sourceEntity, groupName,
                SessionCommon.UserName, subRule);
        }

        public bool DeleteMapById(int ruleId)
        {
            // Returns the reply's Succeeded flag. DeleteMappingSetById relies on this flag to
            // decide whether to keep deleting.
            return new MappingService().DeleteMap(new DeleteMapRequest
            {
                RuleId = ruleId,
                UserId = SessionCommon.UserName
            }).Succeeded;
        }

        public bool DeleteMapByName(string ruleName)
        {
            return new MappingService().DeleteMap(new DeleteMapRequest
                                                      {
                                                          RuleName = ruleName,
                                                          UserId = SessionCommon.UserName
                                                      }).Succeeded;
        }

        public MappingRuleUI UpdateMapDirect(int ruleId, string destinationAttributeLabel, string sourceAttributeLabel, string groupName, string ruleSetName)
        {
            var la = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            // The label is converted to a four-part name here, just as in the label-based
            // CreateMapDirect, and the entity label is again the source label cut at its last dot.
            var subRule = new RuleEntry(ParameterType.ReferenceAttribute, MetadataManager.GetAttributeFourPartsNameFromFourPartsLabel(sourceAttributeLabel));
            var mrm = new MappingRuleManager(la);
            return mrm.UpdateMappingRule(MappingRule.MapDescription.Direct, ruleId, sourceAttributeLabel,
                destinationAttributeLabel, sourceAttributeLabel.Substring(0, sourceAttributeLabel.LastIndexOf(".")), groupName, ruleSetName, SessionCommon.UserName, subRule);
        }

        public MappingRule UpdateMapDirect(MappingRuleSet ruleSet, MappingRule mappingRule, LightAttribute destinationAttribute, LightAttribute sourceAttribute, string groupName)
        {
            var sourceAttributeLabel = String.Format("{0}.source.{1}.{2}", sourceAttribute.EntityObject.Schema.Name, sourceAttribute.EntityObject.Name, sourceAttribute.Name);
            var sourceEntityLabel = String.Format("{0}.source.{1}", sourceAttribute.EntityObject.Schema.Name, sourceAttribute.EntityObject.Name );
            // The second part is the source schema name. With destination "dw.Client.Mail" and
            // source schema "crm", the label is "dw.crm.Client.Mail".
            var destinationAttributeLabel = String.Format("{0}.{1}.{2}.{3}", destinationAttribute.EntityObject.Schema.Name, sourceAttribute.EntityObject.Schema.Name, destinationAttribute.EntityObject.Name, destinationAttribute.Name);
            // These three-part labels, schema.entity.attribute, appear only in the readable
            // description below.
            var destinationAttributeBestEffortLabel = String.Format("{0}.{1}.{2}", destinationAttribute.EntityObject.Schema.Name, destinationAttribute.EntityObject.Name, destinationAttribute.Name);
            var sourceAttributeBestEffortLabel = String.Format("{0}.{1}.{2}", sourceAttribute.EntityObject.Schema.Name, sourceAttribute.EntityObject.Name, sourceAttribute.Name);
            // For example: "Copy crm.Customer.Email to dw.Client.Mail. For G1 in Set1."
            var description = String.Format("Copy {0} to {1}. For {2} in {3}.", sourceAttributeBestEffortLabel,
                                            destinationAttributeBestEffortLabel, groupName, ruleSet.RuleSetName);
            var subRule = new RuleEntry(ParameterType.ReferenceAttribute, sourceAttributeLabel);
            var mm = new MappingRuleManager(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));
            // Changes the caller's mappingRule object in place, setting its Description to the
            // Direct enum name and its source attribute name, before it is sent for update.
            mappingRule.Description = EnumExtensions.GetName(MappingRule.MapDescription.Direct);
            mappingRule.SourceAttributeThreePartsName = sourceAttributeLabel;
            return mm.UpdateMappingRule(ruleSet, mappingRule, destinationAttributeLabel, sourceEntityLabel, description, groupName,
                                        SessionCommon.UserName, subRule); 
        }

        public MappingRuleUI UpdateMapComplex(int ruleId, string destinationAttributeLabel, RuleEntry subRule, string sourceEntityLabel, string groupName, string ruleSetName)
        {
            var la = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            var mrm = new MappingRuleManager(la);
            // As in the complex create path, the source attribute label is empty and the rule's
            // source is the entity label.
            return mrm.UpdateMappingRule(MappingRule.MapDescription.Complex, ruleId, string.Empty,
                destinationAttributeLabel, sourceEntityLabel, groupName, ruleSetName, SessionCommon.UserName, subRule);
        }

        public MappingRule UpdateMapComplex(MappingRuleSet ruleSet, MappingRule mappingRule, LightAttribute destinationAttribute,
                                            RuleEntry subRule, LightEntity sourceEntity, string groupName)
        {
            var mm = new MappingRuleManager(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));
            // The source entity label is schema.source.entity, and the destination label again
            // puts the source schema in second place, as in the direct update.
            var sourceEntityLabel = String.Format("{0}.source.{1}", sourceEntity.Schema.Name, sourceEntity.Name);
            var destinationAttributeLabel = String.Format("{0}.{1}.{2}.{3}", destinationAttribute.EntityObject.Schema.Name, sourceEntity.Schema.Name, destinationAttribute.EntityObject.Name, destinationAttribute.Name);
            mappingRule.Description = EnumExtensions.GetName(MappingRule.MapDescription.Complex);
            // Update
            var destinationAttributeBestEffortLabel = String.Format("{0}.{1}.{2}", destinationAttribute.EntityObject.Schema.Name, destinationAttribute.EntityObject.Name, destinationAttribute.Name);
            // Uses the sub-rule's Text, so the description reads like "Apply <rule text> into
            // dw.Client.Mail. For G1 in Set1".
            var mappingRuleDescription = String.Format("Apply {0} into {1}. For {2} in {3}", subRule.Text,
                                        destinationAttributeBestEffortLabel, groupName, ruleSet.RuleSetName);
            return mm.UpdateMappingRule(ruleSet, mappingRule, destinationAttributeLabel, sourceEntityLabel,
                                        mappingRuleDescription,
                                        groupName,
                                        SessionCommon.UserName, subRule);           
        }
        /// <summary>
        /// Updates only when an id is given and GetRuleById finds a rule with it. A null id, or an
        /// id with no matching rule, creates a new direct rule instead.
        /// </summary>
        public MappingRuleUI CreateOrUpdateMapDirect(int? ruleId, string destinationAttributeLabel, string sourceAttributeLabel, string groupName, string ruleSetName)
        {
            // Create or update
            MappingRuleUI mapping;
            if (ruleId != null && GetRuleById((int)ruleId) != null)
            {
                // Update
                mapping = UpdateMapDirect((int)ruleId, destinationAttributeLabel, sourceAttributeLabel, groupName, ruleSetName);
            }
            else
            {
                mapping = CreateMapDirect(destinationAttributeLabel, sourceAttributeLabel, groupName, ruleSetName);
            }

            return mapping;
        }

        /// <summary>
        /// Takes the update path only when mappingRule is non-null, has a BaseRule and has an Id
        /// above zero. Otherwise it creates a new rule in ruleSet from the two attributes.
        /// </summary>
        public MappingRule CreateOrUpdateMapDirect(MappingRuleSet ruleSet, MappingRule mappingRule, LightAttribute destinationAttribute, LightAttribute sourceAttribute, string groupName)
        {
            // Create or update
            var mapping = mappingRule != null && mappingRule.BaseRule != null && mappingRule.Id > 0
                              ? UpdateMapDirect(ruleSet, mappingRule,  destinationAttribute, sourceAttribute, groupName)
                              : CreateMapDirect(ruleSet, sourceAttribute, destinationAttribute, groupName);

            return mapping;
        }

        /// <summary>
        /// Follows the same rule as the label-based CreateOrUpdateMapDirect: it updates only when
        /// the id exists in storage, and otherwise creates the rule.
        /// </summary>
        public MappingRuleUI CreateOrUpdateMapComplex(int? ruleId, string destinationAttributeLabel, RuleEntry subRule, string sourceEntityLabel, 
            string groupName, string ruleSetName)
        {
            // Create or update
            if (ruleId != null && GetRuleById((int)ruleId) != null)
            {
                // Update
                return UpdateMapComplex((int)ruleId, destinationAttributeLabel, subRule, sourceEntityLabel,
                                        groupName,
                                        ruleSetName);
            }
            
            // Create           
            return CreateMapComplex(destinationAttributeLabel, subRule, sourceEntityLabel, groupName, ruleSetName);
        }

        /// <summary>
        /// Uses the same update test as the object-based direct overload: a non-null rule with a
        /// BaseRule and a positive Id.
        /// </summary>
        public MappingRule CreateOrUpdateMapComplex(MappingRuleSet ruleSet, MappingRule mappingRule, LightEntity sourceEntity, LightAttribute destinationAttribute, RuleEntry subRule, string groupName)
        {
            // Create or update
            var mapping = mappingRule != null && mappingRule.BaseRule != null && mappingRule.Id > 0
                              ? UpdateMapComplex(ruleSet, mappingRule, destinationAttribute, subRule, sourceEntity, groupName)
                              : CreateMapComplex(ruleSet, subRule, destinationAttribute, sourceEntity, groupName);

            return mapping;
        }

        #region "Mapping Rule Groups"

        public List<TALLENEX.GalveVo.Framework.ContractModel.Mapping.MappingRuleGroup> GetMappingRuleGroups()
        {
            var mappingService = new MappingService();
            return mappingService.GetMappingRuleGroups().MappingRuleGroups;
        }

        /// <summary>
        /// Returns the new group's id from the reply. The request carries only the name, not the
        /// session user.
        /// </summary>
        public long AddMappingRuleGroup(string name)
        {
            var request = new AddMappingRuleGroupRequest {GroupName = name};
            var mappingService = new MappingService();
            return mappingService.AddMappingRuleGroup(request).GroupId;
        }

        #endregion 

        #region "Mapping Rule Sets"

        public List<MappingRuleSet> GetAllRuleSets()
        {
            var request = new GetAllRuleSetsRequest();
            return new MappingService().GetAllRuleSets(request).MappingRuleSets;
        }

        public MappingRuleSet GetRuleSetById(long ruleSetId)
        {
            var request = new GetRuleSetByIdRequest {RuleSetId = ruleSetId };
            return new MappingService().GetRuleSetById(request).MappingRuleSet;
        }

        /// <summary>
        /// The new set is tied to a source entity and a tag scope by id. It is returned as the
        /// service sends it back.
        /// </summary>
        public MappingRuleSet AddRuleSet(string mappingRuleSetName, long entityId, long tagId, bool isEnabled)
        {
            var request = new AddRuleSetRequest
                {
                    EntityId = entityId,
                    MappingRuleSetName = mappingRuleSetName,
                    TagId = tagId,
                    Enabled = isEnabled
                };

            return new MappingService().AddRuleSet(request).MappingRuleSet;
        }

        #endregion

        #region "Mapping Tree"

        /// <summary>
        /// Creates the helper on first call and returns the same instance on later calls.
        /// </summary>
        public VisualizationHelper GetVisualizationHelper()
        {
            if (_visualizationHelper == null)
            {
                _visualizationHelper = new VisualizationHelper();
            }

            return _visualizationHelper;
        }

        /// <summary>
        /// Reads entities straight from the given DDLService. Source entities come from the named
        /// source schema and destination entities from the logical model.
        /// </summary>
        public List<IdNameLabel> GetEntities(DDLService svc, string schemaName, bool isSource, bool showDisabled)
        {
            // A null service is logged as a system error, and the caller gets an empty list rather
            // than an exception.
            if (svc == null)
            {
                LoggingManager.LogGalveVoSystemError("ddlservice instance is null.",
                                                      new NullReferenceException());
                return new List<IdNameLabel>();
            }

            // With showDisabled true the condition always holds, so every entity is kept. With
            // false, only entities whose Enabled is true pass.
            IEnumerable<IdNameLabel> entities2 =
                (isSource ? svc.SourceSchemas[schemaName].Entities : svc.LDM.Entities)
                .Where(w => w.Enabled == !showDisabled || showDisabled)
                .Select(s => new IdNameLabel(s.EntityID, s.EntityName, s.EntityLabel));

            var entities = entities2.ToList();

            return entities;
        }

        /// <summary>
        /// Unlike the overload above, this takes no DDLService and hands the work to the shared
        /// VisualizationHelper.
        /// </summary>
        public List<IdNameLabel> GetEntities(string schemaName, bool isSource, bool showDisabled)
        {
            return GetVisualizationHelper().GetEntities(schemaName, isSource, showDisabled);
        }

        public List<IdNameLabel> GetSourceSchemas()
        {
            return GetVisualizationHelper().GetSourceSchemas();
        }

        public List<Tag> GetScopes(string entityName)
        {
            var tm = new TaggerRulesManager();
            // A "None" entry with TagId -1 always comes first, so the list offers a no-scope
            // choice even when the entity has no tags.
            var tags = new List<Tag> {new Tag {Label = "None", TagId = -1}};

            var response = tm.GetAllTagsByEntity(new GetAllTagsByEntityRequest
            {
                EntityName = entityName
            });

            tags.AddRange(response.Tags);
            return tags;
        }

        /// <summary>
        /// Opens its own connection and passes it open to AddMappingRuleToSet. The using block
        /// closes it afterwards.
        /// </summary>
        public void AddRuleToRuleSet(int ruleId, int ruleSetId)
        {
            using (var con = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                con.Open();
                // The callee takes the set id first and the rule id second, the reverse of this
                // method's parameter order.
                MappingRulesSet.AddMappingRuleToSet(ruleSetId, ruleId, con);
            }
        }

        /// <summary>
        /// Its parameter order is group then rule, which differs from AddRuleToRuleSet's rule then
        /// set.
        /// </summary>
        public void AddRuleToRuleGroup(int ruleGroupId, int ruleId)
        {
            TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRuleGroup.AddMappingRuleToGroup(ruleGroupId, ruleId);
        }

        /// <summary>
        /// Deletes each rule in the set by its MasterRuleId, then deletes the set itself. Any
        /// exception is logged and reported as false.
        /// </summary>
        public bool DeleteMappingSetById(int ruleSetId)
        {
            bool wasRuleDeletedSuccessful = true;
            try
            {
                var rules = GetRulesByRuleSetId( long.Parse(ruleSetId.ToString()));
                // After the first failed delete the loop keeps running but makes no more delete
                // calls, so later rules stay in place.
                foreach (var rule in rules)
                {
                    // stop deleting if any of the deletes fail
                    if (wasRuleDeletedSuccessful)
                    {
                        wasRuleDeletedSuccessful = DeleteMapById(rule.MasterRuleId);
                    }
                }

                // only delete the set if its rules were deleted successfully
                if (wasRuleDeletedSuccessful)
                {
                    var service = new MappingService();
                    wasRuleDeletedSuccessful = service.DeleteSet(ruleSetId);
                }

                return wasRuleDeletedSuccessful;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return false;
            }
        }

        /// <summary>
        /// Hands every field to the mapping service on the caller's connection. The caller owns
        /// that connection, so it must be open and disposed by the caller.
        /// </summary>
        public bool UpdateRuleSet(long ruleSetId, string name, long scopeId, long sourceEntityId, int sequence, bool isEnabled,
                                  SqlConnection connection)
        {
            var mappingService = new MappingService();
            return mappingService.UpdateRuleSet(ruleSetId, name, scopeId, sourceEntityId, sequence, isEnabled, connection);
        }

        /// <summary>
        /// Saves the set's current fields through MappingManager.UpdateRuleSet rather than through
        /// a MappingService instance, again on the caller's connection.
        /// </summary>
        public bool SaveRuleSet(MappingRuleSet ruleSet, SqlConnection connection)
        {
            return MappingManager.UpdateRuleSet(ruleSet.RuleSetId, ruleSet.RuleSetName, ruleSet.ScopeId, ruleSet.SourceEntityId, ruleSet.Sequence,
                ruleSet.Enabled, connection);
        }

        #endregion 

        #endregion
    }
}
