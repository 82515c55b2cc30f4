/*
 * Groups rows of an ldm entity table into match buckets for one child rule of a parent matching
 * rule, and records them in adm.bucket_no_hash, adm.bucket_attribute_value and adm.match_no_hash.
 * SortByPriority builds a parent's children in ascending Priority order; all of them share the
 * parent id, the entity and the top-level rule id. ProcessRecords first attaches unmatched rows to
 * existing buckets of the top-level rule, through an adm table that
 * CreateAndPopulateExistingBucketValues fills and the following batch drops. It then buckets the
 * rows that are still unmatched. ProcessGarbageRecords puts rows that no rule matched into garbage
 * buckets, and the Empty methods delete lone match rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Service.Matching
{
    /// <summary>
    /// This is the matching rule that consumes logic rules.
    /// </summary>
    public class ChildMatchingRule : MatchRule
    {
        /// <summary>
        /// contains schema name used in the database for application processing.  This must
        /// match the "schemaName" attribute in the MatchingConfig.xml file.
        /// </summary>
        private const string ApplicationSchemaName = "adm";

        /// <summary>
        /// The unique identifier assigned by the repository.
        /// </summary>
        private readonly int _ParentMatchingRuleId;

        /// <summary>
        /// The entity to which for which this matching candidate applies.
        /// </summary>
        private readonly Entity _Entity;

        /// <summary>
        /// Id of the top-level matching rule this child belongs to. It is stamped on every new
        /// bucket's matching_rule_id, and it selects which existing buckets
        /// CreateAndPopulateExistingBucketValues loads, so all children built by one SortByPriority
        /// call share one pool of buckets.
        /// </summary>
        private long _matchingRuleId;

        /// <summary>
        /// When set to true the matching routine will ensure that for every matching bucket 
        /// consiting of the columns specified by the attributes of this child matching rule all 
        /// possible key sets will be present in the bucket.  For example, if a child matching rule 
        /// has 2 attributes that can be matched on a, b, and ab then a bucket with values for 
        /// b and ab will not be created until a bucket that contains the value of a is also created.
        /// </summary>
        private bool _completeKeySetRequired = false;

        /// <summary>
        /// Creates a new instance of the rule service from the logic rule.
        /// </summary>
        /// <param name="entity">The uniqueIdentifier for the entity to which this logic applies.</param>
        /// <param name="logicRule">A matching rule instance from the configuration file.</param>
        private ChildMatchingRule(int parentMatchingRuleId, Entity entity, MatchRule matchRule, long matchingRuleId)
            : this(parentMatchingRuleId, entity, matchRule, matchingRuleId, false)
        { }

        /// <summary>
        /// Creates a new instance of the rule service from the logic rule.
        /// </summary>
        /// <param name="entity">The uniqueIdentifier for the entity to which this logic applies.</param>
        /// <param name="logicRule">A matching rule instance from the configuration file.</param>
        private ChildMatchingRule(int parentMatchingRuleId, Entity entity, MatchRule matchRule,
            long matchingRuleId, bool completeKeySetRequired)
            : base(matchRule.AsLogicRule())
        {
            // Attributes, Id, Priority and Quality, used throughout the SQL below, come from the
            // base MatchRule. These fields add the context that the SQL needs beyond the rule
            // itself.
            _ParentMatchingRuleId = parentMatchingRuleId;
            _Entity = entity;
            _matchingRuleId = matchingRuleId;
            _completeKeySetRequired = completeKeySetRequired;
        }

        /// <summary>
        /// Sorts logic rules according to priority.  The rules are all children of the same parent.
        /// </summary>
        /// <param name="entity">The logic rule being sorted.</param>
        /// <param name="rules">The collection being sorted.</param>
        /// <returns>An ordered list of matching rules for the specified entity.</returns>
        public static List<ChildMatchingRule> SortByPriority(int parentMatchingRuleId, Entity entity,
            List<MatchRule> logicRules, long matchingRuleId, bool completeKeySetRequired)
        {
            try
            {
                // OrderBy is a stable ascending sort, so lower Priority values come first and
                // children with equal Priority keep their order from logicRules. Each child gets
                // the same parent id, entity, top-level rule id and complete-key-set flag.
                return logicRules.OrderBy(rule => rule.Priority)
                    .Select(rule => new ChildMatchingRule(parentMatchingRuleId, entity, rule,
                        matchingRuleId, completeKeySetRequired)).ToList();
            }
            catch (Exception e)
            {
                // A null logicRules list, or any failure while wrapping the rules, is logged here
                // and then passed on to the caller.
                LoggingManager.LogGalveVoSystemError("Failed to sort child matching rules by priority", e);
                throw;
            }
        }

        /// <summary>
        /// Matches for existing buckets are automatically created.  You then needs to empty
        /// any bucket that doesn't contain any matching rows.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool EmptySingleMatchBuckets(SqlConnection connection)
        {
            // The performance logger is disposed when the using block ends, whether the delete
            // succeeds or throws.
            using (var performanceLogger = LoggingManager.LogGalveVoPerformance())
            {
                try
                {
                    // Deletes each match row of this parent rule whose bucket holds exactly one
                    // match row for that same parent rule. The subquery is correlated on bucket
                    // and parent rule, so COUNT(*) counts the rows of m's own bucket, and a count
                    // of 1 means m is alone. Example: a bucket with matches for ac 5 and ac 9
                    // keeps both, while a bucket holding only ac 5 loses that row. Bucket rows and
                    // their attribute values are left in place.
                    var s = @"DELETE m
                            FROM adm.match_no_hash m
                            WHERE parent_rule_id = {0}
                            AND EXISTS
                                (SELECT NULL
                                FROM adm.match_no_hash m1
                                WHERE m.bucket_id = m1.bucket_id
                                AND m.parent_rule_id = m1.parent_rule_id 
                                GROUP BY bucket_id
                                HAVING COUNT(*) = 1)";
                    // Only the parent rule id is formatted in, as an integer literal, so {0} is
                    // the only placeholder in the text.
                    s = string.Format(s, _ParentMatchingRuleId);

                    using (SqlCommand c = new SqlCommand(s, connection))
                    {
                        c.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                        // The affected-row count is discarded. The method reports only that the
                        // statement ran, and any SQL error goes to the catch below.
                        c.ExecuteNonQuery();
                    }

                    return true;
                }
                catch (Exception e)
                {
                    LoggingManager.LogGalveVoSystemError("Failed to empty buckets with a single match.", e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Matches for existing buckets are automatically created.  This routine empties
        /// buckets that contain only duplicate rows.  This routine necessary because 
        /// duplicate resolution rows could potentially cause duplicate rows in the matching
        /// buckets.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool EmptyDuplicatedSingleMatchBuckets(SqlConnection connection)
        {
            using (var performanceLogger = LoggingManager.LogGalveVoPerformance())
            {
                try
                {
                    // Deletes a lone match row of this parent rule, under the same test as
                    // EmptySingleMatchBuckets, but only when its ac_id also has a row, under any
                    // parent rule, in a bucket that holds a different match with a lower status_id
                    // than that row. Example: ac 5 alone in bucket 20 is deleted if ac 5 also has
                    // a status 2 row in bucket 30 beside another match with status 1. If that
                    // other match has status 3, the row stays.
                    var s = @"DELETE m
                            FROM adm.match_no_hash m
                            WHERE parent_rule_id = {0}
                            AND EXISTS
                                (SELECT NULL
                                FROM adm.match_no_hash m1
                                WHERE m.bucket_id = m1.bucket_id
                                AND m.parent_rule_id = m1.parent_rule_id 
                                GROUP BY bucket_id
                                HAVING COUNT(*) = 1)
                            AND EXISTS
                                (SELECT NULL
                                FROM adm.match_no_hash m1
                                WHERE m1.ac_id = m.ac_id
                                AND EXISTS
                                    (SELECT NULL
                                    FROM adm.match_no_hash m2
                                    WHERE m2.bucket_id = m1.bucket_id 
                                    AND m2.match_id != m1.match_id
                                    AND m2.status_id < m1.status_id))                                                                                    
                    ";
                    s = string.Format(s, _ParentMatchingRuleId);

                    using (SqlCommand c = new SqlCommand(s, connection))
                    {
                        c.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                        // As in EmptySingleMatchBuckets, the deleted row count is ignored, and
                        // true is returned once the statement completes.
                        c.ExecuteNonQuery();
                    }

                    return true;
                }
                catch (Exception e)
                {
                    LoggingManager.LogGalveVoSystemError("Failed to empty buckets with a single match.", e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Intakes a set of rows from the LDM and will create buckets where appropriate and match
        /// the rows into the buckets.
        /// </summary>
        /// <param name="parentRuleScopeId">The id of the scoping, if any, of the parent rule.</param>
        /// <param name="connection">The connection to use.  This allows people to block off connections etc.</param>
        /// <param name="stats">The results that the matching process has from all its 
        /// action.  The numbers are ADDITIVE.  This means that they can be added to existing
        /// results from other actions/routines.</param>
        /// <returns>True if the records where equal.</returns>
        public bool ProcessRecords(Int64? parentRuleScopeId, SqlConnection connection, out DataCounts stats)
        {
            stats = null;
            Boolean retval = true;

            // Stats starts from DataCounts.Empty, and only UpdateCount and InsertCount are set
            // here.
            stats = DataCounts.Empty();

            try
            {
                // Create matches for the existing buckets.
                // The leftover events should create new buckets.
                stats.UpdateCount = CreateMatchesForExistingBuckets(parentRuleScopeId, connection);
                // The order matters. CreateBucketsAndMatchesForLdmRows skips rows already in
                // adm.match_no_hash for this parent rule, so running it after the existing-bucket
                // pass leaves only rows that fit no existing bucket to form new ones. UpdateCount
                // is the number of existing buckets that gained matches; InsertCount is the number
                // of new buckets.
                stats.InsertCount = CreateBucketsAndMatchesForLdmRows(parentRuleScopeId, connection);
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to process records for child matching rule id {0}", this.Id), e);
                throw;
            }

            // The method returns true whenever both passes finish; a failure surfaces as the
            // rethrown exception, not as false.
            return retval;
        }

        /// <summary>
        /// Intakes a set of rows from the LDM and will create buckets where appropriate and match
        /// the rows into the buckets.
        /// </summary>
        /// <param name="parentRuleScopeId">The id of the scoping, if any, of the parent rule.</param>
        /// <param name="connection">The connection to use.  This allows people to block off connections etc.</param>
        public bool ProcessGarbageRecords(Int64? parentRuleScopeId, SqlConnection connection)
        {
            try
            {
                // Returns the garbage pass's result, which is true whenever its SQL batch
                // completes.
                return CreateBucketsAndMatchesForGarbageLdmRows(parentRuleScopeId, connection);
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Failed to process records for child matching rule id {0}", this.Id), e);
                throw;
            }
        }


        /// <summary>
        /// Inserts match rows for ldm entity rows whose attribute values equal those of an existing
        /// bucket of the same top-level matching rule, and returns how many distinct buckets
        /// received them. It snapshots the existing buckets into a wide table with
        /// CreateAndPopulateExistingBucketValues, joins the entity table to it on every attribute
        /// of this rule, and lets the batch drop that table. It returns 0 when the snapshot finds
        /// no buckets.
        /// </summary>
        private long CreateMatchesForExistingBuckets(Int64? parentRuleScopeId, SqlConnection connection)
        {
            long retval = 0;

            using (var performanceLogger = LoggingManager.LogGalveVoPerformance())
            {
                try
                {
                    // I'm sorry, theses variables are such distinct hacks. :)
                    String joinClause = "";
                    String whereClause = "";
                    // Each attribute adds one equality to the join clause and one non-empty test
                    // to the where clause. For attributes A and B the join compares e.[A] with
                    // ebv.[A], then, on the next line after "and", e.[B] with ebv.[B].
                    foreach (string attributeName in this.Attributes)
                    {
                        // Both sides are cast to nvarchar(MAX) under
                        // DBUtils.CaseSensitiveCollationName. This lets attribute columns of any
                        // type be compared with the nvarchar(MAX) columns of the snapshot table
                        // under one collation.
                        String newPart = String.Format("cast(e.[{0}] as nvarchar(MAX)) {1} = cast(ebv.[{0}] as nvarchar(MAX)) {1}", attributeName, DBUtils.CaseSensitiveCollationName);
                        if (0 == joinClause.Length)
                        {
                            joinClause = newPart;
                        }
                        else
                        {
                            // Conditions after the first go on a new line, prefixed with a tab and
                            // "and", giving one AND-joined predicate for the ON clause.
                            joinClause += String.Format("{0}\tand {1}", Environment.NewLine, newPart);
                        }

                        // Every condition starts with "and" because the clause is appended after
                        // the fixed conditions of the SQL. Rows with a NULL or empty value in any
                        // of this rule's attributes are therefore never matched.
                        String notEmptyCondition = String.Format("and not e.[{0}] is null and not cast(e.[{0}] as nvarchar(MAX)) = ''", attributeName);
                        if (0 == whereClause.Length)
                        {
                            whereClause = notEmptyCondition;
                        }
                        else
                        {
                            whereClause += Environment.NewLine + "\t" + notEmptyCondition;
                        }
                    }

                    string filter = string.Empty;

                    // The snapshot is taken before the SQL is formatted, because its returned
                    // table name fills the ebv placeholder. An empty name means the lookup found
                    // no buckets and no table was created, so the method returns 0 and there is
                    // nothing to drop.
                    string existingBucketValues = CreateAndPopulateExistingBucketValues(connection);
                    if (string.IsNullOrEmpty(existingBucketValues))
                    {
                        return retval;
                    }
                    // A missing scope, or -1, means the parent rule is unscoped and every row of
                    // the entity table is a candidate. Any other value limits candidates to rows
                    // tagged, through adm.tag_data and adm.tag_rule, with that tag_id.
                    if (!parentRuleScopeId.HasValue || parentRuleScopeId == -1L)
                    {
                        // The batch first counts the distinct buckets that the insert will fill,
                        // using the same joins and filters. It then inserts one match row per pair
                        // of entity row and bucket, drops the snapshot table and selects the
                        // count. Rows already matched under this parent rule are skipped, as are
                        // buckets named as a destination_bucket_id in adm.match_action. COALESCE
                        // turns a NULL destination into -1, because a NULL inside a NOT IN list
                        // would make the test reject every bucket.
                        filter = @"
                                declare @updatedCount bigint;
                                set @updatedCount = (    
                                            -- get number of modified recoreds
                                            select 
                                                count(distinct ebv.bucket_id)
                                            from [ldm].[{2}] e -- entity name
                                            join {7} ebv on 
	                                            {3} -- join clause
                                            where
                                                not e.[{4}] in -- entity id column name
                                                        (select ac_id 
                                                         from adm.match_no_hash where adm.match_no_hash.parent_rule_id='{0}')
												and ebv.[bucket_id] not in (select distinct coalesce(destination_bucket_id, -1) from adm.match_action) -- not a result of Break Action
	                                            {5} -- where clause
                                )

                                insert into adm.match_no_hash
	                                (bucket_id, ac_id, parent_rule_id, rule_id, status_id)
                                select 
                                    ebv.bucket_id
                                    , e.[{4}] -- entity id column name
                                    , {0} -- parent matching rule id
                                    , {1} -- child matching rule id
                                    , {6} -- quality (status_id)
                                from [ldm].[{2}] e -- entity name
                                join {7} ebv on 
	                                {3} -- join clause
                                where
                                    not e.[{4}] in -- entity id column name
                                            (select ac_id 
                                             from adm.match_no_hash where adm.match_no_hash.parent_rule_id='{0}')
									and ebv.[bucket_id] not in (select distinct coalesce(destination_bucket_id, -1) from adm.match_action) -- not a result of Break Action
	                                {5} -- where clause

                                drop table {7};

                                select @updatedCount
                                ";
                        // Placeholders: {0} is the parent rule id, {1} this child rule id, {2} the
                        // entity table, {3} the join clause, {4} the identity column, {5} the
                        // where clause, {6} the quality stored as status_id, and {7} the snapshot
                        // table name.
                        filter = String.Format(filter, _ParentMatchingRuleId,
                            Id,
                            _Entity.DatabaseObjectName,
                            joinClause,
                            _Entity.IdentityAttribute.Name,
                            whereClause,
                            (int)Quality,
                            existingBucketValues);
                    }
                    else
                    {
                        // The scoped batch adds the tag_data and tag_rule joins and the r.tag_id
                        // filter. Here the entity key is the first primary key attribute rather
                        // than the identity attribute, and the quality and the snapshot table move
                        // to {7} and {8}.
                        filter = string.Format(@"
                                    declare @updatedCount bigint;
                                    set @updatedCount = (                  
                                                -- get number of modified recoreds
                                                select 
                                                    count(distinct ebv.bucket_id)
                                                from [adm].[tag_data] t
	                                                inner join [ldm].[{2}] e -- entity name
                                                    on t.AC_ID = e.[{4}] -- entity primary key
                                                    inner join adm.tag_rule r on t.tag_rule_id = r.tag_rule_id
                                                    join {8} ebv on 
	                                                {3} -- join clause
                                                where
                                                    not e.[{4}] in -- entity id column name
                                                        (select ac_id 
                                                         from adm.match_no_hash where adm.match_no_hash.parent_rule_id='{0}')
                                                    and r.tag_id = {6} -- parent rule scope id
													and ebv.[bucket_id] not in (select distinct coalesce(destination_bucket_id, -1) from adm.match_action) -- not a result of Break Action
	                                                {5} -- where clause
                                    )

                                    insert into adm.match_no_hash
	                                    (bucket_id, ac_id, parent_rule_id, rule_id, status_id)
                                    select 
                                        ebv.bucket_id
                                        , e.[{4}] -- entity id column name
                                        , {0} -- parent matching rule id
                                        , {1} -- child matching rule id
                                        , {7} -- quality (status_id)
                                    from [adm].[tag_data] t
	                                    inner join [ldm].[{2}] e -- entity name
                                        on t.AC_ID = e.[{4}] -- entity primary key
                                        inner join adm.tag_rule r on t.tag_rule_id = r.tag_rule_id
                                        join {8} ebv on 
	                                    {3} -- join clause
                                    where
                                        not e.[{4}] in -- entity id column name
                                            (select ac_id 
                                             from adm.match_no_hash where adm.match_no_hash.parent_rule_id='{0}')
                                        and r.tag_id = {6} -- parent rule scope id
										and ebv.[bucket_id] not in (select distinct coalesce(destination_bucket_id, -1) from adm.match_action) -- not a result of Break Action
	                                    {5} -- where clause

                                    drop table {8};

                                    select @updatedCount
                                    ",
                                _ParentMatchingRuleId,  // 0
                                Id,                     // 1
                                _Entity.DatabaseObjectName,   // 2
                                joinClause,             // 3
                                _Entity.PrimaryKeyAttributes[0].Name,  // 4
                                whereClause,            // 5
                                parentRuleScopeId.Value, // 6
                                (int)Quality,           // 7
                                existingBucketValues);  // 8
                    }

                    using (SqlCommand c = new SqlCommand(filter, connection))
                    {
                        c.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                        // ExecuteScalar returns the first column of the first result set. INSERT,
                        // DROP and SET produce none, so that value is the final select
                        // @updatedCount; a NULL leaves retval at 0.
                        var obj = c.ExecuteScalar();
                        if (obj != null && obj != DBNull.Value)
                        {
                            retval = Convert.ToInt64(obj);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingManager.LogGalveVoSystemError(string.Format("Failed to create matches for buckets for child matching rule id {0}",
                        this.Id), e);
                    throw;
                }
            }

            return retval;
        }

        private bool CreatePartialMatchesForExistingBuckets(Int64? parentRuleScopeId, SqlConnection connection,
            List<string> attributePermutation)
        {
            bool retval = true;
            
            using (var performanceLogger = LoggingManager.LogGalveVoPerformance())
            {
                try
                {

                    // I'm sorry, theses variables are such distinct hacks. :)
                    String joinClause = "";
                    String whereClause = "";
                    foreach (string attributeName in this.Attributes)
                    {
                        if (attributePermutation.Contains(attributeName))
                        {
                            String newPart = String.Format("cast(e.[{0}] as nvarchar(MAX)) {1} = cast(ebv.[{0}] as nvarchar(MAX)) {1}", attributeName, DBUtils.CaseSensitiveCollationName);
                            if (0 == joinClause.Length)
                            {
                                joinClause = newPart;
                            }
                            else
                            {
                                joinClause += String.Format("{0}\tand {1}", Environment.NewLine, newPart);
                            }
                        }

                        String notEmptyCondition = String.Format("and not e.[{0}] is null and not cast(e.[{0}] as nvarchar(MAX)) = ''", attributeName);
                        if (0 == whereClause.Length)
                        {
                            whereClause = notEmptyCondition;
                        }
                        else
                        {
                            whereClause += String.Format("{0}\t{1}", Environment.NewLine, notEmptyCondition);
                        }
                    }
                    String qualityCheck = "not exists (select null\r\n" +
                                "                                                            from adm.match_no_hash m2\r\n" +
                                "                                                            inner join adm.rules r on m2.rule_id = r.rule_id\r\n" +
                                "                                                            inner join adm.row_source irs on m2.ac_id = irs.ac_id and irs.source_id = ors.source_id\r\n" +
                                "                                                            where m2.bucket_id = ebv.bucket_id\r\n" +
                                "                                                            and r.priority <= {0})";
                    qualityCheck = String.Format(qualityCheck, this.Priority);


                    if (0 == whereClause.Length)    // i.e. there are no where values yet
                    {
                        whereClause = whereClause + Environment.NewLine + qualityCheck;
                    }
                    else
                    {
                        whereClause += String.Format("{0}and {1}", Environment.NewLine, qualityCheck);
                    }


                    string filter = string.Empty;
                    string extraJoin = string.Empty;

                    extraJoin = string.Format("INNER JOIN adm.row_source ors ON e.[{0}] = ors.ac_id", _Entity.PrimaryKeyAttributes[0].Name);

                    string existingBucketValues = CreateAndPopulateExistingBucketValues(connection);
                    if (string.IsNullOrEmpty(existingBucketValues))
                    {
                        return retval;
                    }
                    if (!parentRuleScopeId.HasValue || parentRuleScopeId == -1L)
                    {
                        filter = @"
                                insert into adm.match_no_hash
	                                (bucket_id, ac_id, parent_rule_id, rule_id, status_id)
                                select 
                                    ebv.bucket_id
                                    , e.[{4}] -- entity id column name
                                    , {0} -- parent matching rule id
                                    , {1} -- child matching rule id
                                    , {6} -- quality (status_id)
                                from [ldm].[{2}] e -- entity name
                                join {7} ebv on 
	                                {3} -- join clause
                                    {8}
                                where
                                    not e.[{4}] in -- entity id column name
                                        (select ac_id 
                                         from adm.match_no_hash)
	                                {5} -- where clause

                                drop table {7}
                                ";
                        filter = String.Format(filter, _ParentMatchingRuleId,
                            Id,
                            _Entity.DatabaseObjectName,
                            joinClause,
                            _Entity.IdentityAttribute.Name,
                            whereClause,
                            (int)Quality,
                            existingBucketValues,
                            extraJoin);
                    }
                    else
                    {
                        filter = string.Format(@"
                                    insert into adm.match_no_hash
	                                    (bucket_id, ac_id, parent_rule_id, rule_id, status_id)
                                    select 
                                        ebv.bucket_id
                                        , e.[{4}] -- entity id column name
                                        , {0} -- parent matching rule id
                                        , {1} -- child matching rule id
                                        , {7} -- quality (status_id)
                                    from [adm].[tag_data] t
	                                    inner join [ldm].[{2}] e -- entity name
                                        on t.AC_ID = e.[{4}] -- entity primary key
                                        inner join adm.tag_rule r on t.tag_rule_id = r.tag_rule_id
                                        join {8} ebv on 
	                                    {3} -- join clause
                                        {9}
                                    where
                                        not e.[{4}] in -- entity id column name
                                            (select ac_id 
                                             from adm.match_no_hash)
                                        and r.tag_id = {6} -- parent rule scope id
	                                    {5} -- where clause

                                    drop table {8}
                                    ",
                                _ParentMatchingRuleId,  // 0
                                Id,                     // 1
                                _Entity.DatabaseObjectName,   // 2
                                joinClause,             // 3
                                _Entity.PrimaryKeyAttributes[0].Name,  // 4
                                whereClause,            // 5
                                parentRuleScopeId.Value, // 6
                                (int)Quality,           // 7
                                existingBucketValues,  // 8
                                extraJoin);
                    }

                    using (SqlCommand c = new SqlCommand(filter, connection))
                    {
                        c.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                        c.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    LoggingManager.LogGalveVoSystemError(string.Format("Failed to create matches for buckets for child matching rule id {0}",
                        this.Id), e);
                    throw;
                }
            }

            return retval;
        }

        /// <summary>
        /// Pivots the attribute values of every bucket under the top-level rule _matchingRuleId,
        /// taken from enabled parent rules, into one row per bucket with one nvarchar(MAX) column
        /// per attribute of this rule. It writes those rows to adm.tmp_existing_bucket_value and
        /// returns the table's bracketed, schema-qualified name. It returns an empty string, and
        /// creates no table, when the query returns no rows. The caller's SQL batch drops the
        /// table, and each call drops any table of that name first.
        /// </summary>
        private string CreateAndPopulateExistingBucketValues(SqlConnection connection)
        {
            string tempTableName = "tmp_existing_bucket_value";
            DataTable dt = new DataTable(tempTableName);
            dt.Columns.Add("bucket_id", typeof(Int64));
            string columns = string.Empty;
            string dataTypeInsert = string.Empty;
            foreach (string item in Attributes)
            {
                // Each attribute adds a CASE column that holds a value only on query rows whose
                // attribute_id equals that attribute's ID, so the query yields one row per stored
                // bucket value. The leading comma in the format places each column after
                // bnh.bucket_id. dataTypeInsert builds the matching nullable nvarchar(MAX) column
                // definitions for the CREATE TABLE.
                columns = string.Format("{0},case when attribute_id = {1} then attribute_value end as [{2}]\r\n",
                    columns, _Entity.Attributes[item].ID, item);
                dt.Columns.Add(new DataColumn(item, typeof(string)));
                dataTypeInsert = string.Format(@"{0}, 
                                {1}", dataTypeInsert
                , "[" + item + "] [nvarchar](MAX) NULL");
            }

            // Rows come from buckets whose matching_rule_id is the top-level rule, not only from
            // this child's buckets, and only from values whose parent rule is enabled. Values of
            // attributes outside this rule produce rows in which every pivot column is NULL.
            string tempSelect = string.Format(@"
                SELECT 
	                bnh.bucket_id
                    {0} -- temporary table columns
                    from adm.bucket_no_hash bnh 
                    join adm.bucket_attribute_value bav on bnh.bucket_id = bav.bucket_id
                    join adm.rules r on bav.parent_rule_id = r.rule_id
                    where bnh.matching_rule_id={1} 
                    and r.enabled='1'", columns, _matchingRuleId);

            // The SortedList is keyed by bucket_id and gathers one dictionary per bucket, so
            // DataTable rows come out in ascending bucket_id order. Each dictionary maps column
            // names to values and always has a bucket_id entry.
            SortedList<Int64, Dictionary<string, string>> dataCollectionDict = new SortedList<long, Dictionary<string, string>>();
            using (SqlCommand rulesCommand = new SqlCommand(tempSelect, connection))
            {
                rulesCommand.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                using (SqlDataReader reader = rulesCommand.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // GetInt64 needs bnh.bucket_id to be a bigint column, which matches
                            // the Int64 bucket_id column of the DataTable and the bigint column of
                            // the created table.
                            Int64 bucket_id = reader.GetInt64(0);

                            // The first row for a bucket creates its dictionary and stores the
                            // first non-NULL pivot column. Later rows add their first non-NULL
                            // column that is not already present. Example: for attributes
                            // FirstName and LastName, rows (7, 'Ann', NULL) and (7, NULL, 'Lee')
                            // give {bucket_id: 7, FirstName: Ann, LastName: Lee}. A second
                            // FirstName row for bucket 7 is ignored, so whichever is read first
                            // wins.
                            if (dataCollectionDict.ContainsKey(bucket_id) == false)
                            {
                                dataCollectionDict.Add(bucket_id, new Dictionary<string, string>() { { "bucket_id", Convert.ToString(bucket_id) } });
                                for (int i = 1; i < reader.FieldCount; i++)
                                {
                                    if (reader.IsDBNull(i) == false)
                                    {
                                        dataCollectionDict[bucket_id].Add(reader.GetName(i), reader.GetString(i));
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 1; i < reader.FieldCount; i++)
                                {
                                    if (reader.IsDBNull(i) == false &&
                                        dataCollectionDict[bucket_id].ContainsKey(reader.GetName(i)) == false)
                                    {
                                        dataCollectionDict[bucket_id].Add(reader.GetName(i), reader.GetString(i));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // No rows from the query means there are no buckets to join against, so no table is
            // created and the caller returns early.
            if (dataCollectionDict.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                // Attributes missing from a bucket's dictionary stay DBNull in its row. Because
                // NULL never equals a value under SQL "=", such a bucket receives no matches from
                // CreateMatchesForExistingBuckets.
                foreach (Dictionary<string, string> item in dataCollectionDict.Values)
                {
                    var dr = dt.NewRow();
                    // bucket_id round-trips through its string form in the dictionary and is
                    // parsed back to Int64 for the typed DataTable column.
                    dr["bucket_id"] = Convert.ToInt64(item["bucket_id"]);
                    foreach (string attributeValue in Attributes)
                    {
                        if (item.ContainsKey(attributeValue))
                        {
                            dr[attributeValue] = item[attributeValue];
                        }
                    }
                    dt.Rows.Add(dr);
                }
            }

            if (dt.Rows == null || dt.Rows.Count == 0)
            {
                return string.Empty;
            }

            // The table lives in the adm schema under a fixed name. Each call drops any existing
            // table of that name and recreates it with bucket_id plus one nullable nvarchar(MAX)
            // column per attribute, in the same order as the DataTable columns.
            string createTempTable = string.Format(@"IF EXISTS(SELECT * FROM information_schema.tables where table_schema='{0}' and table_name='{1}')
                                            BEGIN
                                                DROP TABLE {0}.{1}
                                            END
                                            CREATE TABLE [{0}].[{1}](
                                                [bucket_id] [bigint] NOT NULL
                                                {2}
                                            ) ON [PRIMARY]", ApplicationSchemaName, tempTableName, dataTypeInsert);

            using (SqlCommand rulesCommand = new SqlCommand(createTempTable, connection))
            {
                rulesCommand.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                // ExecuteScalar's result is ignored; the call only runs the DROP and CREATE.
                rulesCommand.ExecuteScalar();
                string tempTableNamewithschema = string.Format("[{0}].[{1}]", ApplicationSchemaName, tempTableName);
                // The DataTable rows are handed to SimpleBulkInsert with the schema-qualified
                // name. The same bracketed name is returned so the caller can format it into its
                // SQL, which drops the table when done.
                SimpleBulkInsert.SqlBulkInsert(dt, tempTableNamewithschema, string.Empty);

                return tempTableNamewithschema;
            }
        }

        /// <summary>
        /// Creates a new bucket for each distinct combination of this rule's attribute values among
        /// entity rows not yet matched under the parent rule. It records each bucket's attribute
        /// values, matches the rows into it and returns the number of buckets created. All of this
        /// runs as one SQL batch built around the session temporary table #unique_buckets, which
        /// the batch drops at its end.
        /// </summary>
        private long CreateBucketsAndMatchesForLdmRows(Int64? parentRuleScopeId, SqlConnection connection)
        {
            long retval = 0;

            using (var performanceLogger = LoggingManager.LogGalveVoPerformance())
            {
                try
                {
                    /* 
                    The general plan here is to loop through each attribute collecting the 
                    columns values, primary keys, and whatnot for each bucket.
                    We build up some SQL then send it to the database for processing.
                    */

                    // I'm sorry, theses variables are such distinct hacks. :)
                    String columnNames = "";
                    String columnNamesWithAliases = "";
                    // Rows already matched under this parent rule, for example by
                    // CreateMatchesForExistingBuckets just before, are excluded before grouping.
                    // They therefore neither form new buckets nor receive a second match for this
                    // parent.
                    String whereClause = String.Format("not [{0}] in (select ac_id from adm.match_no_hash where parent_rule_id={1})",
                        _Entity.IdentityAttribute.Name,
                        _ParentMatchingRuleId);
                    String unionFromUniqueBuckets = "";
                    String joinClause = "";

                    // Each attribute contributes to five strings: the GROUP BY and ORDER BY list,
                    // the aliased SELECT list, a non-empty condition, one SELECT of the
                    // attribute-value union, and a join condition from the entity table back to
                    // #unique_buckets.
                    foreach (string attributeName in this.Attributes)
                    {
                        // Values are cast to nvarchar(MAX) under
                        // DBUtils.CaseSensitiveCollationName in the grouping, the aliases and the
                        // join. The bucketing and the later join back therefore use the same
                        // comparison, and every grouped row finds its bucket again.
                        String newPart = String.Format("cast([{0}] as nvarchar(MAX)) {1}", attributeName, DBUtils.CaseSensitiveCollationName);
                        String aliasedPart = String.Format("{0} AS [{1}]", newPart, attributeName);
                        if (0 == columnNames.Length)
                        {
                            // first time through
                            columnNames = newPart;
                            columnNamesWithAliases = aliasedPart;
                        }
                        else
                        {
                            // consequent times through add a comma
                            columnNames = columnNames + String.Format(", cast([{0}] as nvarchar(MAX)) {1}", attributeName, DBUtils.CaseSensitiveCollationName);
                            columnNamesWithAliases = columnNamesWithAliases + String.Format(", cast([{0}] as nvarchar(MAX))  {1} [{0}]", attributeName, DBUtils.CaseSensitiveCollationName);
                        }

                        // The conditions are joined with "and" after the fixed NOT IN, so a row
                        // needs a non-NULL, non-empty value in every attribute to get a bucket.
                        string whereAdd = String.Format("not [{0}] is null and not cast([{0}] as nvarchar(MAX)) = ''", attributeName);
                        whereClause = whereClause + String.Format("{0}\tand {1}", Environment.NewLine, whereAdd);

                        // This ID is stored in adm.bucket_attribute_value. It is the same ID that
                        // CreateAndPopulateExistingBucketValues uses to pivot values back into
                        // columns, which lets later runs attach rows to these buckets.
                        Int64 attributeId = _Entity.Attributes[attributeName].ID;
                        
                        // Each attribute gives one SELECT over #unique_buckets producing bucket,
                        // attribute id, value, parent rule and this rule. The SELECTs are joined
                        // with UNION, so a bucket built on two attributes gets two
                        // adm.bucket_attribute_value rows.
                        string unionFromUniquePart
                            = String.Format(@"
select 
    new_bucket_id
    ,{0} -- attributeId
    ,cast([{1}] as nvarchar(max))  -- attributeValue
    ,{2} -- parent_rule_id
    ,{3} -- rule_id
from #unique_buckets ub", attributeId, attributeName, _ParentMatchingRuleId, Id);

                        if (0 == unionFromUniqueBuckets.Length)
                        {
                            // first time through
                            unionFromUniqueBuckets = unionFromUniquePart;
                        }
                        else
                        {
                            // consequent times through add a comma
                            unionFromUniqueBuckets = unionFromUniqueBuckets + String.Format("{0}union{0}{1}", Environment.NewLine, unionFromUniquePart);
                        }

                        String joinPart = String.Format("cast(e.[{0}] as nvarchar(MAX)) {1} = cast(ub.[{0}] as nvarchar(MAX))  {1}", attributeName, DBUtils.CaseSensitiveCollationName);
                        if (0 == joinClause.Length)
                        {
                            joinClause = joinPart;
                        }
                        else
                        {
                            joinClause += String.Format("{0}\tand {1}", Environment.NewLine, joinPart);
                        }
                    }

                    string filter = string.Empty;
                    string scope = string.Empty;
                    //a little bit weird, but still keep it.
                    if (!parentRuleScopeId.HasValue || parentRuleScopeId == -1L)
                    {
                        // The batch numbers each distinct value combination with ROW_NUMBER
                        // ordered by the values, then adds the current maximum bucket_id, or 0
                        // when adm.bucket_no_hash is empty. Example: with a maximum bucket of 100
                        // and three combinations, the new buckets are 101, 102 and 103; with an
                        // empty table they are 1, 2 and 3. It then inserts the bucket rows stamped
                        // with the entity and the top-level rule, followed by their attribute
                        // values and the matches.
                        filter = @"
select
    {11} -- columnNamesWithAliases
    , row_number() over(order by {0}) -- columnNames
    + case 
        when 
            (select max(bucket_id) 
             from adm.bucket_no_hash) is null then 0
        else
            (select max(bucket_id) 
             from adm.bucket_no_hash) 
      end
      as new_bucket_id
into #unique_buckets
from [ldm].[{6}] e -- entity name
where
    {1} -- whereClause
group by 
    {0} -- columnNames

insert into adm.bucket_no_hash
    (bucket_id, entity_id, matching_rule_id)
select 
    new_bucket_id
    , {2} -- entityId -> {6}
    , {10} -- matching_rule (top) 
from #unique_buckets

declare @insertCount bigint;
set @insertCount = (select count(new_bucket_id) from #unique_buckets)

insert into adm.bucket_attribute_value	
    (bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id)
{5} -- unionFromUniqueBuckets

insert into adm.match_no_hash
	(bucket_id, ac_id, parent_rule_id, rule_id, status_id)
select 
    bnh.bucket_id
    , e.[{7}] -- entity id column name
    , {3} -- parent matching rule id
    , {4} -- child matching rule id
    , {9} -- quality (status_id)
from [ldm].[{6}] e -- entity name
join #unique_buckets ub on 
	{8} -- joint match clause
join adm.bucket_no_hash bnh on
	ub.new_bucket_id = bnh.bucket_id
where not e.[{7}] in (select ac_id from adm.match_no_hash where parent_rule_id={3})

-- Finally kill the temporary table
drop table #unique_buckets;

select @insertCount
";
                        filter = String.Format(filter,
                            columnNames,                       // 0
                            whereClause,                       // 1
                            _Entity.ID,                     // 2
                            _ParentMatchingRuleId,             // 3
                            Id,                                // 4
                            unionFromUniqueBuckets,            // 5
                            _Entity.DatabaseObjectName,        // 6
                            _Entity.IdentityAttribute.Name,    // 7
                            joinClause,                        // 8
                            (int)Quality,                      // 9
                            _matchingRuleId,                   // 10
                            columnNamesWithAliases);			// 11
                    }
                    else
                    {
                        // The scoped batch limits both the grouping and the match insert to rows
                        // tagged with the scope's tag_id through adm.tag_data and adm.tag_rule.
                        // Untagged rows that share a new bucket's values are therefore not matched
                        // into it.
                        filter = @"
select
    {12} -- columnNamesWithAliases
    , row_number() over(order by {0}) -- columnNames
    + case 
        when 
            (select max(bucket_id) 
             from adm.bucket_no_hash) is null then 0
        else
            (select max(bucket_id) 
             from adm.bucket_no_hash) 
      end
      as new_bucket_id
into #unique_buckets
from [adm].[tag_data] t
	inner join [ldm].[{6}] e -- entity name
    on t.AC_ID = e.[{7}] -- entity primary key
    inner join adm.tag_rule r on t.tag_rule_id = r.tag_rule_id
where
    {1} -- whereClause
    and r.tag_id = {9} -- parent rule scope id
group by 
    {0} -- columnNames

insert into adm.bucket_no_hash
    (bucket_id, entity_id, matching_rule_id)
select 
    new_bucket_id
    , {2} -- entityId -> {6}
    , {11} -- matching_rule (top) 
from #unique_buckets

declare @insertCount bigint;
set @insertCount = (select count(new_bucket_id) from #unique_buckets)

insert into adm.bucket_attribute_value	
    (bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id)
{5} -- unionFromUniqueBuckets

insert into adm.match_no_hash
	(bucket_id, ac_id, parent_rule_id, rule_id, status_id)
select 
    bnh.bucket_id
    , e.[{7}] -- entity id column name
    , {3} -- parent matching rule id
    , {4} -- child matching rule id
    , {10} -- quality (status_id)
from [ldm].[{6}] e -- entity name
join #unique_buckets ub on 
	{8} -- joint match clause
join adm.bucket_no_hash bnh on
	ub.new_bucket_id = bnh.bucket_id
inner join [adm].[tag_data] t  on t.AC_ID = e.[{7}] -- entity primary key -- scope
inner join adm.tag_rule r on t.tag_rule_id = r.tag_rule_id
where r.tag_id = {9} -- parent rule scope id
    and not e.[{7}] in (select ac_id from adm.match_no_hash where parent_rule_id={3})

-- Finally kill the temporary table
drop table #unique_buckets;

select @insertCount
";
                        filter = String.Format(filter,
                            columnNames,                       // 0
                            whereClause,                       // 1
                            _Entity.ID,                     // 2
                            _ParentMatchingRuleId,             // 3
                            Id,                                // 4
                            unionFromUniqueBuckets,            // 5
                            _Entity.DatabaseObjectName,        // 6
                            _Entity.IdentityAttribute.Name,    // 7
                            joinClause,                        // 8
                            parentRuleScopeId.Value,          // 9
                            (int)Quality,                       // 10
                            _matchingRuleId,                   // 11
                            columnNamesWithAliases);           // 12
                    }
                    using (SqlCommand c = new SqlCommand(filter, connection))
                    {
                        c.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                        // The scalar is the final select @insertCount. It counts the rows of
                        // #unique_buckets, which equals the number of buckets created.
                        var obj = c.ExecuteScalar();
                        if (obj != null && obj != DBNull.Value)
                        {
                            retval = Convert.ToInt64(obj);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingManager.LogGalveVoSystemError(string.Format("Failed to create match for bucket for child matching rule already matched with id {0}",
                        this.Id), e);
                    throw;
                }
            }

            return retval;
        }

        /// <summary>
        /// Puts entity rows that have no match row under any rule into buckets flagged
        /// garbage_bucket = 1. Their match rows get the Garbage quality as status_id. Each distinct
        /// combination of row id and attribute values gets a candidate bucket, but an existing
        /// garbage bucket of the same entity and top-level rule with identical attribute values is
        /// reused instead. Returns true once the batch completes.
        /// </summary>
        private bool CreateBucketsAndMatchesForGarbageLdmRows(Int64? parentRuleScopeId, SqlConnection connection)
        {
            bool retval = true;

            try
            {
                /* 
                The general plan here is to loop through each attribute collecting the 
                columns values, primary keys, and whatnot for each bucket.
                We build up some SQL then send it to the database for processing.
                */

                // I'm sorry, theses variables are such distinct hacks. :)
                String columnNames = "";

                // The usual where clause in this case requires that the ac row not ALREADY be matched.
                // Obviously, otherwise nothing will be marked as garbage.
                String whereClause = String.Format("not exists (select ac_id from adm.match_no_hash m where ac_id = e.[{0}])",
                                    _Entity.IdentityAttribute.Name);

                String unionFromUniqueBuckets = "";
                // Columns are used raw, without cast or collation, and no non-empty condition is
                // added. Rows with NULL or empty attribute values are therefore bucketed as
                // garbage too.
                foreach (string attributeName in this.Attributes)
                {
                    if (0 == columnNames.Length)
                    {
                        // first time through
                        columnNames = String.Format("[{0}]", attributeName);
                    }
                    else
                    {
                        // consequent times through add a comma
                        columnNames = columnNames + String.Format(", [{0}]", attributeName);
                    }

                    Int64 attributeId = _Entity.Attributes[attributeName].ID;
                    
                    // Each attribute gives one SELECT of candidate bucket, attribute id, value,
                    // parent rule and this rule. The UNION of these SELECTs fills the table
                    // variable @unique_bucket_attribute_values, whose rows are compared with the
                    // values of existing buckets.
                    string unionFromUniquePart
                        = String.Format(@"select 
    new_bucket_id
    ,{0} -- attributeId
    ,cast([{1}] as nvarchar(max)) -- attributeValue
    ,{2} -- parent_rule_id
    ,{3} -- rule_id
from #unique_buckets ub", attributeId, attributeName, _ParentMatchingRuleId, Id);

                    if (0 == unionFromUniqueBuckets.Length)
                    {
                        // first time through
                        unionFromUniqueBuckets = unionFromUniquePart;
                    }
                    else
                    {
                        // consequent times through add a comma
                        unionFromUniqueBuckets = unionFromUniqueBuckets + String.Format("{0}union{0}{1}", Environment.NewLine, unionFromUniquePart);
                    }
                }

                string filter = string.Empty;
                string scope = string.Empty;

                if (!parentRuleScopeId.HasValue || parentRuleScopeId == -1L)
                {
                    // @max_bucket_id falls back to 0 through ISNULL on an empty table and offsets
                    // ROW_NUMBER, so candidate ids lie above every existing bucket. The grouping
                    // includes the entity key as [EntityPK]. Candidates therefore follow
                    // individual rows rather than shared values, and the key joins each row back
                    // to its own candidate.
                    filter = @"

DECLARE @max_bucket_id BIGINT

SELECT @max_bucket_id = ISNULL(MAX(bucket_id), 0)
FROM adm.bucket_no_hash

select
    [{7}] [EntityPK], -- entity id column name
    {0} -- columnNames
    , row_number() over(order by {0})
    + @max_bucket_id as new_bucket_id
into #unique_buckets
from [ldm].[{6}] e -- entity name
where
    {1} -- whereClause
group by 
    [{7}], -- entity id column name
    {0} -- columnNames

DECLARE @unique_bucket_attribute_values TABLE (bucket_id BIGINT,
                                    attribute_id BIGINT,
                                    attribute_value NVARCHAR(MAX),
                                    parent_rule_id BIGINT,
                                    rule_id BIGINT)

insert into @unique_bucket_attribute_values
    (bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id)
{5} -- unionFromUniqueBuckets

insert into adm.bucket_no_hash
    (bucket_id, entity_id, matching_rule_id, garbage_bucket)
select 
    new_bucket_id
    , {2} -- entityId -> {6}
    , {10} -- matching_rule (top) 
    , 1 -- garbage row
from #unique_buckets ub
where not exists (select null 
                from adm.bucket_no_hash bnh
                where bnh.entity_id = {2}
                and bnh.matching_rule_id = {10}
                and bnh.garbage_bucket = 1
                and
                (select attribute_id, attribute_value
                from adm.bucket_attribute_value bav
                where bav.bucket_id = bnh.bucket_id
                order by attribute_id
                for xml raw)
                = 
                (select attribute_id, attribute_value
                from @unique_bucket_attribute_values bav
                where bav.bucket_id = ub.new_bucket_id
                order by attribute_id
                for xml raw))
    
insert adm.bucket_attribute_value
select ub.bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id
from @unique_bucket_attribute_values ub
inner join adm.bucket_no_hash b on ub.bucket_id = b.bucket_id

insert into adm.match_no_hash
	(bucket_id, ac_id, parent_rule_id, rule_id, status_id)
select 
    bnh.bucket_id
    , e.[{7}] -- entity id column name
    , {3} -- parent matching rule id
    , {4} -- child matching rule id
    , {9} -- quality (garbage status_id=999)
from [ldm].[{6}] e -- entity name
join #unique_buckets ub on 
    ub.[EntityPK] = e.[{7}] -- entity id column name
join adm.bucket_no_hash bnh on
	bnh.bucket_id = coalesce(
        (select b.bucket_id from adm.bucket_no_hash b where b.bucket_id = ub.new_bucket_id),
        (select min(g.bucket_id)
        from adm.bucket_no_hash g
        where g.entity_id = {2}
        and g.matching_rule_id = {10}
        and g.garbage_bucket = 1
        and
        (select attribute_id, attribute_value
        from adm.bucket_attribute_value bav
        where bav.bucket_id = g.bucket_id
        order by attribute_id
        for xml raw)
        = 
        (select attribute_id, attribute_value
        from @unique_bucket_attribute_values bav
        where bav.bucket_id = ub.new_bucket_id
        order by attribute_id
        for xml raw)))

-- Finally kill the temporary table
drop table #unique_buckets
";
                    // Attribute sets are compared by serializing each bucket's attribute_id and
                    // attribute_value rows with FOR XML RAW, ordered by attribute_id, and
                    // comparing the strings. A candidate equal to an existing garbage bucket is
                    // not inserted. Because candidate ids lie above the old maximum, the inner
                    // join then keeps attribute rows only for inserted candidates. COALESCE
                    // matches each row to its new candidate, or else to the lowest existing equal
                    // bucket.
                    filter = String.Format(filter,
                        columnNames,                        // 0
                        whereClause,                        // 1
                        _Entity.ID,                         // 2
                        _ParentMatchingRuleId,              // 3
                        Id,                                 // 4
                        unionFromUniqueBuckets,             // 5
                        _Entity.DatabaseObjectName,         // 6
                        _Entity.IdentityAttribute.Name,     // 7
                        "",                                 // 8
                        (int)MatchRule.QualityType.Garbage, // 9
                        _matchingRuleId);                   // 10
                }
                else
                {
                    // The scoped garbage batch declares the table variable before the SELECT INTO
                    // and adds the tag_data and tag_rule joins with the r.tag_id filter. The match
                    // insert needs no scope filter of its own, because it joins each row to its
                    // own scoped candidate by EntityPK.
                    filter = @"

DECLARE @max_bucket_id BIGINT

SELECT @max_bucket_id = ISNULL(MAX(bucket_id), 0)
FROM adm.bucket_no_hash

DECLARE @unique_bucket_attribute_values TABLE (bucket_id BIGINT,
                                    attribute_id BIGINT,
                                    attribute_value NVARCHAR(MAX),
                                    parent_rule_id BIGINT,
                                    rule_id BIGINT)

select
    [{7}] [EntityPK], -- entity id column name
    {0} -- columnNames
    , row_number() over(order by {0}) -- columnNames
    + @max_bucket_id as new_bucket_id
into #unique_buckets
from [adm].[tag_data] t
	inner join [ldm].[{6}] e -- entity name
    on t.AC_ID = e.[{7}] -- entity primary key
    inner join adm.tag_rule r on t.tag_rule_id = r.tag_rule_id
where
    {1} -- whereClause
    and r.tag_id = {9} -- parent rule scope id
group by 
    [{7}], -- entity id column name
    {0} -- columnNames

insert into @unique_bucket_attribute_values
    (bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id)
{5} -- unionFromUniqueBuckets

insert into adm.bucket_no_hash
    (bucket_id, entity_id, matching_rule_id, garbage_bucket)
select 
    new_bucket_id
    , {2} -- entityId -> {6}
    , {11} -- matching_rule (top) 
    , 1 -- garbage row
from #unique_buckets ub
where not exists (select null 
                from adm.bucket_no_hash bnh
                where bnh.entity_id = {2}
                and bnh.matching_rule_id = {11}
                and bnh.garbage_bucket = 1
                and
                (select attribute_id, attribute_value
                from adm.bucket_attribute_value bav
                where bav.bucket_id = bnh.bucket_id
                order by attribute_id
                for xml raw)
                = 
                (select attribute_id, attribute_value
                from @unique_bucket_attribute_values bav
                where bav.bucket_id = ub.new_bucket_id
                order by attribute_id
                for xml raw))

insert adm.bucket_attribute_value
select ub.bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id
from @unique_bucket_attribute_values ub
inner join adm.bucket_no_hash b on ub.bucket_id = b.bucket_id

insert into adm.match_no_hash
	(bucket_id, ac_id, parent_rule_id, rule_id, status_id)
select 
    bnh.bucket_id
    , e.[{7}] -- entity id column name
    , {3} -- parent matching rule id
    , {4} -- child matching rule id
    , {10} -- quality (garbage status=999)
from [ldm].[{6}] e -- entity name
join #unique_buckets ub on 
    ub.[EntityPK] = e.[{7}] -- entity id column name
join adm.bucket_no_hash bnh on
	bnh.bucket_id = coalesce(
        (select b.bucket_id from adm.bucket_no_hash b where b.bucket_id = ub.new_bucket_id),
        (select min(g.bucket_id)
        from adm.bucket_no_hash g
        where g.entity_id = {2}
        and g.matching_rule_id = {11}
        and g.garbage_bucket = 1
        and
        (select attribute_id, attribute_value
        from adm.bucket_attribute_value bav
        where bav.bucket_id = g.bucket_id
        order by attribute_id
        for xml raw)
        = 
        (select attribute_id, attribute_value
        from @unique_bucket_attribute_values bav
        where bav.bucket_id = ub.new_bucket_id
        order by attribute_id
        for xml raw)))

-- Finally kill the temporary table
drop table #unique_buckets
";
                    // The status here is MatchRule.QualityType.Garbage rather than this rule's
                    // Quality, so garbage matches can be told apart by status_id.
                    filter = String.Format(filter,
                        columnNames,                        // 0
                        whereClause,                        // 1
                        _Entity.ID,                         // 2
                        _ParentMatchingRuleId,              // 3
                        Id,                                 // 4
                        unionFromUniqueBuckets,             // 5
                        _Entity.DatabaseObjectName,         // 6
                        _Entity.IdentityAttribute.Name,     // 7
                        "",                                 // 8
                        parentRuleScopeId.Value,            // 9
                        (int)MatchRule.QualityType.Garbage, // 10
                        _matchingRuleId);                   // 11
                }

                using (SqlCommand c = new SqlCommand(filter, connection))
                {
                    c.CommandTimeout = 0;   // wait indefinetly, some SQL tables are huge
                    // No count is read back; the method's result reflects only that the batch ran.
                    c.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(string.Format(
                    "Failed to create match for bucket for child matching rule already matched with id {0}", 
                    this.Id), e);
                throw;
            }

            return retval;
        }
    }
}
