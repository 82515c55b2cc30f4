/*
 * Serves mapping rules, rule groups and rule sets to callers as contract objects. Most methods
 * hand the work to the static MappingManager, or to a MappingRuleManager created per call, and
 * then copy the results into contract types. DDLService supplies entity metadata, both when rules
 * are converted and when entity-level entries are added to the rule-set list. The class holds no
 * fields, so calls share no state. DeleteMappingExceptions goes straight to SQL and removes work
 * items before the exception entries that their subquery reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using TALLENEX.GalveVo.Framework.RuleSet;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.Mapping
{
    public class MappingService : IMappingService
    {
        public GetRulesResponse GetRulesList(GetRulesRequest request)
        {
            GetRulesResponse response = new GetRulesResponse();

            // This is passed as the last argument of GetRules and is fixed at false, so callers
            // cannot change it through the request.
            bool onlyShowRoot = false;
            MappingRuleManager mappingRuleManager = new MappingRuleManager();
            List<MappingRule> rules = mappingRuleManager.GetRules(request.DestinationList, request.SourceList, request.ShowUnmappedDestinationAttributes, request.ShowUnmappedSourceAttributes, onlyShowRoot);
            // One DDLService instance is reused for every rule conversion in the loop below.
            DDLService ddlService = new DDLService();

            response.Rules = new List<MappingRuleUI>();
            foreach (var entity in rules)
            {
                try
                {
                    // A rule whose conversion throws is dropped without notice, so the response
                    // can hold fewer rules than GetRules returned.
                    response.Rules.Add(MappingManager.CreateContractMappingRule(entity, ddlService));
                }
                catch
                {
                }
            }

            return response;
        }

        public GetRulesByRuleSetResponse GetRulesByRuleSet(GetRulesByRuleSetRequest request)
        {

            GetRulesByRuleSetResponse response = new GetRulesByRuleSetResponse();

            List<MappingRule> rules = MappingManager.GetRulesByRuleSetId(request.RuleSetId);

            DDLService ddlService = new DDLService();

            // Unlike GetRulesList, this has no try, so one failing conversion makes the whole call
            // throw.
            response.Rules = rules.Select(rule => MappingManager.CreateContractMappingRule(rule, ddlService)).ToList<MappingRuleUI>();

            return response;

        }

        public DeleteMapResponse DeleteMap(DeleteMapRequest request)
        {
            DeleteMapResponse response = new DeleteMapResponse();

            // A RuleId of 0 means no id was given, so the rule is deleted by RuleName instead. For
            // example, RuleId 0 with RuleName "A" deletes by name, while RuleId 12 ignores the
            // name.
            if (request.RuleId == 0)
                response.Succeeded = MappingManager.DeleteMapByName(request.RuleName, request.UserId);
            else
                response.Succeeded = MappingManager.DeleteMapById(request.RuleId, request.UserId);

            return response;
        }

        public bool DeleteSet(int setId)
        {
            // Returns the manager's result directly, with no response wrapper.
            return MappingManager.DeleteSetById(setId);
        }

        public GetMappingRuleGroupsResponse GetMappingRuleGroups()
        {
            GetMappingRuleGroupsResponse response = new GetMappingRuleGroupsResponse();

            // Two MappingRuleGroup types are in scope, one from LogicRules and one from the
            // contract model, so both are written with full names.
            List<TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRuleGroup> ruleGroups = MappingManager.GetMappingRuleGroups();
            response.MappingRuleGroups = new List<TALLENEX.GalveVo.Framework.ContractModel.Mapping.MappingRuleGroup>();

            foreach (var ruleGroup in ruleGroups)
            {
                response.MappingRuleGroups.Add(new TALLENEX.GalveVo.Framework.ContractModel.Mapping.MappingRuleGroup
                    {
                        Id = ruleGroup.RuleGroupId,
                        Name = ruleGroup.RuleGroupName
                    });
            }

            return response;
        }

        public AddMappingRuleGroupResponse AddMappingRuleGroup(AddMappingRuleGroupRequest reqest)
        {
            AddMappingRuleGroupResponse response = new AddMappingRuleGroupResponse();
            // The id that the manager returns for the new group is passed back unchanged as
            // GroupId.
            long groupId = MappingManager.AddMappingRuleGroup(reqest.GroupName);
            response.GroupId = groupId;

            return response;
        }

        public GetAllRuleSetsResponse GetAllRuleSets(GetAllRuleSetsRequest request)
        {
            GetAllRuleSetsResponse response = new GetAllRuleSetsResponse();
            response.MappingRuleSets = new List<MappingRuleSet>();

            List<MappingRulesSet> rulesSets = MappingManager.GetAllRuleSets();
            foreach (MappingRulesSet mappingSet in rulesSets)
            {
                // ParentId is the source entity id, which links each set to the entity entry with
                // that id added below. A disabled set's label gets five spaces and "(disabled)"
                // appended, so "Orders" becomes "Orders     (disabled)".
                response.MappingRuleSets.Add(new MappingRuleSet()
                    {
                        ParentId = mappingSet.SourceEntityId,
                        RuleSetName = mappingSet.RuleSetName,
                        RuleSetLabel = (mappingSet.Enabled ? mappingSet.RuleSetName : mappingSet.RuleSetName + "     (disabled)"),
                        RuleSetId = mappingSet.RulesetId,
                        Sequence = mappingSet.Sequence,
                        SourceEntityId = mappingSet.SourceEntityId,
                        ScopeId = mappingSet.ScopeId,
                        Enabled = mappingSet.Enabled
                    });
            }

            // These are the distinct source entity ids of the sets above. For example, sets on
            // entities 7, 7 and 9 give [7, 9].
            List<long> notInSetIds = response.MappingRuleSets.Select(m => m.SourceEntityId).Distinct().ToList();

            // With no rule sets, no DDLService is created and the response holds an empty list.
            if (notInSetIds.Count > 0)
            {
                DDLService ddlService = new DDLService();
                foreach (long id in notInSetIds)
                {
                    TALLENEX.TM.Framework.DDL.Entity ddlEntity = ddlService.Get<TALLENEX.TM.Framework.DDL.Entity>(id);
                    // An entity that cannot be found is skipped, so sets may refer to an entity id
                    // that has no entry of its own.
                    if (ddlEntity != null)
                    {
                        // The entity entry uses the entity id as RuleSetId and Sequence -1.
                        // ParentId and ScopeId are left at their defaults.
                        response.MappingRuleSets.Add(new MappingRuleSet()
                            {
                                RuleSetName = ddlEntity.EntityLabel,
                                RuleSetLabel = ddlEntity.Schema.Label + "." + ddlEntity.EntityLabel,
                                RuleSetId = id,
                                Sequence = -1,
                                SourceEntityId = id
                            });
                    }
                }
            }
            return response;
        }

        public GetRuleSetByIdResponse GetRuleSetById(GetRuleSetByIdRequest request)
        {
            GetRuleSetByIdResponse response = new GetRuleSetByIdResponse()
            {
                MappingRuleSet = null
            };

            try
            {
                List<MappingRulesSet> mappingRulesSets = MappingManager.GetAllRuleSets();
                // All sets are loaded and then filtered in memory. If no set matches,
                // FirstOrDefault leaves MappingRuleSet null while Succeeded is still set to true.
                response.MappingRuleSet = mappingRulesSets.Where(w => w.RulesetId == request.RuleSetId).Select(s => new MappingRuleSet()
                {
                    ParentId = s.SourceEntityId,
                    RuleSetName = s.RuleSetName,
                    RuleSetLabel = (s.Enabled ? s.RuleSetName : s.RuleSetName + "     (disabled)"),
                    RuleSetId = s.RulesetId,
                    Sequence = s.Sequence,
                    SourceEntityId = s.SourceEntityId,
                    ScopeId = s.ScopeId,
                    Enabled = s.Enabled
                }).FirstOrDefault();

                response.Succeeded = true;

            }
            catch (Exception)
            {
                response.Succeeded = false;
                // The exception is rethrown, so the caller receives the exception and not this
                // response.
                throw;
            }

            return response;
        }

        public AddRuleSetResponse AddRuleSet(AddRuleSetRequest request)
        {
            AddRuleSetResponse response = new AddRuleSetResponse();
            MappingRulesSet mappingSet = MappingManager.AddRuleSet(request.MappingRuleSetName, request.EntityId, request.TagId, request.Enabled);

            // A null result from AddRuleSet leaves MappingRuleSet null, and the response carries
            // no other signal.
            if (mappingSet != null)
            {
                response.MappingRuleSet = new MappingRuleSet()
                {
                    ParentId = mappingSet.SourceEntityId,
                    RuleSetName = mappingSet.RuleSetName,
                    RuleSetLabel = (mappingSet.Enabled ? mappingSet.RuleSetName : mappingSet.RuleSetName + "     (disabled)"),
                    RuleSetId = mappingSet.RulesetId,
                    Sequence = mappingSet.Sequence,
                    SourceEntityId = mappingSet.SourceEntityId,
                    ScopeId = mappingSet.ScopeId,
                    Enabled = mappingSet.Enabled
                };
            }
            return response;
        }

        public bool UpdateRuleSet(long ruleSetId, string name, long scopeId, long sourceEntityId, int sequence, bool isEnabled, SqlConnection connection)
        {
            // The connection comes from the caller and is only passed through. This method neither
            // opens nor disposes it.
            return MappingManager.UpdateRuleSet(ruleSetId, name, scopeId, sourceEntityId, sequence, isEnabled, connection);
        }

        public void DeleteMappingExceptions(long sourceEntityId)
        {
            // A new connection built from the default connection string is opened and disposed on
            // each call.
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                // Work items are deleted first because their subquery reads the exception_entry
                // rows that the second statement removes. In the other order, no ids would match
                // and the work items would remain. Both statements run in one batch with no
                // explicit transaction.
                using (SqlCommand command = new SqlCommand(@"
                        DELETE FROM adm.workitem WHERE activity_id = @activityId AND object_id IN 
                            (SELECT exception_entry_id FROM adm.exception_entry WHERE activity_id = @activityId AND source_entity_id = @sourceEntityId);
            
                        DELETE FROM adm.exception_entry WHERE activity_id = @activityId AND source_entity_id = @sourceEntityId",connection))
                {
                    // The mapping activity id limits both deletes to mapping rows for this source
                    // entity.
                    command.Parameters.Add("@activityId", System.Data.SqlDbType.Int).Value = ActivityType.Mapping;
                    command.Parameters.Add("@sourceEntityId", System.Data.SqlDbType.BigInt).Value = sourceEntityId;
                    connection.Open();
                    // The affected row count is ignored, so deleting nothing is not reported.
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
