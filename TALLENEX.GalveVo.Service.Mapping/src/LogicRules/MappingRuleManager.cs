/*
 * Manages mapping rules kept by a LogicEngineAdmin. It builds MappingRule objects from dotted
 * label strings or from metadata objects, names and validates them, stores them, and turns stored
 * rules back into MappingRuleUI contract objects. Creation builds the rule in memory and then
 * calls Add, whose CanAdd check rejects a name already stored and a direct map onto a date
 * destination. Updates run the same checks through CanUpdate, which lets a rule keep its own name.
 * Listing filters the Acquisition/Feedmapping rules by destination and source. Analysis collects
 * the attribute and function names a rule uses, so the source attributes it needs can be picked
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using TALLENEX.TM.Framework.DDL;
using DTO = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using RuleEntry = TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;


namespace TALLENEX.GalveVo.Service.Mapping.LogicRules
{
    /// <summary>
    /// Holds no state besides the admin object, so one instance can serve both the label-based
    /// methods used by the UI and the object-based methods.
    /// </summary>
    public class MappingRuleManager
    {
        /// <summary>
        /// Passed with SubprocessName only to LogicEngineAdmin.GetRules, so GetRules lists only the
        /// rules filed under this process pair.
        /// </summary>
        private const String ProcessName = "Acquisition";
        private const String SubprocessName = "Feedmapping";
        /// <summary>
        /// Every read and write in this class goes through this admin; both constructors set it and
        /// nothing replaces it afterwards.
        /// </summary>
        private readonly LogicEngineAdmin _logicEngineAdmin;

        #region Constructors

        /// <summary>
        /// Lets a caller share an admin that already exists, for example one bound to another
        /// connection string.
        /// </summary>
        public MappingRuleManager(LogicEngineAdmin logicEngineAdmin)
        {
            _logicEngineAdmin = logicEngineAdmin;
        }

        /// <summary>
        /// Opens an admin on the default connection string that DDLService supplies.
        /// </summary>
        public MappingRuleManager()
        {
            _logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
        }

        #endregion

        #region Cration and adding

        /// <summary>
        /// This works with a MappingRule and not a LogicRule, as the MappingRule is a LogicRule with the description verified.
        /// 
        /// Validate the desription and add the rule to the repository
        /// Throw an exception if any problem.
        /// </summary>
        /// <param name="mappingRule"></param>
        public int Add(MappingRule mappingRule, String userId)
        {
            // Stays 0 only if CanAdd returned false, but CanAdd either returns true or throws, so
            // in practice the result is whatever AddRule returns.
            int results = 0;
            try
            {
                // A rule that fails the check never reaches AddRule. The same failure is logged
                // here and once more inside CanAdd before it propagates.
                if (CanAdd(mappingRule))
                {
                    results = _logicEngineAdmin.AddRule(mappingRule.BaseRule, userId);
                }
            }

            catch (Exception exception)
            {
                // The log names the rule and the exception is rethrown unchanged, so callers still
                // see the original error type and stack.
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to add rule {0}", mappingRule.Name), exception);

                throw;
            }
            return results;
        }

        /// <summary>
        /// Throws on any failed rule rather than returning false. The name lookup runs first, so a
        /// duplicate name is reported even when the date rule would also fail.
        /// </summary>
        private bool CanAdd(MappingRule mappingRule)
        {
            try
            {
                // Rule names must be unique across the repository. Generated names include source,
                // destination, group and rule set, so creating the same mapping twice in one group
                // and rule set fails here.
                if (_logicEngineAdmin.GetRuleByName(mappingRule.Name) != null)
                {
                    throw new Exception("A rule with the same name is already entered");
                }

                // The date check applies only to direct maps: a direct map copies the source value
                // as it is, while complex maps may hold date destinations.
                if ((mappingRule.RuleMapIs == MappingRule.MapDescription.Direct) && (MetadataManager.AttributeIsDate(mappingRule.DestinationAttributeFourPartsName)))
                { throw new Exception("A direct map can not be applied to a date destination attribute."); }

                // Returned only when both checks pass, which is why callers never see false from
                // this method.
                return true;
            }

            catch (Exception exception)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed check to add rule {0}", mappingRule.Name), exception);

                throw;
            }
        }

        #endregion

        #region Updating

        /// <summary>
        /// Returns true once UpdateRule finishes. Validation failures come back as exceptions,
        /// logged both here and in CanUpdate.
        /// </summary>
        public bool Update(MappingRule mappingRule, String userName)
        {
            try
            {
                // Only the BaseRule wrapped by the MappingRule is written, so every change must be
                // applied to the MappingRule before this call.
                if (CanUpdate(mappingRule))
                {
                    _logicEngineAdmin.UpdateRule(mappingRule.BaseRule, userName);
                    return true;
                }

            }

            catch (Exception exception)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to update rule {0}", mappingRule.Name), exception);

                throw;
            }
            // Reached only if CanUpdate returned false, which it never does as written.
            return false;
        }

        /// <summary>
        /// Mirrors CanAdd, except that a stored rule with the same name passes when it is this very
        /// rule.
        /// </summary>
        private bool CanUpdate(MappingRule mappingRule)
        {
            bool result;
            try
            {
                LogicRule testRule = _logicEngineAdmin.GetRuleByName(mappingRule.Name);  /*GetByName returns null if the name isn't in the database*/
                // Comparing RuleId with the mapping's Id lets a rule be saved under its unchanged
                // name. Example: rule 7 named N saves, while rule 8 renamed to N throws.
                if ((testRule != null) && (testRule.RuleId != mappingRule.Id))
                {
                    throw new Exception("Another rule with the same name is already entered.");
                }

                // The same direct-to-date restriction as CanAdd, checked again because an update
                // can change the destination attribute.
                if ((mappingRule.RuleMapIs == MappingRule.MapDescription.Direct) && (MetadataManager.AttributeIsDate(mappingRule.DestinationAttributeFourPartsName)))
                { throw new Exception("A direct map can not be applied to a date destination attribute."); }

                result = true;
            }

            catch (Exception exception)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed check to update rule {0}", mappingRule.Name), exception);
                throw;
            }

            return result;
        }

        #endregion Updating

        #region Creation and Adding on the known objects

        /// <param name="sourceAttributeLabel">May be null</param>
        public MappingRuleUI CreateMappingRule(MappingRule.MapDescription description,
                                        String sourceAttributeLabel, String destinationAttributeLabel,
                                        String sourceEntityLabel, String groupName, String ruleSetName, String userId, RuleEntry subRule)
        {
            // Create from the UI objects
            var destinationThreePartsAttributeLabel = String.Empty;
            // Set by the out overload. It is the source entity label with ".source" removed, for
            // example "Db.source.Table" becomes "Db.Table".
            string sourceEntityUILabel;
            var sourceThreePartsAttributeLabel = String.Empty;
            // This overload both builds and stores the rule, so a duplicate name or a
            // direct-to-date map throws before any contract object is built.
            MappingRule mappingRule = CreateMappingRule(description, sourceAttributeLabel, destinationAttributeLabel, sourceEntityLabel,
                                                        groupName, ruleSetName, userId, subRule, out destinationThreePartsAttributeLabel, out sourceEntityUILabel, out sourceThreePartsAttributeLabel);

            // Complex rules show no source attribute in the UI, so an empty label replaces the
            // computed one. For those rules only the source entity label is displayed.
            return CreateContractMappingRule(mappingRule, destinationThreePartsAttributeLabel, sourceEntityUILabel, description == MappingRule.MapDescription.Complex 
                                                                                                                        ? string.Empty 
                                                                                                                        : sourceThreePartsAttributeLabel);
        }

        /// <summary>
        /// The rule set supplies the rule set name used in the rule name. If
        /// CreateMappingRuleInMemory returns null because an argument was null, that null goes
        /// straight into Add.
        /// </summary>
        public MappingRule CreateMappingRule(MappingRuleSet ruleSet, MappingRule.MapDescription description, LightAttribute sourceAttribute, LightAttribute destinationAttribute,
                                            LightEntity sourceEntity, String groupName, String userId, RuleEntry subRule)
        {
            // Builds the MappingRule without touching storage. The next line stores it through
            // CanAdd and AddRule.
            var mappingRule = CreateMappingRuleInMemory(ruleSet, sourceAttribute, destinationAttribute, sourceEntity, description, subRule, groupName, userId);
            // The AddRule result is discarded; the caller gets the in-memory MappingRule, whose Id
            // is the GUID string made while building it.
            Add(mappingRule, userId);
            return mappingRule;
        }

        /// <summary>
        /// Gives the UI overload the display labels computed while building, so it need not split
        /// the labels again.
        /// </summary>
        public MappingRule CreateMappingRule(MappingRule.MapDescription description,
                                String sourceAttributeLabel, String destinationAttributeLabel,
                                String sourceEntityLabel, String groupName, String ruleSetName, String userId, RuleEntry subRule, out string destinationThreePartsAttributeLabel
                                , out string sourceEntityUILabel, out string sourceThreePartsAttributeLabel)
        {
            // All three out labels are filled before the rule is stored, so they are set even
            // though Add may throw afterwards.
            MappingRule mappingRule = CreateMappingRuleInMemory(destinationAttributeLabel, sourceEntityLabel, sourceAttributeLabel, description, subRule, out destinationThreePartsAttributeLabel,
                                                                groupName, ruleSetName, userId, out sourceEntityUILabel, out sourceThreePartsAttributeLabel);

            // Any validation or storage failure propagates from here, and the rule is returned
            // only after it was stored.
            Add(mappingRule, userId);

            return mappingRule; 
        }

        /// <summary>
        /// Dispatches to the appropriate method according to the complexity of the rule
        /// </summary>
        private MappingRule CreateMappingRuleInMemory(String destinationAttributeLabel, String sourceEntityLabel, String sourceAttributeLabel,
                                    MappingRule.MapDescription description,  RuleEntry subRule, out string destinationThreePartsAttributeLabel
                                    , String groupName, String ruleSetName, String userId, out string sourceEntityUILabel, out string sourceThreePartsAttributeLabel)
        {
            // Drops the second dotted part of the four-part label, for example "A.B.C.D" becomes
            // "A.C.D". The label needs at least four parts or indexing throws.
            destinationThreePartsAttributeLabel = GetAttributeThreePartsLabelForUI(destinationAttributeLabel);
            // Null or empty source entity labels yield an empty display label rather than
            // throwing.
            sourceEntityUILabel = String.IsNullOrEmpty(sourceEntityLabel) ? String.Empty : sourceEntityLabel.Replace(".source", "");
            // Complex rules take no source attribute label, so sourceAttributeLabel may be null
            // only for them. Any other kind must pass a label with four dotted parts.
            sourceThreePartsAttributeLabel = description == MappingRule.MapDescription.Complex ? String.Empty : GetAttributeThreePartsLabelForUI(sourceAttributeLabel);

            // The name is built from display labels. Complex rules use the sub-rule text, so
            // subRule must not be null when description is Complex.
            var ruleName = description == MappingRule.MapDescription.Complex
                               ? GetComplexName(subRule.Text, destinationThreePartsAttributeLabel, groupName, ruleSetName)
                               : GetDirectName(sourceThreePartsAttributeLabel, destinationThreePartsAttributeLabel, groupName, ruleSetName);

            // A new GUID string is passed to the MappingRule constructor together with the
            // generated name.
            var uniqueId = Guid.NewGuid().ToString();

            // The stored names come from the full labels through MetadataManager, not from the
            // display labels. The source attribute is used only in the rule name.
            return new MappingRule(description, 
                MetadataManager.GetAttributeFourPartsNameFromFourPartsLabel(destinationAttributeLabel),// four parts label
                subRule, 
                MetadataManager.GetEntityThreePartsNameFromThreePartsLabel(sourceEntityLabel),// three parts label
                groupName, ruleSetName, userId, uniqueId, ruleName);
        }

        /// <summary>
        /// The object-based counterpart of the label builder: it writes the dotted names itself
        /// instead of asking MetadataManager.
        /// </summary>
        private MappingRule CreateMappingRuleInMemory(MappingRuleSet ruleSet, LightAttribute sourceAttribute, LightAttribute destinationAttribute,
                                            LightEntity sourceEntity, MappingRule.MapDescription description, RuleEntry subRule, String groupName, String userId)
        {
            // A null rule set or destination is logged with a new NullReferenceException and
            // answered with null instead of throwing.
            if (ruleSet == null)
            {
                LoggingManager.LogGalveVoSystemError("ruleSet is null.", new NullReferenceException());
                return null;
            }
            // sourceEntity is not checked. It is read only when sourceAttribute is null, so at
            // least one of the two must be given.
            if (destinationAttribute == null)
            {
                LoggingManager.LogGalveVoSystemError("destinationAttribute is null.", new NullReferenceException());
                return null;
            }

            // The entity label puts the literal "source" between schema and entity name, for
            // example schema S and entity E give "S.source.E".
            var sourceEntityTwoPartsLabel = sourceAttribute != null
                                                ? string.Format("{0}.source.{1}", sourceAttribute.EntityObject.Schema.Name, sourceAttribute.EntityObject.Name)
                                                : string.Format("{0}.source.{1}", sourceEntity.Schema.Name, sourceEntity.Name);

            // The second part is the source schema, not the destination schema. Example:
            // destination attribute P of entity T in schema D, with source schema S, gives
            // "D.S.T.P".
            var destinationFourPartsLabel
                = string.Format("{0}.{1}.{2}.{3}", destinationAttribute.EntityObject.Schema.Name,
                        sourceAttribute != null ? sourceAttribute.EntityObject.Schema.Name : sourceEntity.Schema.Name,
                        destinationAttribute.EntityObject.Name, destinationAttribute.Name);

            // The same example gives "D.T.P", which matches what GetAttributeThreePartsLabelForUI
            // would return for "D.S.T.P".
            var destinationAttributeThreePartsLabel = string.Format("{0}.{1}.{2}", destinationAttribute.EntityObject.Schema.Name, destinationAttribute.EntityObject.Name, destinationAttribute.Name);

            // Empty when there is no source attribute, which is normal for complex rules built
            // from an entity only.
            var sourceAttributeThreePartsLabel = sourceAttribute != null
                                                     ? string.Format("{0}.{1}.{2}", sourceAttribute.EntityObject.Schema.Name, sourceAttribute.EntityObject.Name, sourceAttribute.Name)
                                                     : string.Empty;

            // Uses the same naming scheme as the label builder, so rules made either way share
            // names and collide in CanAdd.
            var ruleName = description == MappingRule.MapDescription.Complex
                               ? GetComplexName(subRule.Text, destinationAttributeThreePartsLabel, groupName, ruleSet.RuleSetName)
                               : GetDirectName(sourceAttributeThreePartsLabel, destinationAttributeThreePartsLabel, groupName, ruleSet.RuleSetName);

            var uniqueId = Guid.NewGuid().ToString();

            return new MappingRule(description, destinationFourPartsLabel, subRule, sourceEntityTwoPartsLabel, groupName, ruleSet.RuleSetName, userId, uniqueId, ruleName);
        }

        /// <summary>
        /// Used for both destination and source labels despite the parameter name. It does the same
        /// split as ChangeToThreeParts.
        /// </summary>
        private String GetAttributeThreePartsLabelForUI(String destinationAttributeLabel)
        {
            // Extra parts after the fourth are ignored, and fewer than four parts cause an
            // IndexOutOfRangeException.
            String[] parts = destinationAttributeLabel.Split('.');
            // Example: "Db.Sch.Tbl.Col" gives "Db.Tbl.Col".
            return String.Format("{0}.{1}.{2}", parts[0], parts[2], parts[3]);
        }

        /// <summary>
        /// Example: text X, destination D.T.P, group G and rule set R give "Apply X into D.T.P. For
        /// G in R".
        /// </summary>
        private static String GetComplexName(String complexRuleText, String destinationAttributeLabel, String groupName, String ruleSetName)
        {
            return String.Format("Apply {0} into {1}. For {2} in {3}", complexRuleText, destinationAttributeLabel, groupName, ruleSetName);
        }

        /// <summary>
        /// Unlike the complex name, this text ends with a period. Example: "Copy S.T.A to D.T.P.
        /// For G in R.".
        /// </summary>
        private static String GetDirectName(String sourceAttributeLabel, String destinationAttributeLabel, String groupName, String ruleSetName)
        {
            return String.Format("Copy {0} to {1}. For {2} in {3}.", sourceAttributeLabel, destinationAttributeLabel, groupName, ruleSetName);
        }

        #endregion

        /// <summary>
        /// Takes display labels already computed by the caller. Both branches read map.ComplexRule,
        /// so the rule must carry a sub-rule entry.
        /// </summary>
        public MappingRuleUI CreateContractMappingRule(MappingRule map, string destinationAttributeLabel, String sourceEntityLabel, String sourceAttributeLabel)
        {
            // "None" is shown when the rule has no group or scope.
            String groupName = "None";
            String scopeName = "None";

            if (map.RuleGroup != null)
            {
                groupName = map.RuleGroup.RuleGroupName;
            }
            if (map.RuleScope != null)
            {
                scopeName = map.RuleScope.Label;
            }

            MappingRuleUI contractMappingRule;
            // Every kind other than Direct is shown by its source entity; Direct is shown by its
            // source attribute.
            if (map.RuleMapIs != MappingRule.MapDescription.Direct)
            {
                // The trailing dot and space follow the entity label in the UI source field.
                contractMappingRule = new MappingRuleUI(map.Id, map.VersionId, destinationAttributeLabel, sourceEntityLabel + ". ", // add a dot and a space
                    map.Label, map.Name, map.Description, map.ComplexRule.Text, map.ComplexRule.RuleId,
                    scopeName, groupName);
            }
            else
            {
                // For direct maps sourceAttributeLabel is passed as it is, with no suffix.
                contractMappingRule = new MappingRuleUI(map.Id, map.VersionId, destinationAttributeLabel, sourceAttributeLabel,
                    map.Label, map.Name, map.Description, map.ComplexRule.Text, map.ComplexRule.RuleId,
                    scopeName, groupName);
            }
            return contractMappingRule;
        }

        #region Update on the the basis of the UI objs

        /// <param name="ruleId">id of the rule to be updated</param>
        public MappingRuleUI UpdateMappingRule(MappingRule.MapDescription description, Int32 ruleId, String sourceAttributeLabel, String destinationAttributeLabel,
                                        String sourceEntityLabel, String groupName, String ruleSetName, String userId, RuleEntry subRule)
        {
            // Same display labels as in creation. A complex rule needs no source attribute label,
            // but every other kind needs a four-part one.
            var destinationThreePartsAttributeLabel = GetAttributeThreePartsLabelForUI(destinationAttributeLabel); // remove the database name
            var sourceEntityUILabel = String.IsNullOrEmpty(sourceEntityLabel) ? String.Empty : sourceEntityLabel.Replace(".source", "");
            var sourceThreePartsAttributeLabel = description == MappingRule.MapDescription.Complex ? String.Empty : GetAttributeThreePartsLabelForUI(sourceAttributeLabel);

            // Starts from the stored rule, so fields not set below keep their stored values. The
            // name is not rebuilt, so CanUpdate checks the existing name.
            var mappingRule = new MappingRule(_logicEngineAdmin.GetRuleByMasterId(ruleId));

            //create four part source and destination labels
            string destinationFourPartsLabel = MetadataManager.GetAttributeFourPartsNameFromFourPartsLabel(destinationAttributeLabel);

            // use .source for backward compatibility with Classification
            string sourceEntityThreePartsLabel = MetadataManager.GetEntityThreePartsNameFromThreePartsLabel(sourceEntityLabel);

            // Update the rule in memory
            if (mappingRule.DestinationAttributeFourPartsName != destinationFourPartsLabel)
            {
                // The stored four-part destination name is replaced only when it differs from the
                // label passed in.
                mappingRule.DestinationAttributeFourPartsName = destinationFourPartsLabel;
            }
            if (subRule != null)
            {
                // A null subRule keeps the stored sub-rule, so a caller cannot clear it through
                // this method.
                mappingRule.ComplexRule = subRule;
            }
            if (mappingRule.SourceEntityThreePartsName != sourceEntityThreePartsLabel)
            {
                // Stores the entity name from MetadataManager; the ".source" form is kept, as the
                // earlier comment notes.
                mappingRule.SourceEntityThreePartsName = sourceEntityThreePartsLabel;
            }

            // Update the database
            Update(mappingRule, userId);

            // return the contract object
            return CreateContractMappingRule(mappingRule, destinationThreePartsAttributeLabel, sourceEntityUILabel, sourceThreePartsAttributeLabel);
        }

        /// <summary>
        /// SubRule is currently either null or complex - will need change if direct is set 
        /// </summary>
        /// <param name="ruleLabel">currently given as submitted and stored in MappingRule but should be modeled as destinationAttribute.destinationEntity.destinationDB + " in " + groupName + " for " + RuleSetName</param>
        public MappingRule UpdateMappingRule(MappingRuleSet ruleSet, MappingRule mappingRule, 
                                                String destinationAttributeFourPartsName, String sourceEntityThreePartsName, String ruleLabel, String groupName, String userId, RuleEntry subRule)
        {
            // A null rule or rule set is logged and answered with null, and nothing is stored.
            if (mappingRule == null)
            {
                LoggingManager.LogGalveVoSystemError("mappingRule is null.", new NullReferenceException());
                return null;
            }
            if (ruleSet == null)
            {
                LoggingManager.LogGalveVoSystemError("ruleSet is null.", new NullReferenceException());
                return null;
            }

            // Unlike the label-based update, destination, source and label are always overwritten,
            // even with null values.
            mappingRule.DestinationAttributeFourPartsName = destinationAttributeFourPartsName;
            // As in the other update, a null subRule leaves the existing one in place.
            if (subRule != null)
            {
                mappingRule.ComplexRule = subRule;
            }
            mappingRule.SourceEntityThreePartsName = sourceEntityThreePartsName;
            // The label is stored exactly as the caller gives it. The rule's Name is left as it
            // was.
            mappingRule.Label = ruleLabel;

            // Throws if another rule already has this rule's name or a direct map now targets a
            // date attribute, and nothing is saved then.
            Update(mappingRule, userId);

            return mappingRule;
        }

        #endregion

        /// <summary>
        /// Gets a logic rule from the DB and converts it into a MappingRuleUI
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MappingRuleUI GetMappingRuleById(Int32 id)
        {
            // Looks the rule up by master id. Unlike the create and update paths, the labels are
            // then rebuilt from the stored names.
            var rule = new MappingRule(_logicEngineAdmin.GetRuleByMasterId(id));
            // Creates a new DDLService for the metadata lookups in the static overload.
            return CreateContractMappingRule(rule, new DDLService());
        }

        /// <summary>
        /// Static because it uses only the DDLService and MetadataManager, never the admin held by
        /// this class.
        /// </summary>
        private static MappingRuleUI CreateContractMappingRule(MappingRule map, DDLService ddlService)
        {
            String groupName = "None";
            String scopeName = "None";

            if (map.RuleGroup != null)
            {
                groupName = map.RuleGroup.RuleGroupName;
            }
            if (map.RuleScope != null)
            {
                scopeName = map.RuleScope.Label;
            }

            MappingRuleUI contractMappingRule;

            // Turns the stored destination name back into a three-part display label through the
            // DDLService metadata.
            string destinationLabel = MetadataManager.GetAttributeThreePartsLabelFromFourPartsName(map.DestinationAttributeFourPartsName, ddlService);
            // Uses the same split as the public overload: Direct shows a source attribute, and
            // every other kind shows the source entity.
            if (map.RuleMapIs == MappingRule.MapDescription.Direct)
            {
                // The stored source attribute name goes through the same MetadataManager
                // conversion as the destination.
                string sourceLabel = MetadataManager.GetAttributeThreePartsLabelFromFourPartsName(map.SourceAttributeThreePartsName, ddlService);
                contractMappingRule = new MappingRuleUI(map.Id, map.VersionId, destinationLabel, sourceLabel,
                    map.Label, map.Name, map.Description, map.ComplexRule.Text, map.ComplexRule.RuleId,
                    scopeName, groupName);
            }
            else
            {
                // Appends a dot and a space, as the label-based overload does, so both paths show
                // entity sources the same way.
                string sourceLabel = MetadataManager.GetEntityTwoPartsLabelFromThreePartsName(map.SourceEntityThreePartsName, ddlService) + ". "; // add a dot and a space
                contractMappingRule = new MappingRuleUI(map.Id, map.VersionId, destinationLabel, sourceLabel,
                    map.Label, map.Name, map.Description, map.ComplexRule.Text, map.ComplexRule.RuleId,
                    scopeName, groupName);
            }
            return contractMappingRule;
        }

        #region Presentation methods

        /// <summary>
        /// Converts a list of LogicEngine => MappingRule
        /// </summary>
        public List<MappingRule> GetRules(List<String> destinationList, List<String> sourceList, bool showUnmapedDestinationAttributes, bool showUnmapedSourceAttributes, bool exactMatch)
        {
            List<MappingRule> results;
            try
            {
                // Reads every rule filed under Acquisition/Feedmapping. The filtering is done here
                // in memory, not by the admin.
                var logicRules = _logicEngineAdmin.GetRules(ProcessName, SubprocessName);

                // Rules of any other RuleType are skipped before the destination and source filter
                // wraps them in a MappingRule.
                results = logicRules.Where(rule => rule.RuleType == RuleType.Mapping && RuleHasDestinationAndSource(rule, destinationList, sourceList, exactMatch))
                            .Select(rule => new MappingRule(rule)).ToList();
            }

            catch (Exception exception)
            {
                // Both lists are joined by ToCsv. An empty list gives null, which string.Format
                // shows as empty text.
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to get list of mapping rules for destinations {0} and sources {1}"
                                                                                                                        , ToCsv(destinationList), ToCsv(sourceList)), exception);
                throw;
            }

            return results;
        }

        /// <summary>
        /// Check if the rule (which is a logic rule) fiflters as required
        /// </summary>
        private static bool RuleHasDestinationAndSource(LogicRule rule, List<String> destinationList, List<String> sourceList, bool exactMatch)
        {
            // The destination filter runs first. The source filter is checked only when the
            // destination filter passes.
            bool results;
            try
            {
                var mapping = new MappingRule(rule);

                // A null or empty destination list means any destination matches. Otherwise the
                // reduced destination name goes to ContainsAny with the exactMatch flag.
                results = (destinationList == null || destinationList.Count == 0 || StringExtensions.ContainsAny(MappingRule.DropSecondPart(mapping.DestinationAttributeFourPartsName), destinationList, exactMatch));

                if (results)
                {
                    // no source filter
                    bool isSourceAny = (sourceList == null || sourceList.Count == 0);

                    // Direct maps may also match on their source entity; other kinds are checked
                    // against the source entity only.
                    if (mapping.RuleMapIs == MappingRule.MapDescription.Direct)
                    {
                        // The sub-rule text is matched when it is not empty; otherwise the stored
                        // source attribute name is used.
                        results = (isSourceAny || StringExtensions.ContainsAny(MappingRule.DropSecondPart(String.IsNullOrEmpty(mapping.ComplexRule.Text) ? mapping.SourceAttributeThreePartsName : mapping.ComplexRule.Text), sourceList, exactMatch));
                        // A direct map whose attribute does not match still passes if its source
                        // entity matches the list.
                        if (!results)
                        {
                            // check the entity also
                            results = (isSourceAny || StringExtensions.ContainsAny(MappingRule.DropSecondPart(mapping.SourceEntityThreePartsName), sourceList, exactMatch));
                        }
                    }
                    else
                    {
                        // With no source list this is true, so such rules depend only on the
                        // destination filter.
                        results = (isSourceAny || StringExtensions.ContainsAny(MappingRule.DropSecondPart(mapping.SourceEntityThreePartsName), sourceList, exactMatch));
                    }
                }
            }

            catch (Exception exception)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to check if rule {0} as destination {1} and source {2}"
                                                                                , rule.Name, ToCsv(destinationList), ToCsv(sourceList)), exception);
                throw;
            }
            return results;
        }

        /// <summary>
        /// Joins items with ", ", for example ["a","b"] gives "a, b". An empty list returns null,
        /// not an empty string.
        /// </summary>
        private static string ToCsv(List<String> list)
        {
            string ret = null;
            for (int i = 0; i < list.Count; i++)
            {
                if (i == 0)
                {
                    ret = list[i];
                }
                else
                {
                    ret = ret + ", " + list[i];
                }
            }
            return ret;
        }

        #endregion

        #region Analysis
        /// <summary>
        /// The caller supplies the DDLService used in the metadata lookups. Both result lists start
        /// empty, and duplicates are removed only at the end.
        /// </summary>
        public RuleContents Analyse(MappingRule mappingRule, DDLService ddlService)
        {
            var results = new RuleContents { FunctionNames = new List<string>(), AttributeNames = new List<string>() };
            // Without a sub-rule entry, the stored source attribute name is the only dependency
            // reported.
            if (mappingRule.ComplexRule == null)
            {
                results.AttributeNames.Add(mappingRule.SourceAttributeThreePartsName);
                return results;
            }

            // A null Text does not count as empty here and falls through to the non-empty branch.
            if (mappingRule.ComplexRule.Text == String.Empty)
            {
                // An entry of Rule type with empty text still reports the source attribute. Other
                // types with empty text report nothing.
                if (mappingRule.ComplexRule.Type == ParameterType.Rule)
                {
                    results.AttributeNames.Add(mappingRule.SourceAttributeThreePartsName);
                }
            }
            else
            {
                if (mappingRule.ComplexRule.Type == ParameterType.Rule)
                {
                    // The sub-rule is looked up by name first and by RuleId only when the name
                    // finds nothing.
                    var subRule = _logicEngineAdmin.GetRuleByName(mappingRule.ComplexRule.Text) ?? _logicEngineAdmin.GetRuleByMasterId(mappingRule.ComplexRule.RuleId);
                    // Collects the names used in the referenced sub-rule's own definition.
                    var rule = LogicRuleAnalyser.Analyse(_logicEngineAdmin, subRule, ddlService);
                    results.AttributeNames.AddRange(rule.AttributeNames);
                    results.FunctionNames.AddRange(rule.FunctionNames);

                    // Adds the names from the entry's own parameters, which the referenced rule
                    // alone would not show.
                    var params_ = mappingRule.ComplexRule.Analyse(_logicEngineAdmin, ddlService);
                    results.AttributeNames.AddRange(params_.AttributeNames);
                    results.FunctionNames.AddRange(params_.FunctionNames);
                }
                // A direct map's entry references the source attribute: its text is the attribute's four-part name.
                if (mappingRule.ComplexRule.Type == ParameterType.Attribute)
                {
                    results.AttributeNames.Add(mappingRule.ComplexRule.Text);
                }
            }
            // Returns a new RuleContents with duplicate attribute and function names removed.
            return new RuleContents { AttributeNames = results.AttributeNames.Distinct().ToList(), FunctionNames = results.FunctionNames.Distinct().ToList() };
        }

        /// <summary>
        /// Wraps the stored rule found by master id, with no label conversion.
        /// </summary>
        public MappingRule GetMappingRule(Int32 mappingRuleId)
        {
            return new MappingRule(_logicEngineAdmin.GetRuleByMasterId(mappingRuleId));
        }

        /// <summary>
        /// Determines which attributes are required from the InvestE file to map to the FDS target.
        /// </summary>
        /// <param name="mappingRule">A mapping rule from InvestE to target table</param>
        /// <param name="sourceEntity">The source InvestE entity database</param>
        /// <returns>The list of InvestE attributes required by all mapping rules submitted</returns>
        public List<Attribute> DetermineRequiredAttributes(MappingRule mappingRule, Entity sourceEntity, DDLService ddlService)
        {
            // The analysed names may point at several entities; only those of sourceEntity are
            // kept below.
            RuleContents contents = Analyse(mappingRule, ddlService);
            List<string> attributeNames = new List<string>();
            // Each analysed name loses its second part. Every name must have at least four dotted
            // parts here, or ChangeToThreeParts throws.
            attributeNames = contents.AttributeNames.Select(a => ChangeToThreeParts(a)).ToList();
            return GetEntityAttributes(sourceEntity, attributeNames);
        }

        /// <summary>
        /// Returns all attributes from the supplied entity which are present in the supplied names.
        /// </summary>
        /// <param name="entity">The entity to search within.</param>
        /// <param name="attributeNames">Names of attributes within the entity to include in the results.</param>
        /// <returns>All attributes from the supplied entity which are present in the supplied names.</returns>
        private List<Attribute> GetEntityAttributes(Entity entity, List<string> attributeNames)
        {
            // Attributes are added in the order of attributeNames.
            var entityAttributes = new List<Attribute>();
            Attribute attributeToAdd;
            foreach (String attributeName in attributeNames)
            {
                // Names are expected as schema.entity.attribute after ChangeToThreeParts, so part
                // 1 is the entity and part 2 the attribute.
                String[] attributeNameParts = attributeName.Split('.');
                // Names of other entities are skipped. Example: "S.T.P" matches only when
                // EntityName is T.
                if (entity.EntityName == attributeNameParts[1])
                {
                    // Names with no matching attribute in the entity are skipped rather than
                    // reported.
                    attributeToAdd = entity.Attributes.FirstOrDefault(a => a.Name == attributeNameParts[2]);
                    if (attributeToAdd != null)
                    {
                        entityAttributes.Add(attributeToAdd);
                    }
                }
            }
            // The key is added only when at least one attribute was found, so an unrelated rule
            // returns an empty list.
            if (entityAttributes.Count > 0)
            {
                // Only the first primary-key attribute is appended, even if it was already
                // selected. The entity must have a primary key.
                entityAttributes.Add(entity.PrimaryKeyAttributes[0]);
            }
            return entityAttributes;
        }

        /// <summary>
        /// Same split as GetAttributeThreePartsLabelForUI: the second dotted part is dropped.
        /// </summary>
        private string ChangeToThreeParts(string attributeName)
        {
            // Example: "D.S.T.P" gives "D.T.P". Fewer than four parts throws
            // IndexOutOfRangeException.
            String[] parts = attributeName.Split('.');
            return String.Format("{0}.{1}.{2}", parts[0], parts[2], parts[3]);
        }
        #endregion
    }
}
