/*
 * Defines plain data holders for rule listings and a static SessionCommon facade that the web UI
 * uses to share state. Rule rows are built through constructors that copy arguments into settable
 * properties. SessionCommon maps each strongly typed property to one fixed ASP.NET session key, so
 * a value stored by one control can be read by another during the same user session. Its three
 * static manager fields are different: they belong to the application domain, not to a session, so
 * every user and request sees the same instances. Reading an int or enum property before it has
 * been set throws, so a setter call must come first.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Distribution.Helpers;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Framework.Membership;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Framework.ContractModel.RulesManager;
using TALLENEX.GalveVo.Service.RulesManagement;
using System.Web.Security;
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Extends RuleGroupValue with a GroupId that returns the inherited Group value as an int.
    /// </summary>
    public class UIRuleGroupValue : RuleGroupValue
    {
        public int GroupId
        {
            get
            {
                // An explicit cast of the inherited Group member; any conversion rule comes from
                // Group's own type.
                return (int)Group;
            }
        }
    }

    /// <summary>
    /// A rule row for display, holding identity, descriptive text, audit fields, tags and the
    /// rule's expected parameters.
    /// </summary>
    public class RuleList
    {
        public RuleList(int ruleId, string ruleName, string ruleLabel, string ruleCleanName, string RuleDesc, DateTime CreateDate, string CreateBy, string ruleTags, int ParameterCount,
                        List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.IExpectedParameter> ruleParams)
        {
            this.RuleId = ruleId;
            // An id of 0 marks a rule that has no id yet, so strRuleId reads "NEW". Any other id
            // is stored as its decimal text, for example 42 becomes "42".
            if (ruleId == 0)
            {
                strRuleId = "NEW";
            }
            else
            {
                strRuleId = ruleId.ToString();
            }
            this.RuleName = ruleName;
            this.RuleLabel = ruleLabel;
            this.RuleCleanName = ruleCleanName;
            this.RuleDesc = RuleDesc;
            this.CreateDate = CreateDate;
            this.CreateBy = CreateBy;
            this.RuleTags = ruleTags;
            this.ParameterCount = ParameterCount;
            // The list reference itself is stored, so later changes to the caller's list are
            // visible through ruleParams.
            this.ruleParams = ruleParams;
        }

        /// <summary>
        /// Leaves every property at its default: strRuleId and the strings are null, the numbers
        /// are 0 and CreateDate is DateTime.MinValue.
        /// </summary>
        public RuleList()
        {
        }

        public int RuleId { get; set; }
        /// <summary>
        /// Only the full constructor fills this text form of RuleId. Code that sets RuleId directly
        /// must set strRuleId as well, or the two will not match.
        /// </summary>
        public string strRuleId { get; set; }
        public string RuleName { get; set; }
        public string RuleLabel { get; set; }
        public string RuleCleanName { get; set; }
        public string RuleDesc { get; set; }
        /// <summary>
        /// Neither constructor sets RuleType or subprocess, so they stay 0 and null unless assigned
        /// afterwards.
        /// </summary>
        public int RuleType { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreateBy { get; set; }
        public string RuleTags { get; set; }
        public string subprocess { get; set; }
        public int ParameterCount { get; set; }
        public List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.IExpectedParameter> ruleParams { get; set; }
    }

    /// <summary>
    /// A small rule row holding id, name, label and a caller-supplied order value.
    /// </summary>
    public class SimpleRuleList
    {
        public SimpleRuleList(int ruleId, string ruleName, string ruleLabel, int ruleOrder)
        {
            this.RuleId = ruleId;
            this.RuleName = ruleName;
            this.RuleLabel = ruleLabel;
            this.RuleOrder = ruleOrder;
        }

        public int RuleId { get; set; }
        public string RuleName { get; set; }
        public string RuleLabel { get; set; }
        public int RuleOrder { get; set; }
    }

    /// <summary>
    /// A rule row grouped under a parent, carrying image, schema, type, parameter count and sort
    /// text for a nested list.
    /// </summary>
    public class SimpleRuleListParent
    {
        public SimpleRuleListParent(int ParentID, int ruleId, string ruleName, string ruleLabel, string ParentName, string ImageName, string Schema, string SchemaImage, string RuleType,
            int ParamCount, string SortString, bool ShowSchema, string FullRuleId)
        {
            this.ParentId = ParentID;
            this.ParentName = ParentName;
            this.RuleId = ruleId;
            this.RuleName = ruleName;
            this.RuleLabel = ruleLabel;
            this.ImageName = ImageName;
            this.Schema = Schema;
            this.SchemaImage = SchemaImage;
            this.ShowSchema = ShowSchema;
            this.RuleType = RuleType;
            this.ParamCount = ParamCount;
            this.SortString = SortString;
            this.FullRuleId = FullRuleId;
        }

        public SimpleRuleListParent()
        {
        }

        /// <summary>
        /// A short form that fills only parent id, rule id, name and label; ParentName, the image
        /// and schema fields, RuleType, SortString and FullRuleId stay null, ParamCount is 0 and
        /// ShowSchema is false.
        /// </summary>
        public SimpleRuleListParent(int ParentID, int ruleId, string ruleName, string ruleLabel)
        {
            this.ParentId = ParentID;
            this.RuleId = ruleId;
            this.RuleName = ruleName;
            this.RuleLabel = ruleLabel;
        }

        public int RuleId { get; set; }
        public string FullRuleId { get; set; }
        public string RuleName { get; set; }
        public int ParentId { get; set; }
        public string ParentName { get; set; }
        /// <summary>
        /// No constructor sets RuleOrder or IsPartOfRecordName, so they remain 0 and false until
        /// assigned.
        /// </summary>
        public int RuleOrder { get; set; }
        public string RuleLabel { get; set; }
        public string ImageName { get; set; }
        public string Schema { get; set; }
        public string SchemaImage { get; set; }
        public string RuleType { get; set; }
        public int ParamCount { get; set; }
        public string SortString { get; set; }
        public bool ShowSchema { get; set; }
        public bool IsPartOfRecordName { get; set; }
    }

    /// <summary>
    /// This class holds the shared data between the user controls
    /// and encapsulates tedious and error prone casting in a
    /// strongly typed properties
    /// </summary>
    public static class SessionCommon
    {
        /// <summary>
        /// These backing fields are static, so one instance serves all sessions and requests in the
        /// application domain, unlike the session-backed properties below.
        /// </summary>
        private static TM.Framework.Metadata.Manager.LogicalDataModelManager _sLogicalDataModelManager;
        private static TM.Framework.DDL.DDLService _sDdlService;
        private static TM.Framework.DDL.DDLObjectManager _sDdlObjectManager;

        /// <summary>
        /// Builds a DDLService on first read and returns that same instance on every later read.
        /// </summary>
        public static TM.Framework.DDL.DDLService DdlService
        {
            get
            {
                return _sDdlService ?? (_sDdlService = new TM.Framework.DDL.DDLService());
            }
            // Assigning null clears the cache, so the next read builds a new DDLService.
            set { _sDdlService = value; }
        }

        /// <summary>
        /// Unlike DdlService, this getter builds a new DDLObjectManager on every read and stores it
        /// in the field. A value given to the setter is therefore replaced on the next read and
        /// never returned.
        /// </summary>
        public static TM.Framework.DDL.DDLObjectManager DdlManagerInstance
        {
            get
            {
                _sDdlObjectManager = new TM.Framework.DDL.DDLObjectManager();
                return _sDdlObjectManager;
            }
            set { _sDdlObjectManager = value; }
        }

        /// <summary>
        /// Built once from the LDM of a freshly created DDLObjectManager, then cached in a static
        /// field.
        /// </summary>
        public static TM.Framework.Metadata.Manager.LogicalDataModelManager LogicalDataModelManagerInstance
        {
            get
            {
                // Because the result is cached, later reads of DdlManagerInstance create new
                // managers but do not change this one; assigning null makes the next read build it
                // again from a new LDM.
                return _sLogicalDataModelManager ??
                       (_sLogicalDataModelManager = new TM.Framework.Metadata.Manager.LogicalDataModelManager(DdlManagerInstance.LDM));
            }
            set { _sLogicalDataModelManager = value; }
        }

        /// <summary>
        /// Each key string names one slot in the session. Two properties with the same key would
        /// overwrite each other. Values already stored in a live session are reached only through
        /// the exact same text.
        /// </summary>
        private const string ControlParamsKey = "ControlParams";

        public static string ControlParams
        {
            get
            {
                // Returns an empty string, never null, when nothing is stored or the stored value
                // is not a string.
                return HttpContext.Current.Session[ControlParamsKey] as string ?? string.Empty;
            }
            set
            {
                HttpContext.Current.Session[ControlParamsKey] = value;
            }
        }

        private const string CompositionRuleKey = "ctlComposition.CompositionRule";

        /// <summary>
        /// The as cast yields null both when the key is absent and when it holds some other type,
        /// so callers must handle null. The same holds for every reference-typed property below
        /// that uses as without a fallback.
        /// </summary>
        public static CompositionRule CompositionRule
        {
            get
            {
                return HttpContext.Current.Session[CompositionRuleKey] as CompositionRule;
            }
            set
            {
                HttpContext.Current.Session[CompositionRuleKey] = value;
            }
        }
        private const string CompositionPreviewerKey = "ctlComposition.CompositionPreviewer";

        public static CompositionPreviewer CompositionPreviewer
        {
            get
            {
                return HttpContext.Current.Session[CompositionPreviewerKey] as CompositionPreviewer;
            }
            set
            {
                HttpContext.Current.Session[CompositionPreviewerKey] = value;
            }
        }
        private const string CompositionPreviewKey = "ctlComposition.CompositionPreview";

        public static DataTable CompositionPreview
        {
            get
            {
                return HttpContext.Current.Session[CompositionPreviewKey] as DataTable;
            }
            set
            {
                HttpContext.Current.Session[CompositionPreviewKey] = value;
            }
        }

        private const string CompositionGridDataKey = "ctlComposition.GridSource";

        public static DataTable CompositionGridData
        {
            get
            {
                return HttpContext.Current.Session[CompositionGridDataKey] as DataTable;
            }
            set
            {
                HttpContext.Current.Session[CompositionGridDataKey] = value;
            }
        }

        private const string CompositionGridFilterKey = "ctlComposition.GridSourceFilter";

        public static string CompositionGridFilter
        {
            get
            {
                return HttpContext.Current.Session[CompositionGridFilterKey] as string;
            }
            set
            {
                HttpContext.Current.Session[CompositionGridFilterKey] = value;
            }
        }

        private const string CompositionShowSampleDataKey = "ctlComposition.CompositionShowSampleData";

        /// <summary>
        /// Convert.ToBoolean turns a missing entry into false, so this and the other filter-row
        /// flags default to false until set.
        /// </summary>
        public static bool CompositionShowSampleData
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[CompositionShowSampleDataKey]);
            }
            set
            {
                HttpContext.Current.Session[CompositionShowSampleDataKey] = value;
            }
        }

        private const string ShowCompositionRuleListGridFilterRowKey = "ctlComposition.ShowCompositionRuleListGridFilterRow";

        public static bool ShowCompositionRuleListGridFilterRow
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[ShowCompositionRuleListGridFilterRowKey]);
            }
            set
            {
                HttpContext.Current.Session[ShowCompositionRuleListGridFilterRowKey] = value;
            }
        }

        private const string RecentUsedRulesKey = "RecentUsedRules";

        public static List<RuleList> RecentUsedRules
        {
            get
            {
                // When nothing is stored, a new empty list is returned but not saved. Items added
                // to that list are lost unless the list is assigned back through the setter.
                return HttpContext.Current.Session[RecentUsedRulesKey] as List<RuleList> ?? new List<RuleList>();
            }
            set
            {
                HttpContext.Current.Session[RecentUsedRulesKey] = value;
            }
        }

        private const string RecentUsedAttributesKey = "RecentUsedAttributes";

        public static List<string> RecentUsedAttributes
        {
            get
            {
                // Same rule as RecentUsedRules: the fallback list exists only in the caller's
                // hands until it is written back.
                return HttpContext.Current.Session[RecentUsedAttributesKey] as List<string> ?? new List<string>();
            }
            set
            {
                HttpContext.Current.Session[RecentUsedAttributesKey] = value;
            }
        }

        private const string SimpleRuleEntryKey = "SimpleRuleEntry";

        public static RuleEntry SimpleRuleEntry
        {
            get
            {
                // A missing entry yields a new RuleEntry that is not stored, so changes to it
                // persist only after the setter is called.
                return HttpContext.Current.Session[SimpleRuleEntryKey] as RuleEntry ?? new RuleEntry();
            }
            set
            {
                HttpContext.Current.Session[SimpleRuleEntryKey] = value;
            }
        }

        private const string ShowConditionalRuleListGridFilterRowKey = "popRuleSelection.ShowConditionalRuleListGridFilterRow";

        public static bool ShowConditionalRuleListGridFilterRow
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[ShowConditionalRuleListGridFilterRowKey]);
            }
            set
            {
                HttpContext.Current.Session[ShowConditionalRuleListGridFilterRowKey] = value;
            }
        }

        private const string FunctionKey = "popFunctionBuilder.Function";

        public static ExpressionRule Function
        {
            get
            {
                return HttpContext.Current.Session[FunctionKey] as ExpressionRule;
            }
            set
            {
                HttpContext.Current.Session[FunctionKey] = value;
            }
        }

        private const string FunctionTestNameValueDataTableKey = "popFunctionBuilder.TestParamNameValueList";

        public static DataTable FunctionTestNameValueDataTable
        {
            get
            {
                return HttpContext.Current.Session[FunctionTestNameValueDataTableKey] as DataTable;
            }
            set
            {
                HttpContext.Current.Session[FunctionTestNameValueDataTableKey] = value;
            }
        }

        private const string ShowFunctionBuilderListGridFilterRowKey = "popFunctionBuilder.ShowFunctionBuilderListGridFilterRow";

        public static bool ShowFunctionBuilderListGridFilterRow
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[ShowFunctionBuilderListGridFilterRowKey]);
            }
            set
            {
                HttpContext.Current.Session[ShowFunctionBuilderListGridFilterRowKey] = value;
            }
        }

        private const string RuleSearchResultListKey = "rule.RuleSearchResultList";

        /// <summary>
        /// Returns null, not an empty list, when no search has been stored.
        /// </summary>
        public static List<RuleSummaryInfo> RuleSearchResultList
        {
            get
            {
                return HttpContext.Current.Session[RuleSearchResultListKey] as List<RuleSummaryInfo>;
            }
            set
            {
                HttpContext.Current.Session[RuleSearchResultListKey] = value;
            }
        }

        private const string ActiveRuleMgtTabIndexKey = "ActiveRuleMgtTabIndexKey";

        /// <summary>
        /// Has no fallback value for an unset key.
        /// </summary>
        public static int ActiveRuleMgtTabIndex
        {
            get
            {
                // Unboxing a missing entry (null) throws NullReferenceException, and a stored
                // value that is not a boxed int throws InvalidCastException. The setter must run
                // before the first read.
                return (int)HttpContext.Current.Session[ActiveRuleMgtTabIndexKey];
            }
            set
            {
                HttpContext.Current.Session[ActiveRuleMgtTabIndexKey] = value;
            }
        }

        private const string ActiveRequestFormSchemaNameKey = "ctlSecurityDataRequest.ActiveRequestFormSchemaName";

        public static string ActiveRequestFormSchemaName
        {
            get
            {
                return HttpContext.Current.Session[ActiveRequestFormSchemaNameKey] as string;
            }
            set
            {
                HttpContext.Current.Session[ActiveRequestFormSchemaNameKey] = value;
            }
        }

        private const string ActiveDataRequestFormKey = "ctlSecurityDataRequest.ActiveDataRequestForm";

        public static DataRequestForm ActiveDataRequestForm
        {
            get
            {
                return HttpContext.Current.Session[ActiveDataRequestFormKey] as DataRequestForm;
            }
            set
            {
                HttpContext.Current.Session[ActiveDataRequestFormKey] = value;
            }
        }
        private const string FidListKey = "ctlSecurityDataRequest.FidList";

        public static List<ImportDataFileImportDefinition> FidList
        {
            get
            {
                return HttpContext.Current.Session[FidListKey] as List<ImportDataFileImportDefinition>;
            }
            set
            {
                HttpContext.Current.Session[FidListKey] = value;
            }
        }
        private const string ShowTemplateGridFilterRowKey = "ctlSecurityDataRequest.ShowTemplateGridFilterRow";

        public static bool ShowTemplateGridFilterRow
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[ShowTemplateGridFilterRowKey]);
            }
            set
            {
                HttpContext.Current.Session[ShowTemplateGridFilterRowKey] = value;
            }
        }

        private const string ShowRequestedGridFilterRowKey = "ctlSecurityDataRequest.ShowRequestedGridFilterRow";

        public static bool ShowRequestedGridFilterRow
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[ShowRequestedGridFilterRowKey]);
            }
            set
            {
                HttpContext.Current.Session[ShowRequestedGridFilterRowKey] = value;
            }
        }

        private const string ShowAcqusitionSchedPlansListGridFilterRowKey = "ctlScheduler.ShowAcqusitionSchedPlansListGridFilterRow";

        public static bool ShowAcqusitionSchedPlansListGridFilterRow
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[ShowAcqusitionSchedPlansListGridFilterRowKey]);
            }
            set
            {
                HttpContext.Current.Session[ShowAcqusitionSchedPlansListGridFilterRowKey] = value;
            }
        }

        private const string ShowDistributionSchedPlansListGridFilterRowKey = "ctlDistributionScheduler.ShowDistributionSchedPlansListGridFilterRow";

        public static bool ShowDistributionSchedPlansListGridFilterRow
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session[ShowDistributionSchedPlansListGridFilterRowKey]);
            }
            set
            {
                HttpContext.Current.Session[ShowDistributionSchedPlansListGridFilterRowKey] = value;
            }
        }

        private const string ActivecvIdKey = "ctlComposition.cvId";

        /// <summary>
        /// A nullable id, so "no active item" is null rather than a sentinel number.
        /// </summary>
        public static long? ActivecvId
        {
            get
            {
                // A missing entry (null) yields null; any stored value is converted with
                // Convert.ToInt64.
                var cvId = HttpContext.Current.Session[ActivecvIdKey];
                return cvId == null ? (long?)null : Convert.ToInt64(cvId);
            }
            set
            {
                // Assigning null stores null, which the getter turns back into null. A non-null
                // value is stored as a boxed long.
                HttpContext.Current.Session[ActivecvIdKey] = value;
            }
        }

        private const string ActivecvNameKey = "ctlComposition.ActivecvName";

        public static string ActivecvName
        {
            get
            {
                return HttpContext.Current.Session[ActivecvNameKey] as string;
            }
            set
            {
                HttpContext.Current.Session[ActivecvNameKey] = value;
            }
        }

        private const string UserIdKey = "UserId";

        /// <summary>
        /// Typed as object, so whatever the caller stored comes back unconverted, and callers must
        /// cast it themselves.
        /// </summary>
        public static object UserId
        {
            get
            {
                return HttpContext.Current.Session[UserIdKey];
            }
            set
            {
                HttpContext.Current.Session[UserIdKey] = value;
            }
        }

        private const string UserNameKey = "UserName";

        public static string UserName
        {
            get
            {
                return HttpContext.Current.Session[UserNameKey] as string;
            }
            set
            {
                HttpContext.Current.Session[UserNameKey] = value;
            }
        }

        private const string QualitiesKey = "ctlComposition.Qualities";

        public static List<MatchingStatus> Qualities
        {
            get
            {
                return HttpContext.Current.Session[QualitiesKey] as List<MatchingStatus>;
            }
            set
            {
                HttpContext.Current.Session[QualitiesKey] = value;
            }
        }

        private const string MembershipNameKey = "MembershipName";
        /// <summary>
        /// The session key text differs from the property name, so searching for "ProviderName"
        /// will not find where the key is used.
        /// </summary>
        public static string ProviderName
        {
            get
            {
                return HttpContext.Current.Session[MembershipNameKey] as string;
            }
            set
            {
                HttpContext.Current.Session[MembershipNameKey] = value;
            }
        }

        private const string UserDefaultTabKey = "UserDefaultTab";

        public static int UserDefaultTab
        {
            get
            {
                // Falls back to 205 when unset. A stored non-int value still throws
                // InvalidCastException on the unbox.
                return HttpContext.Current.Session[UserDefaultTabKey] == null ? 205 : (int)HttpContext.Current.Session[UserDefaultTabKey];
            }
            set
            {
                HttpContext.Current.Session[UserDefaultTabKey] = value;
            }
        }

        /// <summary>
        /// The key text "ActiveUserKey" differs from the constant's name. Other code that reads the
        /// session directly must use the string, not the name.
        /// </summary>
        private const string AuthenticatedUserKey = "ActiveUserKey";

        public static MembershipUser AuthenticatedUser
        {
            get
            {
                return HttpContext.Current.Session[AuthenticatedUserKey] as MembershipUser;
            }
            set
            {
                HttpContext.Current.Session[AuthenticatedUserKey] = value;
            }
        }

        private const string AuthenticatedUserTypeKey = "ActiveUserTypeKey";

        public static SecurityHelper.UserTypeEnum AuthenticatedUserType
        {
            get
            {
                // Unboxing to the enum throws when the entry is missing, so this must be set
                // before it is read. A stored boxed value of the enum's underlying integer type
                // also unboxes without error.
                return (SecurityHelper.UserTypeEnum)HttpContext.Current.Session[AuthenticatedUserTypeKey];
            }
            set
            {
                HttpContext.Current.Session[AuthenticatedUserTypeKey] = value;
            }
        }

        /// <summary>
        /// Public, unlike the other keys, so code outside this class can address the theme slot in
        /// the session directly.
        /// </summary>
        public const string UserThemeKey = "UserThemeKey";
        public static string UserTheme
        {
            get
            {
                return HttpContext.Current.Session[UserThemeKey] as string;
            }
            set
            {
                HttpContext.Current.Session[UserThemeKey] = value;
            }
        }
    }
}
