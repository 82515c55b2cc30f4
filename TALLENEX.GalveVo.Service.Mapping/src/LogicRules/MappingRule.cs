/*
 * Wraps a logic-engine LogicRule that maps source data onto a destination attribute, and keeps the
 * mapping's metadata as "Name=value" strings in the rule's InternalKeywords list. The constructors
 * and CreateFromLogicRule build the wrapper either from its parts or from a stored rule. When
 * built from a stored rule, they also look up the rule's set, group and scope tag over one SQL
 * connection. The sub-rule (RuleEntry) is held next to the base rule, and its RulesInSet is copied
 * into the base rule whenever it is assigned. ExecuteMap runs the mapping against an
 * ExecutionEngine and pairs the result with the destination attribute name. The static Disable and
 * GetRulesByRuleSetId methods go through one shared LogicEngineAdmin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Mapping.LogicRules
{
    public class MappingRule
    {
        private const string ProcessName = "Acquisition";
        private const string SubprocessName = "Feedmapping";
        private const string KeywordSeparator = "=";
        /// <summary>
        /// Created once for the type from the default connection string and shared by every static
        /// call below.
        /// </summary>
        private readonly static LogicEngineAdmin LogicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());

        private RuleEntry _complexRule;

        /// <summary>
        /// Each name becomes the prefix of one InternalKeywords entry, written as the GetName text,
        /// the separator, then the value.
        /// </summary>
        public enum Keywords
        {
            Description,
            DestinationAttributeName,
            SourceAttributeName,
            ComplexRuleEntryName,
            SourceEntityName,
        }

        /// <summary>
        /// Direct is 1 and Complex follows as 2; only Direct maps also store a SourceAttributeName
        /// keyword.
        /// </summary>
        public enum MapDescription
        {
            Direct = 1,
            Complex,
        }

        public LogicRule BaseRule { get; private set; }

        public int Id { get { return BaseRule.RuleId; } }
        public int VersionId { get { return BaseRule.RuleVersionId; } }

        public string Name { get { return BaseRule.Name; } }

        public string Label
        {
            get { return BaseRule.Label; }
            set { BaseRule.Label = value; }
        }

        public string Description
        {
            get { return GetKeyword(Keywords.Description); }
            set { SetKeyword(Keywords.Description, value); }
        }

        public string DestinationAttributeFourPartsName
        {
            get { return GetKeyword(Keywords.DestinationAttributeName); }
            set { SetKeyword(Keywords.DestinationAttributeName, value); }
        }

        /// <summary>
        /// Parses the stored Description text back into the enum. If the keyword is absent,
        /// GetKeyword yields "" and Enum.Parse throws, so this only works after Description has
        /// been set to a valid name.
        /// </summary>
        public MapDescription RuleMapIs
        {
            get { return GetMapKind(); }
        }
        /// <summary>
        /// Assigning copies the sub-rule's RulesInSet into BaseRule. With BaseRule still null
        /// (parameterless constructor), only the field is stored.
        /// </summary>
        public RuleEntry ComplexRule
        {
            get
            {
                return _complexRule;
            }
            set
            {
                _complexRule = value;
                if (BaseRule != null)
                {
                    BaseRule.RulesInSet.Clear();
                    BaseRule.RulesInSet = value.GetRulesInSet();
                }
            }
        }

        public string SourceEntityThreePartsName
        {
            get { return GetKeyword(Keywords.SourceEntityName); }
            set { SetKeyword(Keywords.SourceEntityName, value); }
        }
        public MappingRulesSet RuleSet {get; private set;}
        public MappingRuleGroup RuleGroup {get; set;}
        public Tag RuleScope { get; private set; }

        /// <summary>
        /// Leaves BaseRule null, so every keyword-backed property throws until BaseRule is
        /// assigned, as the export path of CreateFromLogicRule does in its initializer.
        /// </summary>
        public MappingRule() { }

        // Used for creating a new complex map
        public MappingRule(MapDescription mapDescription, string destinationAttributeName, RuleEntry subRule, string sourceEntityName, string groupName, string ruleSetName, string userId, string name, string label)
        {
            try
            {
                // Created under the Acquisition process and Feedmapping subprocess, which is the
                // same pair Disable(name) searches in.
                BaseRule = new LogicRule(name, ResultType.Logical, RuleType.Mapping, ProcessName)
                {
                    SubProcess = SubprocessName,
                    RulesInSet = subRule.GetRulesInSet(),
                    Label = label,
                };
                SetKeyword(Keywords.Description, mapDescription.GetName());
                SetKeyword(Keywords.DestinationAttributeName, destinationAttributeName);
                if (mapDescription == MapDescription.Direct)
                {
                    // A direct map takes its source attribute from the sub-rule's text.
                    SetKeyword(Keywords.SourceAttributeName, subRule.Text);
                }
                SetKeyword(Keywords.SourceEntityName, sourceEntityName);
                // By this point BaseRule exists, so the setter also replaces RulesInSet with the
                // sub-rule's set.
                ComplexRule = subRule;
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to create complex map with destination {0}, rule entry {1} and source entity {2}", destinationAttributeName, subRule.Text, sourceEntityName), e);
                throw;
            }
        }

        /// <summary>
        /// A null rule leaves every member unset without error. Otherwise the sub-rule is
        /// deserialized from the stored rule, the set and group are read on one shared connection,
        /// and any lookup failure is logged and rethrown.
        /// </summary>
        public MappingRule(LogicRule rule)
        {
            try
            {
                if (rule != null)
                {
                    BaseRule = rule;
                    var deserializer = new RuleDeserializingPackage(rule);
                    ComplexRule = new RuleEntry(deserializer);
                    using(SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                    {
                        RuleSet = GetRuleSet(rule.RuleId, conn);
                        RuleGroup = GetRuleGroup(rule.RuleId, conn);
                    }
                    // A scope tag is fetched only when the rule belongs to a set whose ScopeId is
                    // positive.
                    if (RuleSet != null && RuleSet.ScopeId > 0)
                    {
                        RuleScope = GetTag(RuleSet.ScopeId);
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to create a mapping rule from logic rule {0}", rule), e);
                throw;
            }
        }

        /// <summary>
        /// With FromExport true, the database-backed constructor is skipped and BaseRule is set
        /// directly. In both paths the given complexRule replaces any deserialized sub-rule. Unlike
        /// the constructor, lookup failures here fall back to empty objects instead of propagating.
        /// A null logicRule returns null.
        /// </summary>
        public static MappingRule CreateFromLogicRule(LogicRule logicRule, bool FromExport, RuleEntry complexRule)
        {
            MappingRule rule;
            try
            {
                if(logicRule != null)
                {
                    if(FromExport)
                        rule = new MappingRule { BaseRule = logicRule };
                    else
                        rule = new MappingRule(logicRule);
                    rule.ComplexRule = complexRule;
                    rule.BaseRule.RulesInSet = complexRule.GetRulesInSet();
                    using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                    {
                        try
                        { 
                            rule.RuleSet = GetRuleSet(logicRule.RuleId, conn); 
                        }
                        catch 
                        {
                            // A failed set lookup becomes an empty MappingRulesSet instead of an
                            // exception.
                            rule.RuleSet = new MappingRulesSet(); 
                        }
                        try
                        {
                            rule.RuleGroup = GetRuleGroup(logicRule.RuleId, conn);
                        }
                        catch
                        {
                            // A failed group lookup becomes a group that holds only the
                            // connection.
                            rule.RuleGroup = new MappingRuleGroup(conn);
                        }
                    }
                    if (rule.RuleSet != null && rule.RuleSet.ScopeId > 0)
                    {
                        // A failed tag lookup yields an empty Tag.
                        try { rule.RuleScope = GetTag(rule.RuleSet.ScopeId); }
                        catch { rule.RuleScope = new Tag(); }
                    }
                }
                else
                    rule = null;
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to create a mapping rule from logic rule {0}", logicRule), e);
                throw;
            }

            return rule;
        }

        /// <summary>
        /// A found set with both EntityId and ParentId at 0 is treated as no set and returned as
        /// null.
        /// </summary>
        private static MappingRulesSet GetRuleSet(long ruleId, SqlConnection connection)
        {
            MappingRulesSet rs = MappingRulesSet.FindRuleSetByRuleId(ruleId, connection);
            if (rs.EntityId == 0 && rs.ParentId == 0)
                return null;
            return rs;
        }

        private static MappingRuleGroup GetRuleGroup(long ruleId, SqlConnection connection)
        {
            MappingRuleGroup rg = MappingRuleGroup.FindRuleGroupByRuleId(ruleId, connection);
            // A group counts as missing when the finder returns null, its id is 0, or its name is
            // empty.
            if (rg == null || rg.RuleGroupId == 0 || string.IsNullOrEmpty(rg.RuleGroupName))
                return null;
            return rg;
        }

        /// <summary>
        /// Reads the tag through the tagger service and returns only the response's Tag.
        /// </summary>
        private static Tag GetTag(long tagId)
        {
            TaggerTagTypesManager tagManager = new TaggerTagTypesManager();
            var request = new GetTagByIdRequest();
            request.TagId = tagId;
            return tagManager.GetTagById(request).Tag;
        }

        private static bool CanDisable()
        {
            return true;
        }

        /// <summary>
        /// Deletes the rule by id through the shared admin. It returns true once deleted and false
        /// when CanDisable refuses; errors are logged and rethrown.
        /// </summary>
        public static bool Disable(int id, string userId)
        {
            try
            {
                if (CanDisable())
                {
                    LogicEngineAdmin.DeleteRule(id);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to disable rule id {0}", id), e);
                throw;
            }
        }

        public static bool Disable(string name, string userName)
        {
            try
            {
                // The lookup is limited to Acquisition/Feedmapping; a missing rule returns false
                // without deleting anything.
                var rule = LogicEngineAdmin.GetRule(name, ProcessName, SubprocessName);
                if (rule != null && CanDisable())
                {
                    LogicEngineAdmin.DeleteRule(rule.RuleId);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to disable rule named {0}", name), e);
                throw;
            }
        }

        public static List<MappingRule> GetRulesByRuleSetId(long ruleSetId)
        {
            try
            {
                var rules = LogicEngineAdmin.GetRulesByRuleSetId(ruleSetId);
                // Each rule goes through the full constructor, so every rule opens its own
                // connection and runs its own set, group and tag lookups.
                return rules.Select(rule => new MappingRule(rule)).ToList();
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to get list of mapping rules for rule set id {0}", ruleSetId), e);
                throw;
            }
        }

        public LogicRule AsLogicRule()
        {
            return BaseRule;
        }

        /// <summary>
        /// Removes the first entry that starts with the keyword's name, then appends the new
        /// "Name=value" text at the end of the list. For example, "Description=Direct" becomes
        /// "Description=Complex". Only the first match is removed, so any further duplicates
        /// remain.
        /// </summary>
        private void SetKeyword(Enum keyword, string value)
        {
            string keywordVal = FormatKeyword(keyword, value);
            string itemToDelete = string.Empty;

            foreach(string item in BaseRule.InternalKeywords)
            {
                if(item.IndexOf(keyword.GetName()) == 0)
                {
                    itemToDelete = item;
                    break;
                }
            }
            if(!string.IsNullOrEmpty(itemToDelete))
                BaseRule.InternalKeywords.Remove(itemToDelete);

            BaseRule.InternalKeywords.Add(keywordVal);
        }

        private static string FormatKeyword(Enum keyword, string value)
        {
            return string.Format("{0}{1}{2}", keyword.GetName(), KeywordSeparator, value);
        }

        private string GetKeyword(Enum keyword)
        {
            string search = keyword.GetName() + KeywordSeparator;
            // Takes the first entry that contains "Name=" anywhere, not only at the start; a
            // missing keyword is passed on as "".
            string name = BaseRule.InternalKeywords.Where(keywo => keywo.Contains(search)).FirstOrDefault();
            return ExtractKeywordValue(name ?? "");
        }
        private static string ExtractKeywordValue(string keyword)
        {
            // Drops everything up to and including the first "=", so "SourceEntityName=db.s.t"
            // gives "db.s.t" and later "=" signs in the value stay. With no "=", IndexOf gives -1,
            // nothing is removed and the whole string comes back; "" stays "".
            return keyword.Remove(0, keyword.IndexOf("=") + 1);
        }

        private MapDescription GetMapKind()
        {
            return (MapDescription)Enum.Parse(typeof(MapDescription), Description);
        }

        /// <summary>
        /// Removes the second dot-separated part. For example, "a.b.c.d" gives "a.c.d", "a.b" gives
        /// "a", and "a" stays "a".
        /// </summary>
        public static string DropSecondPart(string partedName)
        {
            string partedname;
            string[] name_parts = partedName.Split('.');
            partedname = name_parts[0];
            for (int i = 2; i <= name_parts.Length - 1; i++)
            {
                partedname = partedname + "." + name_parts[i];
            }
            return partedname;
        }
        public string SourceAttributeThreePartsName
        {
            get
            {
                return GetKeyword(Keywords.SourceAttributeName);
            }
            set
            {
                SetKeyword(Keywords.SourceAttributeName, value);
            }
        }

        /// <summary>
        /// Failures inside the try are logged and not rethrown, and the caller gets the attribute
        /// name paired with null. The name lookup sits before the try, so its errors still
        /// propagate.
        /// </summary>
        public KeyValuePair<string, string> ExecuteMap(ExecutionEngine logicEngine)
        {
            string attributeName = MetadataManager.GetAttributeNameFromFourPartsName(DestinationAttributeFourPartsName);
            var defaultKeyValuePair = new KeyValuePair<string, string>(attributeName, null);

            try
            {
                string value = string.Empty;
                // A sub-rule with no text means a plain copy: the source attribute's current value
                // is read directly from the engine.
                if (string.IsNullOrEmpty(ComplexRule.Text))
                {
                    value = logicEngine.GetAttributeValue(SourceAttributeThreePartsName).ToString();
                }
                else
                {
                    // Convert.ToString turns a null engine result into an empty string rather than
                    // throwing.
                    value = Convert.ToString(logicEngine.Execute(ComplexRule));
                }
                return new KeyValuePair<string, string>(attributeName, value);
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to execute complex map {0} from {1} to {2}", Name, SourceEntityThreePartsName, DestinationAttributeFourPartsName), e);
            }
            return defaultKeyValuePair;
        }
    }
}
