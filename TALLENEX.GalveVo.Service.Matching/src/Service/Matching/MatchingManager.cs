/*
 * Runs the matching process for logic rules and serves the screens that review and adjust its
 * results. GenerateMatches expires the Matching overrides, loads the matching rules through
 * LogicEngineAdmin, lets a ParentMatchingRule match each of them, and then reads the active
 * overrides back and replays them in ApplyActionToRows. The review methods work on one connection
 * each: they create # temp tables from scripts split on their "go" separators, select from them
 * and then drop them. The Make, Break, Confirm and Disregard actions enter through
 * ApplyMakeAndBreak and ApplyActionToRow, which save an override before rewriting
 * adm.match_no_hash and adm.bucket_no_hash, and the same action methods later replay those
 * overrides. The static _entitiesIds list is the only state kept between calls; it is filled while
 * parent rules run and read straight afterwards by GetBucketsCount.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;
using Override = TALLENEX.GalveVo.Service.Override;

#endregion

namespace TALLENEX.GalveVo.Service.Matching
{
	/// <summary>
	/// Every member is static, so no instance carries state; each method that touches the database
	/// opens its own SimpleDataAccess unless a caller passes one in.
	/// </summary>
	public class MatchingManager
	{
		/// <summary>
		/// Holds the distinct LDM entity ids targeted by the parent rules of the latest run. It is
		/// null until ProcessEachParentMatchingRule has run once.
		/// </summary>
		private static List<long> _entitiesIds;

		/// <summary>
		/// Keeps only the rules whose RuleType is MatchingRule and wraps each in a MatchingRule
		/// before sorting. An empty or all-other-type collection gives an empty list. List.Sort is
		/// not stable, so rules with equal Priority can come out in either order.
		/// </summary>
		public static List<MatchingRule> GetSortedMatchingRules(ICollection<LogicRule> rules)
		{
			List<MatchingRule> matchingRules = new List<MatchingRule>();
			foreach (LogicRule rule in rules)
			{
				if (rule.RuleType == RuleType.MatchingRule)
				{
					matchingRules.Add(new MatchingRule(rule));
				}
			}
			// Lower Priority values come first, so rule 1 is applied before rule 2.
			matchingRules.Sort((r1, r2) => r1.Priority.CompareTo(r2.Priority));
			return matchingRules;
		}

		/// <summary>
		/// Copies MatchRules into a new list before sorting, so the MatchingRule's own collection
		/// keeps its order. The sort is ascending by Priority, the same way GetSortedMatchingRules
		/// orders parent rules.
		/// </summary>
		public static List<MatchRule> GetSortedMatchRules(MatchingRule matchingRule)
		{
			List<MatchRule> rules = new List<MatchRule>();
			foreach (MatchRule rule in matchingRule.MatchRules)
			{
				rules.Add(rule);
			}
			rules.Sort((m1, m2) => m1.Priority.CompareTo(m2.Priority));
			return rules;
		}

		/// <summary>
		/// Asks a new OverrideService to expire every override of the given activity, recording
		/// userName as the user. GenerateMatches calls it with ActivityType.Matching before any
		/// rule runs.
		/// </summary>
		public static void ExpireOverrides(ActivityType activity, string userName)
		{
			OverrideService overrideService = new OverrideService();
			overrideService.ExpireOverrides(
				new TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes.ExpireOverridesRequest()
					{
						Activity = activity,
						UserId = userName
					});
		}

		/// <summary>
		/// Expires one override by id through a new OverrideService, recording userName as the
		/// user.
		/// </summary>
		public static void ExpireOverride(long overrideId, string userName)
		{
			OverrideService overrideService = new OverrideService();
			overrideService.ExpireOverride(
				new TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes.ExpireOverrideRequest()
					{
						OverrideId = overrideId,
						UserId = userName
					});
		}
		/// <summary>
		/// Returns true only when every parent rule's Match reported success and nothing threw. Any
		/// exception is logged with the feed name and turned into false, so callers never see it.
		/// The performance and process loggers wrap the whole run and are disposed even on failure.
		/// </summary>
		public static bool GenerateMatches(string feedName, string userName)
		{
            bool isSucceeded = false;
            using (var performanceTracker = LoggingManager.LogGalveVoPerformance())
            {
                using (var process = LoggingManager.LogGalveVoProcess("Matching", feedName))
                {
                    try
                    {
                        // Overrides for the Matching activity are expired before rules run; the
                        // active ones are then read back and replayed below, so the replay step
                        // has to stay after the matching step.
                        ExpireOverrides(ActivityType.Matching, userName);
                        DDLService ddls = new DDLService();
                        // The SimpleDataAccess wraps the DDLService's own connection, so the
                        // parent rules, the bucket count and the override lookup all share that
                        // connection.
                        using (SimpleDataAccess dal = new SimpleDataAccess(ddls.DataContext.Connection as SqlConnection))
                        {
                            LogicEngineAdmin logicManager =
                                new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                            // GetRules is asked for the matching process by its name; the query
                            // below still filters the result to RuleType.MatchingRule.
                            List<LogicRule> matchingRules = logicManager.GetRules(MatchingRuleHelper.MatchingProcessName, null);
                            // The query is lazy and is enumerated once, inside
                            // ProcessEachParentMatchingRule, in the order GetRules returned, not
                            // by Priority.
                            var filtered = from matchingRule in matchingRules where matchingRule.RuleType == RuleType.MatchingRule select matchingRule;
                            // With no matching rules the out value stays DataCounts.Empty(), and
                            // those counts are what gets reported.
                            DataCounts matchesStats = DataCounts.Empty();
                            // Statistics come only from the last parent rule processed, since each
                            // Match call overwrites stats.
                            isSucceeded = ProcessEachParentMatchingRule(filtered, ddls, dal, out matchesStats);

                            // Fills the static entity id list that ProcessEachParentMatchingRule
                            // builds; it must run after that method. Its count is discarded, and
                            // any failure inside it is swallowed.
                            GetBucketsCount(_entitiesIds, dal.Connection);

                            // apply overrides on buckets
                            List<ActionRow> rows = GetActiveOverrides(dal);
                            // Each replayed action opens its own connection. Rows come in
                            // active_date order, so a later override acts on the state left by an
                            // earlier one.
                            ApplyActionToRows(rows);
                              
                            // The first count passed to the process log is always 0. The insert
                            // and update counts are those of the last parent rule only.
                            if (isSucceeded)
                            {
                                process.ProcessSucceeded(0, matchesStats.InsertCount, matchesStats.UpdateCount);
                            }
                            else
                            {
                                process.ProcessFailed(0, matchesStats.InsertCount, matchesStats.UpdateCount);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch also receives rethrown rule failures and errors from reading
                        // or replaying overrides. In those cases the overrides expired at the
                        // start are not replayed.
                        LoggingManager.LogGalveVoSystemError(
                            string.Format("Matching process failed for FID {0}", feedName), ex);

                        isSucceeded = false;
                    }
                } // process
            }// performance
            return isSucceeded;
		}

	    /// <summary>
	    /// Builds one ParentMatchingRule per logic rule on the shared dal and DDLService and
	    /// matches it against its Entity. A false result marks the run as failed but lets the later
	    /// rules run. An exception is logged with the entity and the rule's AlternateId, then
	    /// rethrown, which stops the loop. The out stats hold whatever the last Match call wrote.
	    /// </summary>
	    private static bool ProcessEachParentMatchingRule(IEnumerable<LogicRule> matchingRules, DDLService ddlService, SimpleDataAccess dal, out DataCounts stats)
		{
            stats = DataCounts.Empty();
            bool isSucceeded = true;
		    // The list is static and replaced on each run, so two matching runs at the same time
		    // share it.
		    _entitiesIds = new List<long>();
            long entityId;

            foreach (LogicRule matchingRule in matchingRules)
			{
				ParentMatchingRule parentRule = new ParentMatchingRule(matchingRule, dal, ddlService);
                try
                {
                    // Match overwrites stats on every pass, so the counts of earlier rules are
                    // lost.
                    if (!parentRule.Match(parentRule.Entity, out stats))
                    {
                        isSucceeded = false;
                    }

                    // Each entity id is recorded once, however many parent rules target it. An
                    // entity name with no match makes FirstOrDefault return null, and the
                    // exception is logged and rethrown.
                    entityId = ddlService.LDM.Entities.Where(e => e.EntityName == parentRule.Entity).FirstOrDefault().ID;
                    if (!_entitiesIds.Contains(entityId))
                    {
                        _entitiesIds.Add(entityId);
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(
                        string.Format("Matching process failed for entity {0} while applying matching rule: {1}", parentRule.Entity, parentRule.AlternateId), ex);
                    // Rethrowing ends the run here. GenerateMatches logs the error a second time
                    // and returns false.
                    throw ex;
                }
			}

			return isSucceeded;
		}

        /// <summary>
        /// Reads the label for one matching status id. GetMatchingSummary calls it four times, for
        /// ids 1 to 4, to name its quality columns or values.
        /// </summary>
        private static string GetMatchingStatus(int statusId, SimpleDataAccess dal)
        {
            // A missing status or a null status yields an empty string, which then appears as a
            // column name or label.
            string sql = string.Format("select status from adm.matching_status where status_id = {0}", statusId);
            object result = dal.ExecuteScalarQuery(sql);
            if (result == null || result == DBNull.Value)
                return string.Empty;

            return result.ToString();
        }

		/// <summary>
		/// Builds one summary row per bucket of the matching rule, counting only matches whose
		/// parent rule is enabled. Each row has its attribute values pivoted into columns,
		/// duplicate and ambiguity flags, the count of sources and of rows, quality details, and
		/// the highest actioned flag as an unnamed last column. showOnlyIssues keeps only buckets
		/// flagged as duplicate or ambiguous. expandQualityDetails chooses between per-quality
		/// counts and a single label.
		/// </summary>
		public static DataTable GetMatchingSummary(long matchingRuleId, bool showOnlyIssues, bool expandQualityDetails)
		{
            DataTable table = null;

            try
            {
                // The script's temp tables, in order: #garbage_collector_bucket holds buckets with
                // a null or empty attribute value. #bucket_with_ambiguous_match holds buckets that
                // contain any row that sits in two or more buckets without status 999.
                // #matches_with_source joins the matches to their source entity.
                // #sources_per_bucket counts sources and duplicates: 4 rows from sources A, A, B
                // and C give 4 - 3 = 1, so the bucket is flagged 'True'. #rows_per_rule counts
                // rows per rule and status, and #rows_total adds them up per quality.
                using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
                {
                    // generate table #garbage_collector_bucket
                    string sql = string.Format(@"
if OBJECT_ID('tempdb..#garbage_collector_bucket') is not null
	drop table #garbage_collector_bucket

select	distinct
	bnh.bucket_id
	, bav.attribute_value
into #garbage_collector_bucket
from adm.bucket_no_hash bnh
join adm.bucket_attribute_value bav
	on bnh.bucket_id = bav.bucket_id
join adm.match_no_hash mnh on bnh.bucket_id=mnh.bucket_id
join adm.rules r on mnh.parent_rule_id = r.rule_id
where 
	bnh.[matching_rule_id] = {0}
	and r.enabled='1'
group by
	bnh.bucket_id
	, bav.attribute_value
having 
	bav.attribute_value is null
	or bav.attribute_value = ''
go

if OBJECT_ID('tempdb..#bucket_with_ambiguous_match') is not null
	drop table #bucket_with_ambiguous_match

select 
	bucket_id
into #bucket_with_ambiguous_match
from adm.match_no_hash
where ac_id in
(select 
	mnh.ac_id
from adm.match_no_hash mnh
join adm.bucket_no_hash bnh
	on mnh.bucket_id = bnh.bucket_id
join adm.rules r on mnh.parent_rule_id = r.rule_id
where 
	bnh.[matching_rule_id] = {0}
	and r.enabled='1'
	and mnh.status_id <> 999
group by
	mnh.ac_id
having
	count(mnh.bucket_id) >= 2)
group by
	bucket_id
go

if OBJECT_ID('tempdb..#matches_with_source') is not null
	drop table #matches_with_source

select 
	mnh.*
	, ml.source_entity_id
into #matches_with_source
from adm.mapping_link ml
join adm.match_no_hash mnh
	on ml.destination_row_id = mnh.ac_id 
join adm.[bucket_no_hash] bnh
	on mnh.bucket_id = bnh.[bucket_id]
join adm.rules r on mnh.parent_rule_id = r.rule_id
where 
	bnh.[matching_rule_id] = {0}
	and r.enabled='1'
go

if OBJECT_ID('tempdb..#sources_per_bucket') is not null
	drop table #sources_per_bucket

select 
	mws.bucket_id
	, (count(*) - count (distinct(mws.source_entity_id))) as has_duplicates
	, count (distinct(mws.source_entity_id)) as sources
into #sources_per_bucket	
from #matches_with_source mws
group by 
	mws.bucket_id
go

if OBJECT_ID('tempdb..#rows_per_rule') is not null
	drop table #rows_per_rule

select 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, count (mnh.bucket_id) as row_count_per_rule
	, mnh.status_id as quality --, (select top(1) child_rule from adm.child_rules crs where mnh.rule_id = crs.parent_rule_id) as quality
	, max(cast(mnh.[actioned] as int)) as contains_actioned_row
into #rows_per_rule	
from adm.match_no_hash mnh
join adm.bucket_no_hash bnh
	on mnh.bucket_id = bnh.bucket_id
join adm.rules r on mnh.parent_rule_id = r.rule_id
where 
	bnh.[matching_rule_id] = {0}
	and r.enabled='1'
group by 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, mnh.status_id
go

if OBJECT_ID('tempdb..#rows_total') is not null
	drop table #rows_total

select
	rpr.bucket_id
	,rpr.quality
	,rpr.contains_actioned_row
	,sum(rpr.row_count_per_rule) as rows_per_quality
	,(case when spb.has_duplicates = 0 then '' else 'True' end) as has_duplicates
	, (select sum(rpr1.row_count_per_rule) from #rows_per_rule rpr1 where rpr1.bucket_id = rpr.bucket_id) as total_rows
	, max(spb.sources) as total_sources
into #rows_total
from #rows_per_rule rpr
join #sources_per_bucket spb 
	on rpr.bucket_id = spb.bucket_id
group by
	rpr.bucket_id
	,rpr.quality
	,rpr.contains_actioned_row
	,spb.has_duplicates
go
", matchingRuleId);

                    // The script is split on its "go" separators and run batch by batch on one
                    // connection, so the # temp tables created here stay visible to the summary
                    // query below; moving any step to another connection loses them.
                    dal.ExecuteNonQueryBatches(SimpleDataAccess.SqlScriptSplitRegEx.Split(sql).ToList());

                    // we need to retrieve key columns from the mapping rule
                    string summaryColumns = GetSummaryColumns(matchingRuleId, dal);

                    // filters only issues rows to be displayed, both duplicates and ambiguities
                    string filterShowIssuesOnly = showOnlyIssues ? @" and (rt.[has_duplicates] = 'True' or bwam.bucket_id is not null) -- filters only issuer rows duplicates and ambiguities" : "";

                    // |Matching Quality|
                    string qualityDetails = string.Empty;
                    // The status labels go into the SQL text as bracketed column names or quoted
                    // literals, so the labels stored in adm.matching_status shape the result's
                    // columns.
                    if (expandQualityDetails)
                    {
                        // Expanded view gives one count column per quality 1 to 4, named from
                        // adm.matching_status.
                        qualityDetails = string.Format(@",max(case when rt.quality = 1 then rt.rows_per_quality end) as [{0}] --[Good Match] --complete_match_good
							  ,max(case when rt.quality = 2 then rt.rows_per_quality end) as [{1}] --[Fair Match] --unambiguous_match_fair
							  ,max(case when rt.quality = 3 then rt.rows_per_quality end) as [{2}] --[Poor Match] --ambiguous_match_poor
							  ,max(case when rt.quality = 4 then rt.rows_per_quality end) as [{3}] --[Fail Match] --insuficient_match_fail",
                                                    GetMatchingStatus(1, dal),
                                                    GetMatchingStatus(2, dal),
                                                    GetMatchingStatus(3, dal),
                                                    GetMatchingStatus(4, dal));
                    }
                    else
                    {
                        // Collapsed view shows a single label for the highest quality id present
                        // in a bucket; with rows of quality 1 and 3 the bucket is labelled with
                        // status 3.
                        qualityDetails = string.Format(@",(
						case max(rt.quality)  --lowest possible quality that exist in a bucket
							when 1 then '{0}' --[Good Match] --complete_match_good
							when 2 then '{1}' --[Fair Match] --unambiguous_match_fair
							when 3 then '{2}' --[Poor Match] --ambiguous_match_poor
							when 4 then '{3}' --[Fail Match] --insuficient_match_fail
						end) AS Quality",
                                                    GetMatchingStatus(1, dal),
                                                    GetMatchingStatus(2, dal),
                                                    GetMatchingStatus(3, dal),
                                                    GetMatchingStatus(4, dal));
                    }

                    // first step is to create unpivot of rows based on rules
                    // group by quality
                    // only issues (dupplicates, ambiguity)
                    sql = string.Format(@"
select
	bnh.bucket_id
	,max(rt.has_duplicates) as [Duplicates] --has_duplicates
	,max(case when not bwam.bucket_id is null then 'True' else '' end) as [Ambiguity] --has_ambiguity   
	{1} -- columns
	,max(spb.sources) as [Sources #] --total_sources
	,max(rt.total_rows) as [Rows #] --total_rows 
	{2} 
	,max(rt.contains_actioned_row)
from adm.bucket_no_hash bnh
join adm.bucket_attribute_value bav
	on bnh.bucket_id = bav.bucket_id
join #rows_total rt
	on bnh.bucket_id = rt.bucket_id
left outer join #sources_per_bucket spb
	on bnh.bucket_id = spb.bucket_id
left outer join #garbage_collector_bucket gcb
	on bnh.bucket_id = gcb.bucket_id
left outer join #bucket_with_ambiguous_match bwam
	on bnh.bucket_id = bwam.bucket_id
where 
	bnh.[matching_rule_id] = {0}
{3} 
group by 
	bnh.bucket_id", matchingRuleId, summaryColumns, qualityDetails, filterShowIssuesOnly);

                    // Buckets missing from #rows_total are dropped by the inner join, so a bucket
                    // with no enabled-rule matches never appears.
                    table = dal.ExecuteQuery(sql);

                    // drop temporary tables
                    sql = @"
drop table #garbage_collector_bucket
go
drop table #bucket_with_ambiguous_match
go
drop table #matches_with_source
go
drop table #rows_per_rule
go
drop table #sources_per_bucket
go
drop table #rows_total
go
";
                    // The temp tables are dropped only on success; when an earlier step throws
                    // they stay until the connection closes, and the if OBJECT_ID checks at the
                    // top let a rerun replace them.
                    dal.ExecuteNonQueryBatches(SimpleDataAccess.SqlScriptSplitRegEx.Split(sql).ToList());
                }
            }
            catch (Exception ex)
            {
                // Logs the matching rule id and rethrows, so no partly built table is returned.
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to create matching summary for entity id {0}", matchingRuleId), ex);
                throw;
            }
			return table;
		}

    	/// <summary>
    	/// Builds one pivot column per attribute found in the rule's active buckets. For attribute
    	/// 12 with label "Name" the fragment is ",max(case when bav.attribute_id = 12 then
    	/// bav.attribute_value end) as [Name]". Each fragment begins with a newline and a comma, so
    	/// it can follow the fixed columns in the summary select. No attributes give an empty
    	/// string and no extra columns.
    	/// </summary>
    	private static string GetSummaryColumns(long matchingRuleId, SimpleDataAccess dal)
		{
			string summaryColumns;

			DataTable tableAttributeIdsName = GetAttributeIdsAndNames(matchingRuleId, dal);

			summaryColumns = "";
			foreach (DataRow row in tableAttributeIdsName.Rows)
			{
				// An empty label falls back to the attribute name as the column header.
				summaryColumns += Environment.NewLine + string.Format("  ,max(case when bav.attribute_id = {0} then bav.attribute_value end) as [{1}]", row[0], (row[1].ToString() == "" ? row[2] : row[1]));
			}

			return summaryColumns;
		}

		/// <summary>
		/// Returns attribute_id, attribute_label and attribute_name, in that column order, which
		/// callers read by position. Only buckets of the matching rule that have a match row with
		/// bucket_is_active = '1' count, and the grouping lists each attribute once.
		/// </summary>
		private static DataTable GetAttributeIdsAndNames(long matchingRuleId, SimpleDataAccess dal)
		{
			DataTable table;
			string sql = string.Format(@"
select
	bav.attribute_id
    ,a.attribute_label
    ,a.attribute_name
from adm.bucket_no_hash bnh
join adm.bucket_attribute_value bav
	on bnh.bucket_id = bav.bucket_id
join mdm._attribute a
	on bav.attribute_id = a.attribute_id
join adm.match_no_hash mnh 
	on bnh.bucket_id=mnh.bucket_id
where 
    --bnh.entity_id = {0} -- entity_id, the scope will be required as well
    bnh.[matching_rule_id] = {0}
    and mnh.bucket_is_active='1' 
group by
	bav.attribute_id
	, a.attribute_name
	, a.attribute_label
"
				, matchingRuleId);


			table = dal.ExecuteQuery(sql);
			return table;
		}

		/// <summary>
		/// Projects key columns from the LDM entity table, which must be joined as alias e in the
		/// query that uses this text. For attribute name "city" with an empty label the fragment is
		/// ",e.[city] AS 'city'". It uses the same attribute list as GetSummaryColumns.
		/// </summary>
		private static string GetKeyColumns(long matchingRuleId, SimpleDataAccess dal)
		{
			string summaryColumns;

			DataTable tableAttributeIdsName = GetAttributeIdsAndNames(matchingRuleId, dal);

			summaryColumns = "";
			foreach (DataRow row in tableAttributeIdsName.Rows)
			{
				// Each key column entry starts with a comma, which GetKeyColumnsCount relies on.
				summaryColumns += Environment.NewLine + string.Format("  ,e.[{0}]", row[2]) + string.Format(" AS '{0}'", (row[1].ToString() == "" ? row[2] : row[1]));
			}
			return summaryColumns;
		}

		/// <summary>
		/// Lists the match rows of an entity's buckets under enabled rules, with the source entity,
		/// master rule id, status label, ac_id, the key columns of the root entity and the actioned
		/// flag, ordered by bucket and rule. bucketIdList is read for its Count, so it must not be
		/// null. The temp table, the detail query and the drop all run on one connection.
		/// </summary>
		public static DataTable GetMatchingDetails(int entityId, List<long> bucketIdList, long matchingRuleId, bool showAmbiguity)
		{
			DataTable table = null;

			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					string sql = null;

					// #rows_per_rule is a temporary table of unpivot of rows based on rules
					sql = string.Format(@"
if OBJECT_ID('tempdb..#rows_per_rule') is not null
	drop table #rows_per_rule
go
select 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, r.[master_rule_id]
	, count (mnh.bucket_id) as row_count_per_rule
	, mnh.status_id as quality --, (select top(1) child_rule from adm.child_rules crs where mnh.rule_id = crs.parent_rule_id) as quality
	, bnh.[entity_id]
into #rows_per_rule
from adm.match_no_hash mnh
join adm.bucket_no_hash bnh
	on bnh.bucket_id = mnh.bucket_id
join adm.rules r on mnh.rule_id = r.rule_id and r.enabled=1
where 
	bnh.entity_id = {0} -- entity_id, the scope will be required as well
group by 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, bnh.[entity_id]
	, r.[master_rule_id]
	, mnh.status_id 
go
", entityId);

					// Used only for entity metadata. Its DatabaseObjectName and IdentityAttribute
					// name the LDM table and the column that match_no_hash.ac_id is joined to.
					DDLService ddlService = new DDLService();

					dal.ExecuteNonQueryBatches(SimpleDataAccess.SqlScriptSplitRegEx.Split(sql).ToList());

					Entity rootEntity = ddlService.LDM.Entities.GetByID(entityId);

					// we need to retrieve key columns from the mapping rule
					string keyColumns = GetKeyColumns(matchingRuleId, dal);

					string whereClause;
					// No bucket ids means no filter, so every bucket of the entity is returned.
					switch (bucketIdList.Count)
					{
						case 0:
							whereClause = "";
							break;
						case 1:
							// A single id gives an equality test; ids 4, 7 and 9 give "where
							// rpr.bucket_id in (4, 7, 9)".
							whereClause = string.Format(@"where rpr.bucket_id = {0}", bucketIdList[0]);
							break;
						default:
							string ids = string.Join(", ", bucketIdList.Select(id => id.ToString()).ToArray());
							whereClause = string.Format(@"where rpr.bucket_id in ({0})", ids);
							break;
					}

					sql = string.Format(@"
select 
	rpr.bucket_id
	--,rpr.parent_rule_id
	,en.entity_name as [Source]
	,en.schema_id as [SourceSchemaId]
	,rpr.[master_rule_id] as [Rule Id]
	--,rpr.row_count_per_rule
	,ms.status as [Label]
	,mnh.match_id
	,rpr.entity_id as bucketEntityId
	,mnh.ac_id
	{2} -- key columns
	--,e.*
	,mnh.[actioned] -- if row is a result of Make & Break
from #rows_per_rule rpr
join adm.match_no_hash mnh
	on rpr.bucket_id = mnh.bucket_id
		--and rpr.parent_rule_id = mnh.parent_rule_id
		and rpr.rule_id = mnh.rule_id
		and rpr.quality = mnh.status_id
join adm.matching_status ms
	on rpr.quality = ms.status_id
join adm.mapping_link ml
	on mnh.ac_id = ml.destination_row_id
join mdm._entity en
	on ml.source_entity_id = en.entity_id
join [ldm].[{0}] e -- entity.DatabaseObjectName
	on mnh.ac_id = e.[{3}] -- entity.IdentityAttribute
{1} -- where clause
order by 
	rpr.bucket_id
	, rpr.parent_rule_id
	, rpr.rule_id
", rootEntity.DatabaseObjectName, whereClause, keyColumns, rootEntity.IdentityAttribute.Name);

					table = dal.ExecuteQuery(sql);

					// The temporary table belongs to this connection; the exists check at the
					// top clears one left behind by a failed call.
					dal.ExecuteNonQuery(@"drop table #rows_per_rule");
				}
			}
			catch (Exception ex)
			{
				// Logs the entity id and rethrows. The drop below is skipped on failure, so the
				// exists check at the top of the script handles the table left behind.
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create matching summary for entity id {0}", entityId), ex);
				throw;
			}

			return table;
		}

		/// <summary>
		/// Narrows the detail view to one match of one bucket and one source entity. It joins the
		/// source table as s on its [ac id] column and appends all of s's columns after the key
		/// columns. freezedColumnsCount tells the caller how many leading columns to freeze.
		/// sourceRowValues joins the key values of the first row, or is null when nothing matched.
		/// </summary>
		public static DataTable GetMatchDetails(long destinationEntityId, long bucketId, long matchingRuleId, long matchId, long sourceEntityId, out int freezedColumnsCount, out string sourceRowValues)
		{
			DataTable table = null;

			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					string sql = null;

					// #rows_per_rule is a temporary table of unpivot of rows based on rules
					sql = string.Format(@"
if OBJECT_ID('tempdb..#rows_per_rule') is not null
	drop table #rows_per_rule
go
select 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, r.[master_rule_id]
	, count (mnh.bucket_id) as row_count_per_rule
	, mnh.status_id as quality --, (select top(1) child_rule from adm.child_rules crs where mnh.rule_id = crs.parent_rule_id) as quality
into #rows_per_rule
from adm.match_no_hash mnh
join adm.bucket_no_hash bnh
	on bnh.bucket_id = mnh.bucket_id
join adm.rules r 
	on mnh.rule_id = r.rule_id and r.enabled=1
where 
	bnh.entity_id = {0} -- entity_id, the scope will be required as well
and
	bnh.[bucket_id] = {1} -- bucket_id
group by 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, r.[master_rule_id]
	, mnh.status_id 
go", destinationEntityId, bucketId);

					DDLService ddlService = new DDLService();

					dal.ExecuteNonQueryBatches(SimpleDataAccess.SqlScriptSplitRegEx.Split(sql).ToList());

					Entity rootEntity = ddlService.LDM.Entities.GetByID(destinationEntityId);
					Entity sourceEntity = ddlService.Get<Entity>(sourceEntityId);

					// Builds a bracketed two-part name from the source entity's schema name and
					// its entity name passed through ToDatabaseObjectName; the query joins this
					// table as alias s.
					string sourceFullTableName = string.Format(@"[{0}].[{1}]", sourceEntity.Schema.SchemaName, sourceEntity.EntityName.ToDatabaseObjectName());

					// we need to retrieve key columns from the mapping rule
					string keyColumns = GetKeyColumns(matchingRuleId, dal);
					// Six fixed columns come before the key columns: match_id, actioned,
					// source_entity_id, Source, Rule Id and Label. With three key columns the
					// count is 9.
					freezedColumnsCount = GetKeyColumnsCount(keyColumns) + 6; // count key columns + Source+Rule Id+Label+match_id+actioned+ac_id


					sql = string.Format(@"
select 
	mnh.[match_id], -- unique value
	mnh.[actioned], -- if row is a result of Make & Break
	ml.[source_entity_id]
	,en.entity_name as [Source]
	,rpr.[master_rule_id] as [Rule Id]
	,ms.status as [Label]
	{2} -- key columns
	--,e.*
	,s.*
from #rows_per_rule rpr
join adm.match_no_hash mnh
	on rpr.bucket_id = mnh.bucket_id
		and rpr.parent_rule_id = mnh.parent_rule_id
		and rpr.rule_id = mnh.rule_id
		and rpr.quality = mnh.status_id
join adm.matching_status ms
	on rpr.quality = ms.status_id
join adm.mapping_link ml
	on mnh.ac_id = ml.destination_row_id
join mdm._entity en
	on ml.source_entity_id = en.entity_id
join {3} s -- todo: schema and table
	on ml.source_row_id = s.[ac id] -- todo: field name always ac_id?
join [ldm].[{0}] e -- entity.DatabaseObjectName
	on mnh.ac_id = e.[{1}] -- entity.IdentityAttributejoin adm.matching_status ms
where 
	mnh.status_id < 999 -- no garbage rows
and
	ml.destination_entity_id = {4} -- destinationEntityId
and
	mnh.[match_id] = {5} -- matchId
and
	mnh.[bucket_id] = {6} -- bucket_id
and
	ml.source_entity_id = {7} -- source_entity_id
order by 
	rpr.bucket_id
	, rpr.parent_rule_id
	, rpr.rule_id
", rootEntity.DatabaseObjectName, rootEntity.IdentityAttribute.Name, keyColumns, sourceFullTableName, destinationEntityId, matchId, bucketId, sourceEntityId);

					table = dal.ExecuteQuery(sql);

					// Stays null when the query returns no rows.
					sourceRowValues = null;
					if (table != null && table.Rows.Count > 0 && table.Rows[0] != null)
					{
						// The values taken start at column 6, after the six fixed columns, and
						// stop at the count; with three key columns that is columns 6 to 8, the
						// key values only.
						sourceRowValues = GetSourceRowValues(6, freezedColumnsCount, table.Rows[0]);
					}

					dal.ExecuteNonQuery(@"drop table #rows_per_rule");
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create matching summary for entity id {0} and match id {1}", destinationEntityId, matchId), ex);
				throw;
			}

			return table;
		}

		/// <summary>
		/// An empty keyColumns string splits into one empty element, so the count is 0.
		/// </summary>
		private static int GetKeyColumnsCount(string keyColumns)
		{
			// Counts commas; the text before the first comma is empty, so ",a ,b" gives 2. A comma
			// inside a label makes the count too high.
			return keyColumns.Split(',').Count() - 1; //removing the first one which is empty
		}

		/// <summary>
		/// Joins the string forms of columns startColumn up to, but not including, endColumn,
		/// separated by commas. Equal bounds give an empty string, and DBNull values become empty
		/// entries. The bound check comes before the null-row check.
		/// </summary>
		private static string GetSourceRowValues(int startColumn, int endColumn, DataRow row)
		{
			if (endColumn < startColumn)
			{
				throw new ArgumentException("GetSourceRowValues - EndColumn value is smaller than StartColumn value.");
			}
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			List<string> rowValueList = new List<string>();
			for (int column = startColumn; column < endColumn; column++)
			{
				rowValueList.Add(row[column].ToString());
			}
			return string.Join(",", rowValueList.ToArray());
		}

		/// <summary>
		/// Rebuilds the detail view for a stored override. It reads the overridden entity and row
		/// from adm.override_row, the matching rule (process_id) and action from adm.override, and,
		/// when target is set, swaps in the action's match_to_row_id. The row's source entity then
		/// comes from adm.mapping_link. Each missing lookup throws an Exception naming the table,
		/// which the catch logs and rethrows.
		/// </summary>
		public static DataTable GetMatchDelailsForOverride(long overrideId, bool target, out int freezedColumnsCount)
		{
			DataTable table = null;

			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					string sql = string.Format(@"SELECT entity_id, row_id FROM adm.[override_row] WHERE [override_id] = {0}", overrideId);
					DataTable overideRows = dal.ExecuteQuery(sql);
					if (overideRows == null || overideRows.Rows.Count == 0)
					{
						throw new Exception(string.Format("Missing entry in override_row table for override_id = {0}", overrideId));
					}
					// Only the first override_row is used; direct casts need bigint columns.
					long rootEntityId = (long)overideRows.Rows[0][0];
					long rootRowId = (long)overideRows.Rows[0][1];

					sql = string.Format(@"SELECT process_id, match_action_id FROM adm.[override] WHERE override_id = {0}", overrideId);
					overideRows = dal.ExecuteQuery(sql);
					if (overideRows == null || overideRows.Rows.Count == 0)
					{
						throw new Exception(string.Format("Missing entry in override table for override_id = {0}", overrideId));
					}
					// process_id holds the matching rule id, which ApplyMakeAndBreak stores as
					// ProcessId.
					long matchingRuleId = (long)overideRows.Rows[0][0];
					long matchActionId = (long)overideRows.Rows[0][1];
					// With target set, the row shown is the match-to row of the action, not the
					// overridden row.
					if (target)
					{
						sql = string.Format(@"SELECT match_to_row_id FROM adm.match_action where [match_action_id] = {0}", matchActionId);
						object result = dal.ExecuteScalarQuery(sql);
						if (result != null && result != DBNull.Value)
						{
							rootRowId = (long)result;
						}
						else
						{
							throw new Exception(string.Format("Missing entry in match_action table for match_action_id = {0}", matchActionId));
						}
					}

					// #rows_per_rule is a temporary table of unpivot of rows based on rules
					string rowsPerRuleSql = string.Format(@"
if OBJECT_ID('tempdb..#rows_per_rule') is not null
	drop table #rows_per_rule
go
select 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, count (mnh.bucket_id) as row_count_per_rule
	, mnh.status_id as quality --, (select top(1) child_rule from adm.child_rules crs where mnh.rule_id = crs.parent_rule_id) as quality
into #rows_per_rule
from adm.match_no_hash mnh
join adm.bucket_no_hash bnh
	on bnh.bucket_id = mnh.bucket_id
join adm.rules r on mnh.rule_id = r.rule_id and r.enabled=1
where 
	bnh.[matching_rule_id] = {0} 
group by 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, mnh.status_id
go", matchingRuleId);

					DDLService ddlService = new DDLService();

					dal.ExecuteNonQueryBatches(SimpleDataAccess.SqlScriptSplitRegEx.Split(rowsPerRuleSql).ToList());

					// The source entity is looked up for the chosen row, which is the match-to row
					// when target is set.
					sql = string.Format(@"SELECT source_entity_id FROM adm.[mapping_link] where destination_entity_id = {0} and [destination_row_id] = {1}", rootEntityId, rootRowId);
					object scalar = dal.ExecuteScalarQuery(sql);
					long sourceEntityId = -1;
					if (scalar != null && scalar != DBNull.Value)
					{
						sourceEntityId = (long)scalar;
					}
					else
					{
						throw new Exception(string.Format("Missing entry in mapping_link table for destination_entity_id = {0} and destination_row_id = {1}", rootEntityId, rootRowId));
					}

					Entity rootEntity = ddlService.LDM.Entities.GetByID(rootEntityId);
					Entity sourceEntity = ddlService.Get<Entity>(sourceEntityId);

					string sourceFullTableName = string.Format(@"[{0}].[{1}]", sourceEntity.Schema.SchemaName, sourceEntity.EntityName.ToDatabaseObjectName());

					// we need to retrieve key columns from the mapping rule
					string keyColumns = GetKeyColumns(matchingRuleId, dal);
					// Only Source, Rule Id and Label come before the key columns here, hence +3.
					freezedColumnsCount = GetKeyColumnsCount(keyColumns) + 3; // count key columns + Source+Rule Id+Label

					// Rule Id here is the rule_id from #rows_per_rule; this method's temp table
					// has no master_rule_id column.
					sql = string.Format(@"
select 
	--mnh.[match_id], -- unique value
	--mnh.[actioned], -- if row is a result of Make & Break
	--ml.[source_entity_id],
	en.entity_name as [Source]
	,rpr.rule_id as [Rule Id]
	,ms.status as [Label]
	{2} -- key columns
	--,e.*
	,s.*
from #rows_per_rule rpr
join adm.match_no_hash mnh
	on rpr.bucket_id = mnh.bucket_id
		and rpr.parent_rule_id = mnh.parent_rule_id
		and rpr.rule_id = mnh.rule_id
		and rpr.quality = mnh.status_id
join adm.matching_status ms
	on rpr.quality = ms.status_id
join adm.mapping_link ml
	on mnh.ac_id = ml.destination_row_id
join mdm._entity en
	on ml.source_entity_id = en.entity_id
join {3} s -- todo: schema and table
	on ml.source_row_id = s.[ac id] -- todo: field name always ac_id?
join [ldm].[{0}] e -- entity.DatabaseObjectName
	on mnh.ac_id = e.[{1}] -- entity.IdentityAttributejoin adm.matching_status ms
where 
	mnh.status_id < 999 -- no garbage rows
and
	ml.destination_entity_id = {4} -- destinationEntityId
and
	ml.source_entity_id = {5} -- source_entity_id
and 
	ml.[destination_row_id] = {6}
order by 
	rpr.bucket_id
	, rpr.parent_rule_id
	, rpr.rule_id
", rootEntity.DatabaseObjectName, rootEntity.IdentityAttribute.Name, keyColumns, sourceFullTableName, rootEntityId, sourceEntityId, rootRowId);

					table = dal.ExecuteQuery(sql);

					dal.ExecuteNonQuery(@"drop table #rows_per_rule");
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create matching summary for override_id {0}", overrideId), ex);
				throw;
			}

			return table;
		}

		/// <summary>
		/// Works out which review actions fit a bucket, using ids 1 to 4, the same values that
		/// GetActiveOverrides reads as match_action_type_id. The query gives one row per parent
		/// rule, status and rule group. For a non-garbage bucket with one group of 2 rows of status
		/// 1, the list is Make, Break, Disregard. A bucket with no match rows offers only Make.
		/// </summary>
		public static List<MatchAction> GetActionsForBucket(long matchingRuleId, long bucketId)
		{
			List<MatchAction> actions;

			using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
			{
				actions = new List<MatchAction>();
				// Make is always offered.
				actions.Add(new MatchAction() { MatchActionId = 1, MatchActionName = "Make" });

				
				string sql = string.Format(@"
select 
	 count (mnh.bucket_id) as [NoRows]
	--, (select top(1) child_rule from adm.child_rules crs where mnh.rule_id = crs.parent_rule_id) as [Quality] -- [Good Match] = 1
	, mnh.status_id -- [Good Match] = 1
	, bnh.[garbage_bucket] as [IsGarbage]
from adm.match_no_hash mnh
join adm.bucket_no_hash bnh
	on mnh.bucket_id = bnh.bucket_id
where 
	bnh.[matching_rule_id] = {0}
and 
	mnh.[bucket_id] = {1}
group by 
	  mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.status_id
	, mnh.rule_id
	, bnh.[garbage_bucket]", matchingRuleId, bucketId);
				DataTable columns = dal.ExecuteQuery(sql);
				// if result is more than one row, break action is possible (min rows = 1)
				if (columns.Rows.Count > 1)
				{
					actions.Add(new MatchAction() { MatchActionId = 2, MatchActionName = "Break" });
				}
				// if quality is different than 1, confirm action is possible [Good Match] = 1
				foreach (DataRow row in columns.Rows)
				{
					// A direct cast needs count() to come back as int; a bigint result throws.
					int count = (int)row[0];
					int quality = Convert.ToInt32(row[1]);
					// garbage_bucket is cast straight to bool, so it must come back as a non-null
					// bit.
					bool isGarbage = (bool)row[2];

					// The Where checks keep each action at most once, however many groups qualify.
					if (count > 1)
					{
						if (actions.Where(a => a.MatchActionId == 2).Count() == 0)
						{
							actions.Add(new MatchAction() { MatchActionId = 2, MatchActionName = "Break" });
						}
					}

					if (quality != 1)
					{
						if (actions.Where(a => a.MatchActionId == 3).Count() == 0)
						{
							actions.Add(new MatchAction() { MatchActionId = 3, MatchActionName = "Confirm" });
						}
					}

					if (!isGarbage)
					{
						if (actions.Where(a => a.MatchActionId == 4).Count() == 0)
						{
							actions.Add(new MatchAction() { MatchActionId = 4, MatchActionName = "Disregard" });
						}
					}
				}
			}

			return actions;
		}

		/// <summary>
		/// Counts match rows, not distinct buckets, for the given entities, so a bucket holding 3
		/// rows adds 3. Any failure, including a null list or an empty list that leaves "IN ()", is
		/// swallowed and returns 0.
		/// </summary>
		private static int GetBucketsCount(List<long> ids, SqlConnection connection)
		{
			long bucketsCount = 0;
			try
			{
				string idList = string.Join(", ", ids.Select(id => id.ToString()).ToArray());
				string sql = string.Format("SELECT count(*) FROM adm.match_no_hash m INNER JOIN adm.bucket_no_hash b ON b.bucket_id = m.bucket_id WHERE b.entity_id IN ({0})",
							                idList);
				// GenericModify runs the statement as ExecuteScalar on the connection it is given;
				// the result is converted to long and then narrowed to int on return.
				bucketsCount = Convert.ToInt64(DataAccessGenericHelper.GenericModify(sql,
									 DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection));
			}
			catch
			{
			}
			return (int)bucketsCount;
		}

		/// <summary>
		/// Returns the distinct source entities that feed one destination row in one bucket,
		/// limited to one schema. Labels fall back to names through COALESCE, and the SchemaId
		/// comes from the parameter, not from the query. No rows give an empty list.
		/// </summary>
		public static List<EntityView> GetSourceEntitiesOfInterestForBucketRow(long entityId, long schemaId, long bucketId, long acId)
		{
			List<EntityView> sourceEntities = null;
			using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
			{
				string sqlGetDistinctSourceEntities = string.Format(@"
select
	distinct(ml.source_entity_id), COALESCE(e.entity_label, e.entity_name) as entity_label, COALESCE(s.schema_label, s.schema_name) as schema_label
from adm.mapping_link ml
join adm.match_no_hash mnh
	on ml.destination_row_id = mnh.ac_id 
join adm.[bucket_no_hash] bnh
	on mnh.bucket_id = bnh.[bucket_id]
join mdm._entity e
	on e.entity_id = ml.source_entity_id
join mdm.[_schema] s 
	on e.[schema_id] = s.[schema_id]
where 
	ml.[destination_entity_id] = {0}
and
	s.[schema_id] = {1} -- s.[schema_label]
and
	bnh.[bucket_id] = {2}
and 
	mnh.[ac_id] = {3}", entityId, schemaId, bucketId, acId);


				DataTable table = dal.ExecuteQuery(sqlGetDistinctSourceEntities);

				sourceEntities = new List<EntityView>();
				foreach (DataRow row in table.Rows)
				{
					// The casts expect bigint ids and non-null labels.
					long sourceEntityId = (long)row[0];
					string entityLabel = (string)row[1];
					string schemaLabel = (string)row[2];
					sourceEntities.Add(new EntityView() { EntityId = sourceEntityId, SchemaLabel = schemaLabel, EntityLabel = entityLabel, SchemaId = schemaId });
				}
			}
			return sourceEntities;
		}

		/// <summary>
		/// Returns the distinct source entities behind the matched rows, with their schema.
		/// ignoreMatchingScope widens the scope from one matching rule's buckets to every bucket of
		/// the entity. Here the schema id is read from each row, unlike the bucket-row variant.
		/// </summary>
		public static List<EntityView> GetSourceEntitiesOfInterest(long entityId, long matchingRuleId, bool ignoreMatchingScope)
		{
			List<EntityView> sourceEntities = null;
			using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
			{
				string currentMatchingRuleFilter = string.Empty;
				if (ignoreMatchingScope)
				{
					currentMatchingRuleFilter = string.Format("where bnh.[entity_id] = {0}", entityId);
				}
				else
				{
					currentMatchingRuleFilter = string.Format("where bnh.[matching_rule_id] = {0}", matchingRuleId);
				}

				string sqlGetDistinctSourceEntities = string.Format(@"
select
	distinct(ml.source_entity_id), COALESCE(e.entity_label, e.entity_name) as entity_label, COALESCE(s.schema_label, s.schema_name) as schema_label, s.[schema_id]
from adm.mapping_link ml
join adm.match_no_hash mnh
	on ml.destination_row_id = mnh.ac_id 
join adm.[bucket_no_hash] bnh
	on mnh.bucket_id = bnh.[bucket_id]
join mdm._entity e
	on e.entity_id = ml.source_entity_id
join mdm.[_schema] s 
	on e.[schema_id] = s.[schema_id]
{0}", currentMatchingRuleFilter);
				DataTable table = dal.ExecuteQuery(sqlGetDistinctSourceEntities);

				sourceEntities = new List<EntityView>();
				foreach (DataRow row in table.Rows)
				{
					long sourceEntityId = (long)row[0];
					string entityLabel = (string)row[1];
					string schemaLabel = (string)row[2];
					long schemaId = (long)row[3];
					sourceEntities.Add(new EntityView() { EntityId = sourceEntityId, SchemaLabel = schemaLabel, EntityLabel = entityLabel, SchemaId = schemaId });
				}
			}
			return sourceEntities;
		}

		/// <summary>
		/// Gets rows for chosen source entity from buckets with choice.
		/// </summary>
		/// <param name="destinationEntityId"></param>
		/// <param name="matchingRuleId"></param>
		/// <param name="ignoreMatchingScope"></param>
		/// <param name="sourceEntityId"></param>
		/// <returns></returns>
		public static DataTable GetChoiceRowsForSourceEntity(long destinationEntityId, long matchingRuleId, bool ignoreMatchingScope, long sourceEntityId, out int freezedColumnsCount)
		{
			// The result starts with match_id, ac_id, source_entity_id, Source, bucket_id, Rule Id
			// and Label, then the key columns and every column of the source table s. Only active,
			// non-garbage rows are included, ordered by bucket, rule and ac_id.
			DataTable table = null;
			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					#region rows_per_rule definition
					string currentMatchingRuleFilter = string.Empty;
					if (ignoreMatchingScope)
					{
						currentMatchingRuleFilter = string.Format("bnh.[entity_id] = {0}", destinationEntityId);
					}
					else
					{
						currentMatchingRuleFilter = string.Format("bnh.[matching_rule_id] = {0}", matchingRuleId);
					}

					// #rows_per_rule is a temporary table of unpivot of rows based on rules
					string sql = string.Format(@"
if OBJECT_ID('tempdb..#rows_per_rule') is not null
	drop table #rows_per_rule
go
select 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, r.[master_rule_id]
	, count (mnh.bucket_id) as row_count_per_rule
	, mnh.status_id as quality --, (select top(1) child_rule from adm.child_rules crs where mnh.rule_id = crs.parent_rule_id) as quality
	, bnh.[entity_id]
	, bnh.[matching_rule_id]
into #rows_per_rule
from adm.match_no_hash mnh
join adm.bucket_no_hash bnh
	on mnh.bucket_id = bnh.bucket_id
join adm.rules r on mnh.rule_id = r.rule_id and r.enabled=1
where 
	mnh.status_id < 999 -- no garbage rows
and
	{0}
group by 
	mnh.bucket_id
	, mnh.parent_rule_id
	, mnh.rule_id
	, bnh.[entity_id]
	, bnh.[matching_rule_id]
	, r.[master_rule_id]
	, mnh.status_id
go", currentMatchingRuleFilter);
					#endregion

					DDLService ddlService = new DDLService();

					// #rows_per_rule carries entity_id and matching_rule_id here, so the second
					// filter can be applied on it.
					dal.ExecuteNonQueryBatches(SimpleDataAccess.SqlScriptSplitRegEx.Split(sql).ToList());

					Entity rootEntity = ddlService.LDM.Entities.GetByID(destinationEntityId);
					Entity sourceEntity = ddlService.Get<Entity>(sourceEntityId);

					string sourceFullTableName = string.Format(@"[{0}].[{1}]", sourceEntity.Schema.SchemaName, sourceEntity.EntityName.ToDatabaseObjectName());

					// The outer filter is rebuilt for the final query: across the whole entity it
					// filters mapping_link on the destination entity, otherwise #rows_per_rule on
					// the matching rule.
					if (ignoreMatchingScope)
					{
						currentMatchingRuleFilter = string.Format("ml.destination_entity_id = {0}", destinationEntityId);
					}
					else
					{
						currentMatchingRuleFilter = string.Format("rpr.[matching_rule_id] = {0}", matchingRuleId);
					}

					// we need to retrieve key columns from the mapping rule
					string keyColumns = GetKeyColumns(matchingRuleId, dal);
					// Seven fixed columns come before the key columns: match_id, ac_id,
					// source_entity_id, Source, bucket_id, Rule Id and Label.
					freezedColumnsCount = GetKeyColumnsCount(keyColumns) + 7; // count key columns + Source+bucket_id+Rule Id+Label+|+match_id+ac_id
					sql = string.Format(@"
select 
	mnh.[match_id] -- unique value
	,mnh.ac_id 	
	,ml.[source_entity_id]    
	,en.entity_name as [Source]
	,rpr.[bucket_id]
	,rpr.[master_rule_id] as [Rule Id]
	,ms.status as [Label]
	{2} -- key columns
	,s.*
from #rows_per_rule rpr
join adm.match_no_hash mnh
	on rpr.bucket_id = mnh.bucket_id
		and rpr.parent_rule_id = mnh.parent_rule_id
		and rpr.rule_id = mnh.rule_id
		and rpr.quality = mnh.status_id
join adm.matching_status ms
	on rpr.quality = ms.status_id
join adm.mapping_link ml
	on mnh.ac_id = ml.destination_row_id
join mdm._entity en
	on ml.source_entity_id = en.entity_id
join {3} s -- todo: schema and table
	on ml.source_row_id = s.[ac id] -- todo: field name always ac_id?
join [ldm].[{0}] e -- entity.DatabaseObjectName
	on mnh.ac_id = e.[{1}] -- entity.IdentityAttribute join
where 
	mnh.status_id < 999 -- no garbage rows
and mnh.bucket_is_active='1' 
and
	{4}
order by 
	rpr.bucket_id
	, rpr.parent_rule_id
	, rpr.rule_id
	, mnh.ac_id 
", rootEntity.DatabaseObjectName, rootEntity.IdentityAttribute.Name, keyColumns, sourceFullTableName, currentMatchingRuleFilter);

					table = dal.ExecuteQuery(sql);

					dal.ExecuteNonQuery(@"drop table #rows_per_rule");
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create matching summary for entity id {0} and matching rule id {1} and source entity id {2}", 
						destinationEntityId, matchingRuleId, sourceEntityId), ex);
				throw;
			}
			return table;
		}

		/// <summary>
		/// Turns a review action into a saved override and applies it at once. The rule is found by
		/// its master id, and then the MatchRule whose AlternateId equals matchRuleId. The override
		/// records the alternate id as SourceRuleId, while the ActionRow applied now carries that
		/// MatchRule's Id. The returned id is the override id, or -1 when nothing was saved.
		/// </summary>
		public static long ApplyMakeAndBreak(MatchActionType action, string userName, long matchingRuleId, long matchRuleId, long sourceEntityId, long sourceRowId, long sourceBucketId, long destinationRowId, long destinationBucketId, string sourceRowValues, DateTime? expirationDate,
			string description)
		{
			long overrideId = -1;

            Context context = ContextHelper.GetContextById((int)ContextType.Matching);
            // In the UseForEyes context no override is saved and -1 is returned.
            if (!context.UseForEyes)
            {
                MatchingRuleHelper helper = new MatchingRuleHelper();

                MatchingRule matchingRule = helper.GetMatchingRuleByMasterRuleId((int)matchingRuleId);
                MatchRule matchingRuleForProcess = matchingRule.MatchRules.Where(m => m.AlternateId == matchRuleId).FirstOrDefault();

                if (matchingRuleForProcess == null)
                {
                    LoggingManager.LogGalveVoBusinessError(string.Format("ApplyMakeAndBreak - missing MatchKey = {0}, MatchingRuleId = {1}", matchRuleId, matchingRuleId));
                    // -1 means no override was made; callers treat positive ids as success.
                    return overrideId;
                }

                // ProcessId and ProcessName identify the matching rule. MatchToRowId holds the
                // destination row that Make later reads back as match_to_row_id.
                OverrideDefinition ovrrideDefinition = new OverrideDefinition()
                {
                    ActiveDate = DateTime.Now,
                    ActivityId = (int)ActivityType.Matching,
                    OriginalValue = sourceRowValues,
                    ProcessId = matchingRuleId,
                    ProcessName = matchingRule.Name,
                    SourceDataChange = true,
                    SourceRuleId = matchRuleId,
                    SourceRuleName = matchingRuleForProcess.AttributesAsText,
                    UserId = userName,
                    ActionTypeId = (int)action,
                    MatchToRowId = destinationRowId
                };

                ovrrideDefinition.Description = description;
                // A null or empty description becomes the action's enum name, for example "Break".
                if (string.IsNullOrEmpty(ovrrideDefinition.Description))
                {
                    ovrrideDefinition.Description = Enum.GetName(typeof(MatchActionType), action);
                }

                // Without a value ExpireDate keeps whatever the OverrideDefinition sets by
                // default.
                if (expirationDate.HasValue)
                {
                    ovrrideDefinition.ExpireDate = expirationDate.Value;
                }

                ActionRow row = new ActionRow()
                {
                    Action = action,
                    SourceRowId = sourceRowId,
                    DestinationRowId = destinationRowId,
                    DestinationBucketId = destinationBucketId,
                    MatchingRuleId = matchingRuleId,
                    MatchRuleId = matchingRuleForProcess.Id,
                    SourceBucketId = sourceBucketId
                };

                overrideId = ApplyActionToRow(row, ovrrideDefinition, sourceEntityId);
            }
            return overrideId;
		}

		/// <summary>
		/// Saves one override that covers a single source row and returns the id from the response.
		/// Callers treat an id above zero as saved.
		/// </summary>
		private static long SaveOverride(OverrideDefinition ovrrideDefinition, long sourceEntityId, long sourceRowId)
		{
			OverrideService overrideService = new OverrideService();

			SaveOverrideRequest request = new SaveOverrideRequest()
			{
				OverrideDefinition = ovrrideDefinition,
				SourceEntityId = sourceEntityId,
				SourceRowIds = new List<long>()
				{ 
					sourceRowId 
				}
			};

			SaveOverrideResponse response = overrideService.SaveOverride(request);

			return response.OverrideId;
		}

		/// <summary>
		/// Dispatches one action. Make, Break and Disregard save the override first and change
		/// match rows only when the id is above zero. Confirm goes through CompositeConfirmAction,
		/// which saves its own override. An unlisted action saves nothing and returns -1.
		/// </summary>
		public static long ApplyActionToRow(ActionRow row, OverrideDefinition ovrrideDefinition, long sourceEntityId)
		{

			long overrideId = -1;
			switch (row.Action)
			{
				case MatchActionType.Make:
					overrideId = SaveOverride(ovrrideDefinition, sourceEntityId, row.SourceRowId);
					// The match table is changed only after the override is saved with an id above
					// zero, so every change can be replayed.
					if (overrideId > 0)
					{
						MakeAction(row.DestinationRowId, row.SourceRowId, row.MatchRuleId);
					}
					break;
				case MatchActionType.Break:
					overrideId = SaveOverride(ovrrideDefinition, sourceEntityId, row.SourceRowId);
					if (overrideId > 0)
					{
						BreakAction(row.SourceRowId, row.DestinationBucketId, overrideId, row.MatchRuleId);
					}
					break;
				case MatchActionType.Confirm:
					overrideId = CompositeConfirmAction(row.SourceRowId, row.MatchRuleId, row.SourceBucketId, ovrrideDefinition, sourceEntityId);
					break;
				case MatchActionType.Disregard:
					overrideId = SaveOverride(ovrrideDefinition, sourceEntityId, row.SourceRowId);
					if (overrideId > 0)
					{
						DisregardAction(row.SourceRowId, row.DestinationBucketId, overrideId, row.MatchRuleId, row.SourceBucketId);
					}
					break;
				default:
					break;
			}
			return overrideId;
		}

		/// <summary>
		/// Confirm is replayed through ConfirmAction alone; the composite step that also disregards
		/// the row's other buckets runs only when the action is first applied.
		/// </summary>
		public static void ApplyActionToRows(List<ActionRow> rows)
		{
			// Replays saved overrides without saving them again; the ids already stored on each
			// row are reused.
			foreach (ActionRow row in rows)
			{
				switch (row.Action)
				{
					case MatchActionType.Make:
						MakeAction(row.DestinationRowId, row.SourceRowId, row.MatchRuleId);
						break;
					case MatchActionType.Break:
						BreakAction(row.SourceRowId, row.DestinationBucketId, row.OverrideId, row.MatchRuleId);
						break;
					case MatchActionType.Confirm:
						ConfirmAction(row.SourceRowId, row.MatchRuleId, row.SourceBucketId, row.OverrideId);
						break;
					case MatchActionType.Disregard:
						DisregardAction(row.SourceRowId, row.DestinationBucketId, row.OverrideId, row.MatchRuleId, row.SourceBucketId);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Every action statement runs as one batch on a new connection, with no explicit
		/// transaction here. For example, source row 500 and destination row 200 sitting in bucket
		/// 7 for rule 3: row 500 leaves all its rule-3 buckets and is added to bucket 7 with status
		/// 1 and actioned 1. When the destination row has no rule-3 rows, the source row is only
		/// removed.
		/// </summary>
		private static void MakeAction(long destinationRowId, long sourceRowId, long matchRuleId)
		{
			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					// The row is removed from every bucket for this rule, then added with status 1
					// to each bucket where the destination row sits for this rule under an enabled parent rule.
					string sql = string.Format(@"
						DELETE FROM adm.match_no_hash WHERE ac_id = {0} AND rule_id = {1};

						INSERT INTO adm.[match_no_hash](bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned)
						SELECT bucket_id, {0}, parent_rule_id, mnh.rule_id, 1, 1 FROM adm.[match_no_hash] mnh
						JOIN adm.rules r ON mnh.parent_rule_id = r.[rule_id]
						WHERE [ac_id] = {2} AND mnh.rule_id = {1} AND r.[enabled] = 1", sourceRowId, matchRuleId, destinationRowId);

					dal.ExecuteNonQuery(sql);
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create break action for AcId = {0}, and MatchRuleId = {1} and DestinationRowId = {2}", sourceRowId, matchRuleId, destinationRowId), ex);
				throw;
			}
		}

		/// <summary>
		/// Moves a row out of its buckets for one rule. With no usable destination bucket it
		/// creates a new bucket inside a transaction. The new bucket takes the entity and matching
		/// rule of a bucket that holds the row, the row is added with status 1 for each enabled
		/// parent rule, and the match key's attribute values are copied in. Otherwise the row goes
		/// into the given bucket. Either way its other buckets for the rule lose it.
		/// </summary>
		private static void BreakAction(long acId, long? destinationBucketId, long? overrideId, long matchRuleId)
		{
			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					string sql = string.Empty;
					string matchActionUpdateSql = string.Empty;
					bool destinationBucketRuleIsEnabled = false;
					// The enabled lookup runs only when an id was passed in.
					if (destinationBucketId != null)
					{
						destinationBucketRuleIsEnabled = IsBucketRuleEnalbed((long)destinationBucketId, dal);
					}
					
					// A new bucket is created only when no destination bucket was given (null or
					// -1) and no enabled rule backs it; a non-null id such as -1 still runs the
					// enabled-rule lookup first.
					if ((destinationBucketId == null || destinationBucketId == -1) && (!destinationBucketRuleIsEnabled))
					{
						// creating new bucket
						LogicEngineAdmin logicManager = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
						// The match rule is loaded by version id, and only its attribute names are
						// used, to decide which bucket attribute values the new bucket copies.
						LogicRule matchingRule = logicManager.GetRuleByVersionId((int)matchRuleId);
						MatchRule matchKey = new MatchRule(matchingRule);

						// The new bucket id is max(bucket_id) + 1, read and used inside one batch;
						// with buckets 1..40 the new bucket is 41. On an empty table max is null,
						// so @id and the inserts that use it become null.
						sql = @"
						DECLARE @id BIGINT

						BEGIN TRANSACTION

						SET @id = (SELECT max(bucket_id) FROM adm.bucket_no_hash WITH (UPDLOCK, HOLDLOCK)) + 1

						INSERT INTO adm.bucket_no_hash(bucket_id, entity_id, matching_rule_id, garbage_bucket) 
							SELECT top 1 @id, entity_id, matching_rule_id, 0 FROM adm.bucket_no_hash bnh join adm.match_no_hash mnh on bnh.bucket_id = mnh.bucket_id where mnh.ac_id = {0}

						INSERT INTO adm.match_no_hash(bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned)
							SELECT DISTINCT @id, {0}, mnh.parent_rule_id, {1}, 1, 1 FROM adm.bucket_no_hash bnh 
								join adm.match_no_hash mnh on bnh.bucket_id = mnh.bucket_id 
								join adm.rules r on r.rule_id = mnh.parent_rule_id 
							where mnh.ac_id = {0} and r.enabled = 1

						INSERT INTO adm.[bucket_attribute_value](bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id)
							SELECT @id, attribute_id, attribute_value, parent_rule_id, rule_id FROM adm.bucket_attribute_value 
								WHERE [bucket_id] = 
										(SELECT top 1 bnh.bucket_id FROM adm.bucket_no_hash bnh join adm.match_no_hash mnh on bnh.bucket_id = mnh.bucket_id where mnh.ac_id = {0})
									  AND -- check which attributes we need to copy for new bucket
									  [attribute_id] IN 
										(SELECT attribute_id FROM mdm._attribute a
											JOIN mdm._attribute_group g ON a.attribute_group_id = g.attribute_group_id
											JOIN mdm._entity e ON g.entity_id = e.entity_id
											JOIN mdm._schema s ON e.schema_id = s.schema_id
											WHERE 
												s.schema_name = 'ldm' 
												AND a.attribute_name IN ({3}))

						DELETE FROM adm.match_no_hash WHERE ac_id = {0} AND rule_id = {1} AND bucket_id <> @id;

						{2}

						COMMIT TRANSACTION";

						// On the first run the new bucket id is stored as the action's
						// destination_bucket_id. Later replays read it back through
						// GetActiveOverrides and, because it is no longer null or -1, move the row
						// into that same bucket instead of creating another.
						if (overrideId != null)
						{
							matchActionUpdateSql = string.Format(@"update adm.match_action 
								set destination_bucket_id = @id
							  where
								match_action_id = (select match_action_id from adm.override where override_id = {0})", overrideId);
						}

						// Turns the match key's attributes into the list that fills the
						// attribute_name IN clause.
						string keyColumns = ListUtils.ToSqlStringList(matchKey.Attributes.Cast<object>().ToList());
						// Placeholders are filled only after matchActionUpdateSql is built: {2} becomes the
						// match_action update, which uses @id and so must share the batch that
						// declares it.
						sql = string.Format(sql, acId, matchRuleId, matchActionUpdateSql, keyColumns);
					}
					else
					{
						// retrieving existing bucket
						sql = @"
						DECLARE @id BIGINT

						SET @id = {0}

						INSERT INTO adm.match_no_hash(bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned)
							SELECT DISTINCT @id, {1}, mnh.parent_rule_id, {2}, 1, 1 FROM adm.bucket_no_hash bnh 
								join adm.match_no_hash mnh on bnh.bucket_id = mnh.bucket_id 
								join adm.rules r on r.rule_id = mnh.parent_rule_id 
							where mnh.ac_id = {1} and r.enabled = 1

						DELETE FROM adm.match_no_hash WHERE ac_id = {1} AND rule_id = {2} AND bucket_id <> @id;";

						// The destination bucket replaces @id, so the row is inserted there once
						// per enabled parent rule it currently has before its other rows for the
						// rule are deleted.
						sql = string.Format(sql, destinationBucketId, acId, matchRuleId);

						/* 
						 * we do not need to update bucket because targeted row already exist - both old and new one (destinationrow)
						 */
					}

					dal.ExecuteNonQuery(sql);
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create break action for AcId = {0}, and MatchRuleId = {1}", acId, matchRuleId), ex);
				throw;
			}
		}

		/// <summary>
		/// Marks the row as a good, actioned match (status 1) in one bucket for the rule and
		/// records that bucket as the action's source_bucket_id. Note the format order: {0} is the
		/// rule id and {1} the row id.
		/// </summary>
		private static void ConfirmAction(long acId, long matchRuleId, long sourceBucketId, long? overrideId)
		{
			// Without a stored override the match_action row cannot be updated, so nothing is
			// changed.
			if (overrideId == null || overrideId <= 0)
			{
				LoggingManager.LogGalveVoBusinessError("Make & Break - ConfirmAction overrideId is null!");
				return;
			}

			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					string sql = string.Format(@"
						UPDATE adm.[match_no_hash] SET 
							[status_id] = 1,
							[actioned] = 1
						WHERE 
							[ac_id] = {1}
						AND
							[rule_id] = {0}
						AND 
							[bucket_id] = {2};

						UPDATE adm.match_action 
								SET source_bucket_id = {2}
							  WHERE
								match_action_id = (SELECT match_action_id FROM adm.override WHERE override_id = {3})", matchRuleId, acId, sourceBucketId, overrideId);

					dal.ExecuteNonQuery(sql);
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create break action for AcId = {0}, and MatchRuleId = {1}", acId, matchRuleId), ex);
				throw;
			}
		}

		/// <summary>
		/// Saves the Confirm override first and does nothing else when the id is not above zero.
		/// The returned id is the Confirm override's, even when sub-overrides fail to save. The dal
		/// here is used only for the ambiguity and bucket lookups; each action opens its own
		/// connection.
		/// </summary>
		private static long CompositeConfirmAction(long acId, long matchRuleId, long sourceBucketId, OverrideDefinition ovrrideDefinition, long sourceEntityId)
		{
			long overrideId = -1;

			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					overrideId = SaveOverride(ovrrideDefinition, sourceEntityId, acId);
					if (overrideId > 0)
					{
						// Ambiguity means the row sits in more than one non-garbage bucket for
						// this rule. Confirming one bucket then saves a separate Disregard
						// override for every other bucket; with buckets 7, 9 and 12 and source 9,
						// buckets 7 and 12 are disregarded.
						if (IsAmbiguity(acId, matchRuleId, dal))
						{
							ConfirmAction(acId, matchRuleId, sourceBucketId, overrideId);

							// find other destinaztion buckets
							List<long> destinationBucketIds = GetAllBucketsForRowId(acId, matchRuleId, dal);
							// The confirmed bucket must be taken out first, or it would be
							// disregarded as well.
							destinationBucketIds.Remove(sourceBucketId);

							int actionType = (int)MatchActionType.Disregard;
							string actionName = Enum.GetName(typeof(MatchActionType), MatchActionType.Disregard);
							foreach (long destinationBucketId in destinationBucketIds)
							{
								// The same definition object is reused for each sub-override, so
								// the caller's definition is left holding the Disregard values
								// after this loop.
								ovrrideDefinition.ActiveDate = DateTime.Now;
								ovrrideDefinition.ActionTypeId = actionType;
								ovrrideDefinition.MatchToRowId = -1;
								ovrrideDefinition.Description = actionName;
								long subOverrideId = SaveOverride(ovrrideDefinition, sourceEntityId, acId);
								if (subOverrideId > 0)
								{
									// A null destination sends DisregardAction down the
									// new-garbage-bucket branch for each other bucket.
									DisregardAction(acId, null, subOverrideId, matchRuleId, destinationBucketId);
								}
							}
						}
						else
						{
							ConfirmAction(acId, matchRuleId, sourceBucketId, overrideId);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create break action for AcId = {0} and MatchRuleId = {1} and SourceBucketId = {2}", acId, matchRuleId, sourceBucketId), ex);
				throw;
			}
			return overrideId;
		}

		/// <summary>
		/// Moves a row out of one source bucket into garbage. Without a usable destination bucket
		/// it creates a new bucket flagged garbage_bucket = 1, copied from the source bucket. For
		/// example, row 500 in bucket 9 becomes a status-999 row in new bucket 41 and leaves bucket
		/// 9. The match_action then records 41 as destination and 9 as source. With an existing
		/// destination bucket the same status-999 move targets that bucket.
		/// </summary>
		private static void DisregardAction(long acId, long? destinationBucketId, long? overrideId, long matchRuleId, long sourceBucketId)
		{
			try
			{
				using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
				{
					string sql = string.Empty;
					string matchActionUpdateSql = string.Empty;

					bool destinationBucketRuleIsEnabled = false;
					if (destinationBucketId != null)
					{
						destinationBucketRuleIsEnabled = IsBucketRuleEnalbed((long)destinationBucketId, dal);
					}

					// Same bucket choice as in BreakAction, but the new bucket is marked
					// garbage_bucket = 1 and the row gets status 999, which the summary and detail
					// queries treat as garbage.
					if ((destinationBucketId == null || destinationBucketId == -1) && (!destinationBucketRuleIsEnabled))
					{
						// creating new bucket
						sql = @"
						DECLARE @id BIGINT

						BEGIN TRANSACTION

						SET @id = (SELECT max(bucket_id) FROM adm.bucket_no_hash WITH (UPDLOCK, HOLDLOCK)) + 1

						INSERT INTO adm.bucket_no_hash(bucket_id, entity_id, matching_rule_id, garbage_bucket) 
							SELECT top 1 @id, entity_id, matching_rule_id, 1 FROM adm.bucket_no_hash bnh JOIN adm.match_no_hash mnh ON bnh.bucket_id = mnh.bucket_id WHERE mnh.ac_id = {0} AND bnh.bucket_id = {3}
			  
						INSERT INTO adm.match_no_hash(bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned)
							SELECT DISTINCT @id, {0}, mnh.parent_rule_id, {1}, 999, 1 FROM adm.bucket_no_hash bnh 
								JOIN adm.match_no_hash mnh ON bnh.bucket_id = mnh.bucket_id 
								JOIN adm.rules r ON r.rule_id = mnh.parent_rule_id 
							WHERE mnh.ac_id = {0} AND r.enabled = 1 AND mnh.bucket_id = {3}

						DELETE FROM adm.match_no_hash WHERE ac_id = {0} AND rule_id = {1} AND bucket_id <> @id AND bucket_id = {3};

						{2}

						COMMIT TRANSACTION";

						if (overrideId != null)
						{
							matchActionUpdateSql = string.Format(@"UPDATE adm.match_action 
									SET destination_bucket_id = @id, source_bucket_id = {1}
								  WHERE
									match_action_id = (SELECT match_action_id FROM adm.override WHERE override_id = {0})", overrideId, sourceBucketId);
						}

						// Placeholder {3} is the source bucket, which limits both the insert and
						// the delete to that one bucket, so other buckets of the row are left
						// alone.
						sql = string.Format(sql, acId, matchRuleId, matchActionUpdateSql, sourceBucketId);
					}
					else
					{
						// retrieving existing bucket

						sql = @"
						DECLARE @id BIGINT

						SET @id = {0}

						INSERT INTO adm.match_no_hash(bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned)
							SELECT DISTINCT @id, {1}, mnh.parent_rule_id, {2}, 999, 1 FROM adm.bucket_no_hash bnh 
								JOIN adm.match_no_hash mnh ON bnh.bucket_id = mnh.bucket_id 
								JOIN adm.rules r ON r.rule_id = mnh.parent_rule_id 
							WHERE mnh.ac_id = {1} AND r.enabled = 1 AND mnh.bucket_id = {3};

						DELETE FROM adm.match_no_hash WHERE ac_id = {1} AND rule_id = {2} AND bucket_id <> @id AND bucket_id = {3};";

						sql = string.Format(sql, destinationBucketId, acId, matchRuleId, sourceBucketId);


						/* 
						 * we do not need to update bucket because targeted row already exist - both old and new one (destinationrow)
						 */
					}

					dal.ExecuteNonQuery(sql);
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Failed to create break action for AcId = {0}, and MatchRuleId = {1}", acId, matchRuleId), ex);
				throw;
			}
		}
		
		/// <summary>
		/// Counts the distinct buckets holding the row for the rule, under enabled parent rules and
		/// without status 999. Two or more count as ambiguous. A failed lookup returns false, so
		/// CompositeConfirmAction falls back to a plain confirm.
		/// </summary>
		private static bool IsAmbiguity(long acId, long matchRuleId, SimpleDataAccess dal)
		{
			try
			{
				string sql = string.Format(@"
					SELECT COUNT(DISTINCT bucket_id) FROM adm.match_no_hash mnh 
					INNER JOIN adm.rules r ON mnh.parent_rule_id = r.rule_id
					WHERE mnh.ac_id = {0} AND mnh.rule_id = {1} AND r.enabled = 1 AND mnh.status_id != 999", acId, matchRuleId);
				object value = dal.ExecuteScalarQuery(sql);

				if (value != null && value != DBNull.Value)
				{
					long count = Convert.ToInt64(value);
					if (count > 1)
					{
						return true;
					}
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Uses the same filter as IsAmbiguity but returns the bucket ids. DISTINCT and GROUP BY
		/// both keep each id once. Unlike IsAmbiguity, a failure is logged and rethrown. The cast
		/// expects bucket_id to be bigint.
		/// </summary>
		private static List<long> GetAllBucketsForRowId(long acId, long matchRuleId, SimpleDataAccess dal)
		{
			List<long> bucketIds = new List<long>();
			try
			{
				string sql = string.Format(@"
					SELECT DISTINCT bucket_id FROM adm.match_no_hash mnh 
					INNER JOIN adm.rules r ON mnh.parent_rule_id = r.rule_id
					WHERE mnh.ac_id = {0} AND mnh.rule_id = {1} AND r.enabled = 1 AND mnh.status_id != 999
					GROUP BY bucket_id", acId, matchRuleId);
				DataTable table = dal.ExecuteQuery(sql);
				foreach (DataRow row in table.Rows)
				{
					long bucketId = (long)row[0];
					bucketIds.Add(bucketId);
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Exception in GetAllBucketsForRowId for Activity.Matching, AcId = {0} and MatchRuleId = {1}", acId, matchRuleId), ex);
				throw;
			}

			return bucketIds;
		}

		/// <summary>
		/// A bucket's matching_rule_id is compared with adm.rules.master_rule_id, and only enabled
		/// rules qualify.
		/// </summary>
		private static bool IsBucketRuleEnalbed(long bucketId, SimpleDataAccess dal)
		{
			try
			{
				string sql = string.Format(@"
					SELECT enabled FROM adm.[bucket_no_hash] b
					JOIN adm.rules r ON b.[matching_rule_id] = r.[master_rule_id]
					WHERE bucket_id = {0} AND r.enabled = 1", bucketId);
				object value = dal.ExecuteScalarQuery(sql);

				// A bucket counts as enabled when a row exists whose matching rule is joined to an
				// enabled master rule; lookup errors count as not enabled.
				if (value != null && value != DBNull.Value)
				{
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Reads every active Matching override whose source rule has an enabled version, as
		/// ActionRows ordered by active_date, oldest first, which is the order GenerateMatches
		/// replays them in. Make rows carry no bucket ids. Break, Confirm and Disregard rows carry
		/// the buckets stored on match_action. Errors are logged and rethrown.
		/// </summary>
		public static List<ActionRow> GetActiveOverrides(SimpleDataAccess dal)
		{
			List<ActionRow> rows = null;
			try
			{
				DataTable data = dal.ExecuteQuery(
						string.Format(@"
SELECT ActionTypeId, SourceRowId, MatchRuleId, MatchingRuleId, DestinationRowId, DesinationBucketId, OverrideId, SourceBucketId
FROM 
(
	-- for make
	SELECT 
		o.[override_id] AS OverrideId
		,a.[match_action_type_id] AS ActionTypeId
		,r.row_id AS SourceRowId 
		,rr.rule_id AS MatchRuleId
		,o.[process_id] AS MatchingRuleId
		,a.match_to_row_id AS DestinationRowId 
		,null AS DesinationBucketId
		,o.active_date
		,null AS SourceBucketId
	FROM adm.[override] o
	INNER JOIN adm.[override_row] r ON o.[override_id] = r.[override_id]
	INNER JOIN adm.[match_action] a ON o.[match_action_id] = a.[match_action_id]
	INNER JOIN adm.[rules] rr on rr.[master_rule_id] = o.[source_rule_id]
	WHERE o.[active] = 1 AND o.[activity_id] = 3 AND a.[match_action_type_id] = 1 AND rr.[enabled] = 1

UNION ALL

	-- for break, confirm, disregard
	SELECT 
		o.[override_id] AS OverrideId
		,a.[match_action_type_id] AS ActionTypeId
		,r.row_id AS SourceRowId 
		,rr.rule_id AS MatchRuleId
		,o.[process_id] AS MatchingRuleId
		,a.match_to_row_id AS DestinationRowId 
		,a.[destination_bucket_id] AS DesinationBucketId
		,o.active_date
		,a.[source_bucket_id] AS SourceBucketId
	FROM adm.[override] o
	INNER JOIN adm.[override_row] r ON o.[override_id] = r.[override_id]
	INNER JOIN adm.[match_action] a ON o.[match_action_id] = a.[match_action_id]
	INNER JOIN adm.[rules] rr on rr.[master_rule_id] = o.[source_rule_id]
	WHERE o.[active] = 1 AND o.[activity_id] = 3 AND a.[match_action_type_id] IN (2,3,4) AND rr.[enabled] = 1
) AS active_overrides ORDER BY active_date", ActivityType.Matching)
						);

				rows = new List<ActionRow>();
				foreach (DataRow row in data.Rows)
				{
					// The action type id is cast straight to MatchActionType, so values 1 to 4
					// take the Make, Break, Confirm and Disregard branches of ApplyActionToRows.
					int actionTypeId = (int)row[0];
					long sourceRowId = (long)row[1];
					// Direct casts fix column types: rule_id must be int, and the other id columns
					// bigint.
					int matchRuleId = (int)row[2];
					long matchingRuleId = (long)row[3];
					long destinationRowId = (long)row[4];

					long? destinationBucketId = null;
					// Make rows select null here, and a Break or Disregard that never stored a
					// bucket also stays null, which sends those actions down the new-bucket
					// branch.
					if (row[5] != DBNull.Value)
					{
						destinationBucketId = (long)row[5];
					}
					long overrideId = (long)row[6];
					// With no source bucket stored, -1 is used.
					long? sourceBucketId = -1;

					if (row[7] != DBNull.Value)
					{
						sourceBucketId = (long)row[7];
					}

					// OverrideId is stored so Break, Confirm and Disregard can update the existing
					// match_action instead of saving a new override.
					rows.Add(new ActionRow()
						 {
							 Action = (MatchActionType)actionTypeId,
							 DestinationBucketId = destinationBucketId,
							 DestinationRowId = destinationRowId,
							 MatchingRuleId = matchingRuleId,
							 MatchRuleId = matchRuleId,
							 SourceRowId = sourceRowId,
							 OverrideId = overrideId,
							 SourceBucketId = sourceBucketId.Value,
						 });
				}
			}
			catch (Exception ex)
			{
				LoggingManager.LogGalveVoSystemError(string.Format("Exception in GetActiveOverrides for Activity.Matching"), ex);
				throw;
			}

			return rows;
		}

		/// <summary>
		/// Returns list of buckets for given ambiguity row for the chosen matching rule.
		/// </summary>
		/// <param name="bucketId">An id of ambiguity bucket.</param>
		/// <returns>List of buckets.</returns>
		public static List<long> GetAllBucketIdsForAmbiguityRow(long matchingRuleId, long bucketId)
		{
			// Unlike GetAllBucketsForRowId, no rule, enabled-flag or status filter applies, so
			// buckets where the rows have status 999 are returned too. An error is logged and
			// rethrown, so null is never returned.
			List<long> bucketIds = null;

			using (SimpleDataAccess dal = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
			{
				try
				{
					// Returns every bucket of the matching rule that holds any row found in the
					// given bucket, including that bucket itself.
					DataTable table = dal.ExecuteQuery(string.Format(@"
						SELECT 
							[bnh].[bucket_id]
						FROM [adm].[match_no_hash] [mnh]
						JOIN [adm].[bucket_no_hash] [bnh] ON [mnh].[bucket_id] = [bnh].[bucket_id]
						WHERE 
							[bnh].[matching_rule_id] = {0}
						AND
							[mnh].[ac_id] IN (SELECT [ac_id] FROM [adm].[match_no_hash] WHERE [bucket_id] = {1})
						GROUP BY
							[bnh].[bucket_id]", matchingRuleId, bucketId));

					bucketIds = new List<long>();
					foreach (DataRow row in table.Rows)
					{
						long destinationBucketId = (long)row[0];
						bucketIds.Add(destinationBucketId);
					}
				}
				catch (Exception ex)
				{
					LoggingManager.LogGalveVoSystemError(string.Format(@"Exception in GetAllBucketIdsForAmbiguityRow for MatchingRuleId {0} and BucketId = {1}", matchingRuleId, bucketId), ex);
					throw;
				}
			}
			return bucketIds;
		}
	}
}
