/*
 * Holds one public integer per override attribute, such as the dates, rule, process, activity,
 * user and value fields, with no behavior of its own; each field starts at zero until a caller
 * assigns it.
 */
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Override
{
    /// <summary>
    /// With no access modifier this top-level class is internal, so only code in the same assembly
    /// can use it.
    /// </summary>
    class OverrideDefinitionStructure
    {
        public int ActiveDateId;
        public int TargetAttributeNameId;
        public int ProcessIdId;
        public int DescriptionId;
        public int ExpireDateId;
        public int SourceRuleIdId;
        public int OriginalValueId;
        public int OverrideIdId;
        public int OverrideRuleIdId;
        public int SourceDataChangeId;
        public int UserIdId;
        public int ExpiredUserNameId;
        public int ProcessNameId;
        public int CreatedDateTimeId;
        public int LastUpdatedDateTimeId;
        public int LastUpdatedUserNameId;
        public int ActivityIdId;
        public int SourceRuleNameId;
        public int ActiveId;
        public int ActivityNameId;
        public int ExceptionId;
        public int MatchActionId;
    }
}
