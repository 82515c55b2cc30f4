/*
 * Flattens a mapping rule for display. The MappingRuleUI constructor splits dotted source and
 * destination labels into schema, entity and attribute parts and turns the rule type into a
 * display label, and GetRulesResponse returns a list of these objects. DeleteMapRequest identifies
 * the rule to remove by both name and id. Only properties marked DataMember are part of the
 * serialized contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class MappingRuleUI
    {
        [DataMember]
        public int MasterRuleId { get; set; }

        [DataMember]
        public int VersionId { get; set; }

        [DataMember]
        public string SourceSchemaLabel { get; set; }

        [DataMember]
        public string SourceEntityLabel { get; set; }

        [DataMember]
        public string SourceAttributeLabel { get; set; }

        [DataMember]
        public string SourceAttributeGroup { get; set; }

        [DataMember]
        public string RuleType { get; set; }

        [DataMember]
        public string RuleTypeLabel { get; set; }

        [DataMember]
        public string RuleLabel { get; set; }

        [DataMember]
        public string RuleName { get; set; }

        [DataMember]
        public string LDMSchemaLabel { get; set; }

        [DataMember]
        public string LDMEntityLabel { get; set; }

        [DataMember]
        public string LDMAttributeLabel { get; set; }

        [DataMember]
        public string LDMAttributeGroup { get; set; }

        [DataMember]
        public string ComplexRuleEntryName { get; set; }

        [DataMember]
        public int ComplexRuleEntryId { get; set; }

        [DataMember]
        public string ScopeLabel { get; set; }

        [DataMember]
        public string GroupLabel { get; set; }

        /// <summary>
        /// Labels are split on '.' with no checks. The destination needs at least three parts or
        /// indexing throws IndexOutOfRangeException, and a null label throws
        /// NullReferenceException. For the source, 'Src.Customer.Name' fills all three parts, while
        /// 'Src.Customer' leaves SourceAttributeLabel null. 'Src.Customer.Name.X' also leaves it
        /// null, because only a length of exactly 3 sets it. A fourth destination part is simply
        /// dropped. SourceAttributeGroup and LDMAttributeGroup are never set here and stay null.
        /// </summary>
        public MappingRuleUI(
            int masterRuleId,
            int versionId,
            string destinationAttributeThreePartsLabel,
            string sourceAttributeThreePartsLabel,
            string ruleLabel,
            string ruleName,
            string ruleType,
            string complexName,
            int complexRuleId,
            string scopeLabel,
            string groupLabel)
        {
            this.MasterRuleId = masterRuleId;
            this.VersionId = versionId;
            string[] sourceSplitted = sourceAttributeThreePartsLabel.Split('.');
            this.SourceSchemaLabel = sourceSplitted[0];
            this.SourceEntityLabel = sourceSplitted[1];

            if (sourceSplitted.Length == 3)
            {
                this.SourceAttributeLabel = sourceSplitted[2];
            }
            
            string[] ldmSplitted = destinationAttributeThreePartsLabel.Split('.');
            this.LDMSchemaLabel = ldmSplitted[0];
            this.LDMEntityLabel = ldmSplitted[1];
            this.LDMAttributeLabel = ldmSplitted[2];
            this.RuleType = ruleType;
            // The match is exact and case-sensitive: 'Direct' gives 'Simple', while 'direct', null
            // or any other value gives 'Advanced'.
            this.RuleTypeLabel = ruleType == "Direct" ? "Simple" : "Advanced";
            this.RuleLabel = ruleLabel;
            this.RuleName = ruleName;
            this.ComplexRuleEntryName = complexName;
            this.ComplexRuleEntryId = complexRuleId;
            this.ScopeLabel = scopeLabel;
            this.GroupLabel = groupLabel;
        }
    }

    [DataContract]
    public class DeleteMapRequest : BaseRequest
    {
        [DataMember]
        public string RuleName { get; set; }

        [DataMember]
        public int RuleId { get; set; }
    }

    [DataContract]
    public class DeleteMapResponse : BaseResponse
    {
    }
    
    [DataContract]
    public class GetRulesResponse : BaseResponse
    {
        [DataMember]
        public List<MappingRuleUI> Rules { get; set; }
    }
    
    
}
