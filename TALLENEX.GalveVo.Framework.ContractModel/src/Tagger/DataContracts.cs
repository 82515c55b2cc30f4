/*
 * Request and response pairs for the tagger. They cover saving tags, deleting rules, lookup items
 * and tag types, running tag rules by entity or by rule type, and reading rules and tag types in
 * summary or full form. None of them derive from BaseRequest or BaseResponse. Each delete response
 * carries a single id field named like its request's field, and both execute responses report a
 * Success flag alongside a count of records tagged.
 */
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
    /// <summary>
    /// Has no DataContract attribute, unlike most types in this file, so under
    /// DataContractSerializer all of its public properties are serialized by default rather than
    /// only opted-in members.
    /// </summary>
    public class SaveTagRequest
    {
        public Tag Tag { get; set; }
    }

    public class SaveTagResponse
    {
        public long TagId { get; set; }
    }

    [DataContract]
    public class DeleteRuleRequest
    {
        [DataMember]
        public long RuleId { get; set; }
    }

    [DataContract]
    public class DeleteRuleResponse
    {
        [DataMember]
        public long RuleId { get; set; }
    }

    [DataContract]
    public class DeleteTagLookUpRequest
    {
        [DataMember]
        public long TagLookUpItemId { get; set; }
    }

    [DataContract]
    public class DeleteTagLookUpResponse
    {
        [DataMember]
        public long TagLookUpItemId { get; set; }
    }

    [DataContract]
    public class DeleteTagTypeRequest
    {
        [DataMember]
        public long TagTypeId { get; set; }
    }

    [DataContract]
    public class DeleteTagTypeResponse
    {
        [DataMember]
        public long TagTypeId { get; set; }
    }

    [DataContract]
    public class ExecuteRulesByEntityRequest
    {
        [DataMember]
        public string EntityName { get; set; }
    }

    /// <summary>
    /// Has the same two fields as ExecuteRulesByRuleTypeResponse, so both execution paths report
    /// results in the same shape.
    /// </summary>
    [DataContract]
    public class ExecuteRulesByEntityResponse
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public int NumberOfRecordsTagged { get; set; }
    }

    [DataContract]
    public class ExecuteRulesByRuleTypeRequest
    {
        [DataMember]
        public long RuleTypeId { get; set; }
    }

    [DataContract]
    public class ExecuteRulesByRuleTypeResponse
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public int NumberOfRecordsTagged { get; set; }
    }

    /// <summary>
    /// Lists summaries only; the full TagRule for one rule comes through GetRuleByIdResponse.
    /// </summary>
    [DataContract]
    public class GetAllRulesResponse
    {
        [DataMember]
        public List<RuleSummary> RulesSummary { get; set; }
    }

    /// <summary>
    /// A request that omits IncludeLocked sends false.
    /// </summary>
    [DataContract]
    public class GetAllTagTypesRequest
    {
        [DataMember]
        public bool IncludeLocked { get; set; }
    }

    [DataContract]
    public class GetAllTagTypesResponse
    {
        [DataMember]
        public List<TagTypeSummary> TagTypes { get; set; }
    }

    [DataContract]
    public class GetRuleByIdRequest
    {
        [DataMember]
        public long RuleId { get; set; }
    }

    [DataContract]
    public class GetRuleByIdResponse
    {
        [DataMember]
        public TagRule Rule { get; set; }
    }

    [DataContract]
    public class GetRulesByEntityNameRequest
    {
        [DataMember]
        public string EntityName { get; set; }
    }

    [DataContract]
    public class GetRulesByEntityNameResponse
    {
        [DataMember]
        public List<RuleSummary> RulesSummary { get; set; }
    }

    [DataContract]
    public class GetRulesByRuleTypeRequest
    {
        [DataMember]
        public long RuleTypeId { get; set; }
    }

    [DataContract]
    public class GetRulesByRuleTypeResponse
    {
        [DataMember]
        public List<RuleSummary> RulesSummary { get; set; }
    }

    [DataContract]
    public class GetTagTypeByIdRequest
    {
        [DataMember]
        public long TagTypeId { get; set; }
    }

    [DataContract]
    public class GetTagTypeByIdResponse
    {
        [DataMember]
        public TagType TagTypeItem { get; set; }
    }

    /// <summary>
    /// KnownType adds TagRule to the types DataContractSerializer accepts when it reads or writes a
    /// RuleSummary member, such as the entries of the RulesSummary lists.
    /// </summary>
    [DataContract]
    [KnownType(typeof(TagRule))]
    public class RuleSummary
    {
        [DataMember]
        public long RuleId { get; set; }

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public string RuleName { get; set; }

        [DataMember]
        public bool IsActive { get; set; }
    }
}
