namespace TALLENEX.GalveVo.Service.Composition
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using TALLENEX.GalveVo.Framework.Composition;
    using TALLENEX.GalveVo.Framework.ContractModel.Common;
    using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
    using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
    using TALLENEX.GalveVo.Service.Common;
    using TALLENEX.GalveVo.Service.Composition.LogicRules;
    using TALLENEX.GalveVo.Service.StateMachine;
    using TALLENEX.TM.Framework.DDL;
    using TALLENEX.TM.Framework.DDL.DDLModules;
    using TALLENEX.TM.Framework.DDL.QueryBuilder;
    using TALLENEX.TM.Framework.Metadata.Manager;
    using TALLENEX.TM.Utilities;
    using TALLENEX.TM.Utilities.QueryBuilder;
    using TALLENEX.TM.Utilities.QueryBuilder.Expression;
    using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

    /// <summary>
    /// service class
    /// </summary>
    public class CompositionService
    {
        /// <summary>
        /// The composition schema name
        /// </summary>
        public static readonly string CompositionSchemaName = "cdm";

        /// <summary>
        /// The composition history schema name
        /// </summary>
        private const string CompositionHistorySchemaName = "cdm_hdm";

        /// <summary>
        /// The column name field
        /// </summary>
        private const string CompositionColumnNameField = "column_name";

        /// <summary>
        /// The id
        /// </summary>
        private const string RuleVersionIdAttributeName = "rule_version_id";

        /// <summary>
        /// The attribute name field
        /// </summary>
        private const string CompositionAttributeFieldName = "composition_attribute_name";

        /// <summary>
        /// The attribute name field
        /// </summary>
        private const string ColumnOrderFieldName = "column_order";

        /// <summary>
        /// Delta filter applied to the composition query
        /// </summary>
        public delegate string DeltaFilter(string sql, long distributionId, long workerId);

        /// <summary>
        /// Gets the composition view.
        /// </summary>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="stateIds">The state ids.</param>
        /// <param name="severityIds">The severity ids.</param>
        /// <param name="holdAllIfUnactioned">set to true if all should be held while there are unactioned exceptions.</param>
        /// <param name="deltaFilter">The delta filter.</param>
        /// <param name="distributionId">The distribution id.</param>
        /// <param name="workerId">The worker id.</param>
        /// <param name="dal">The dal.</param>
        /// <param name="selectedColumns">The selected columns.</param>
        /// <returns>Returns the view for the given parameters</returns>
        public DataTable GetCompositionView(
            Entity compositionEntity,
            Entity compositionViewDescriptionEntity,
            long compositionViewId,
            List<long> stateIds,
            List<long> severityIds,
            bool holdAllIfUnactioned,
            DeltaFilter deltaFilter,
            long? distributionId,
            long? workerId,
            SimpleDataAccess dal,
            List<string> selectedColumns)
        {
            return this.GetCurrentCompositionView(dal, compositionViewId, compositionEntity, compositionViewDescriptionEntity, selectedColumns, stateIds, severityIds, holdAllIfUnactioned, deltaFilter, distributionId, workerId);
        }

        /// <summary>
        /// Gets the composition view.
        /// </summary>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="stateIds">The state ids.</param>
        /// <param name="severityIds">The severity ids.</param>
        /// <param name="holdAllIfUnactioned">set to true if all should be held while there are unactioned exceptions.</param>
        /// <param name="deltaFilter">The delta filter.</param>
        /// <param name="distributionId">The distribution id.</param>
        /// <param name="workerId">The worker id.</param>
        /// <param name="dal">The dal.</param>
        /// <param name="selectedColumns">The selected columns.</param>
        /// <param name="useHistory">if set to <c>true</c> [use history].</param>
        /// <returns>Returns the view for the given parameters</returns>
        public DataTable GetCompositionView(Entity compositionEntity, Entity compositionViewDescriptionEntity, long compositionViewId, List<long> stateIds, List<long> severityIds, bool holdAllIfUnactioned, DeltaFilter deltaFilter, long? distributionId, long? workerId, SimpleDataAccess dal, List<string> selectedColumns, bool useHistory)
        {
            return this.GetCurrentCompositionView(dal, compositionViewId, compositionEntity, compositionViewDescriptionEntity, selectedColumns, stateIds, severityIds, holdAllIfUnactioned, deltaFilter, distributionId, workerId, useHistory);
        }

        /// <summary>
        /// Returns filtered view of the data  which will contains only source IDs without any exceptions - Rule version 3.1 implementation
        /// </summary>
        /// <param name="sql">sql query</param>
        /// <param name="compositionViewId">composition view id</param>
        /// <param name="stateIds">state ids</param>
        /// <param name="severityIds">severity ids</param>
        /// <returns>returns update version of sql string</returns>
        private static string GetCompositionFilterBasedOnExceptions(string sql, long compositionViewId, List<long> stateIds, List<long> severityIds)
        {
            // With no state ids and no severity ids the query is returned unchanged, so every row
            // of the view is served, including rows that have exceptions.
            if (stateIds == null || stateIds.Count == 0)
            {
                if (severityIds == null || severityIds.Count == 0)
                {
                    return sql;
                }
            }

            // The exception join is spliced in by replacing the exact "\r\nWHERE\r\n" text that
            // the query builder writes, and the "IS NULL" test is appended at the very end, so
            // this only works while the builder keeps that layout and the WHERE clause is the last
            // clause. The LEFT JOIN with "e.[composition_view_id] IS NULL" keeps only rows that
            // have no exception entry at all in this view.
            StringBuilder sb = new StringBuilder(sql.Replace("\r\nWHERE\r\n", " LEFT OUTER JOIN [adm].[exception_entry] e ON [compositionView].[source_row_id]=e.[source_row_id] \r\n\t                                                    AND [compositionView].[composition_view_id]=e.[composition_view_id]\r\n                                                        WHERE ") + " AND e.[composition_view_id] IS NULL");

            // Both lists stay empty unless severities were given. When only states are given, the
            // state branch has no severity restriction.
            string ids = string.Empty;
            string notIds = string.Empty;

            // Second UNION branch: rows whose exceptions all fall outside the requested severities
            // are also served. For example, with severities {2,3}, a row whose only exception has
            // severity 1 passes, but a row with a severity 2 exception does not, unless the state
            // branch below lets it back in.
            if (severityIds != null && severityIds.Count > 0)
            {
                ids = " AND e.[exception_severity_id] IN (" + CommonHelper.GetListOfIds(severityIds) + ")";
                notIds = " AND e.[exception_severity_id] NOT IN (" + CommonHelper.GetListOfIds(severityIds) + ")";

                // append original union statement
                sb.Append(string.Empty +
                    "\r\n                            UNION ");     // keep the indentation as it is
                sb.Append(sql.Replace("\r\nWHERE\r\n", " INNER JOIN [adm].[exception_entry] e ON [compositionView].[source_row_id]=e.[source_row_id] \r\n\t                                                        AND [compositionView].[composition_view_id]=e.[composition_view_id]\r\n                                                            WHERE "));
                sb.Append(notIds);
            }

            // Third UNION branch: rows whose exception workitem is in one of the requested
            // workflow states. "ids" is empty when no severities were given, so this branch then
            // accepts exceptions of any severity.
            if (stateIds != null && stateIds.Count > 0)
            {
                sb.Append(string.Empty +
                    "\r\n                            UNION ");  // keep the indentation as it is
                // This replacement text has no leading space before INNER JOIN, unlike the other
                // two branches, so the branch relies on the builder's text ending in a way that
                // still parses. Keep the joins and the appended conditions in step with one
                // another.
                sb.Append(sql.Replace("\r\nWHERE\r\n", "INNER JOIN [adm].[exception_entry] e ON [compositionView].[source_row_id]=e.[source_row_id] \r\n\t                                                        AND [compositionView].[composition_view_id]=e.[composition_view_id]\r\n\t                                                        INNER JOIN [adm].[workitem] w ON e.[exception_entry_id]=w.[object_id]\r\n                                                            WHERE "));
                sb.Append(ids);
                // Only workitems of the composition data context and the exception activity count
                // here. The state ids are inlined as a list, not passed as parameters.
                sb.Append(string.Format(" AND w.[context_id]={0}\tAND w.[activity_id]={1} AND w.[current_state_id] IN ({2})", (int)ContextType.CompositionExceptionRaised, (int)ActivityType.Exception, CommonHelper.GetListOfIds(stateIds)));
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Beautify column names so it can match with what is in the configurartion
        /// </summary>
        /// <param name="compositionAttributes">The composition attributes.</param>
        /// <param name="dt">The data table whose columns are renamed.</param>
        /// <returns>Returns the data table with renamed columns.</returns>
        private static DataTable BeautifyColumnNames(List<CompositionAttribute> compositionAttributes, DataTable dt)
        {
            var allCoumns = dt.Columns.Cast<DataColumn>().ToList();

            //if there are duplicate columns we need to resolve that 
            var visitedRecords = new List<int>();
            // All is used only as a loop: every lambda returns true, so every column is visited.
            allCoumns.All(column => 
            {
                var columnOrdinal = column.Ordinal;
                var compositionAttribute =
                    compositionAttributes.AsParallel().FirstOrDefault(f => f.AttributeName == column.ColumnName);

                // Columns already renamed while resolving an earlier duplicate group are skipped
                // here, so they are not renamed a second time.
                if (visitedRecords.AsParallel().Any(a => a == columnOrdinal) == false)
                {
                    //get upper limit of duplicates
                    var duplicates = allCoumns.AsParallel()
                                        .Any(a => a.ColumnName == compositionAttribute.ColumnName &&
                                                        a.Ordinal != columnOrdinal)
                                     ? allCoumns.AsParallel()
                                               .Where(
                                                   w => w.ColumnName == compositionAttribute.ColumnName && w.Ordinal != columnOrdinal)
                                               .ToList()
                                     : null;

                    if (duplicates != null && duplicates.Count() > 0)
                    {
                        //determine which is config
                        var duplicateCount = duplicates.Count();
                        var resolvedDuplicates = new List<int>();
                        
                        var counter = 0;
                        CompositionAttribute currentAttribute = null;

                        // Each pass renames the duplicates whose target name is now free. There
                        // are at most as many passes as there are duplicates, so a cycle of names
                        // cannot loop forever.
                        while (duplicateCount > 0 && resolvedDuplicates.Count <= duplicateCount)
                        {
                            if (counter++ >= duplicateCount)
                                break;

                            duplicates.Where(w => !resolvedDuplicates.Contains(w.Ordinal)).All(
                                a =>
                                    {
                                        currentAttribute =
                                            compositionAttributes.AsParallel().FirstOrDefault(
                                                f => f.AttributeName == a.ColumnName);

                                        // A rename happens only when no other column currently has
                                        // the target name, because DataTable column names must be
                                        // unique.
                                        if (allCoumns.AsParallel()
                                                .Any(
                                                    aa =>
                                                    aa.ColumnName == currentAttribute.ColumnName &&
                                                    aa.Ordinal != a.Ordinal) == false)
                                        {
                                            dt.Columns[a.ColumnName].ColumnName = compositionAttributes.AsParallel()
                                                .FirstOrDefault(f => f.AttributeName == a.ColumnName).ColumnName;

                                            visitedRecords.Add(a.Ordinal);
                                            resolvedDuplicates.Add(a.Ordinal);
                                        }

                                        return true;
                                    });
                        }

                        // Some duplicate could not get a unique name, so the table would have
                        // clashing labels. The message reports the display name that was tried
                        // last.
                        if (resolvedDuplicates.Count < duplicateCount)
                        {
                            throw new InvalidOperationException("Duplicate column label(s):" + currentAttribute.ColumnName);
                        }
                    }
                    // The current column itself is renamed last, after its duplicates have been
                    // moved out of the way.
                    dt.Columns[compositionAttribute.AttributeName].ColumnName = compositionAttribute.ColumnName;
                }

                return true;
            });
            return dt;
        }

        /// <summary>
        /// Gets the local composition runs versions that can be deleted (data)
        /// </summary>
        /// <param name="compositionId">composition id</param>
        /// <param name="compositionViewId">composition view id</param>
        /// <param name="ddlService">DDLService</param>
        /// <param name="dal">DAL</param>
        /// <returns>List of composition view ids</returns>
        public List<long> GetCompositionPreviousRunViewIdWhichDataCanBeDeleted(long compositionId, long compositionViewId, DDLService ddlService, SimpleDataAccess dal)
        {
            // The first insert collects views created strictly before the given view that still
            // have data. The second insert marks the views that still hold unactioned exceptions
            // of a severity used by this composition's file distributions, where the view is
            // scheduled but not in any worker's succeeded distribution. The final select returns
            // the collected views that are not marked.
            var sql = @"
                    --declare @compositionId bigint
                    --declare @compositionViewId bigint

                    --set @compositionId = 
                    --set @compositionViewId = 

                    declare @AllCompViewIdConsideredToDeletion table ( id bigint )
                    declare @CompViewIdWithSeverityExceptions table ( id bigint )

                    insert into @AllCompViewIdConsideredToDeletion 
	                    SELECT v1.composition_view_id 
	                    FROM adm.composition_view v1
		                    JOIN adm.composition_view v2
			                    ON v1.composition_Id = v2.composition_id
	                    WHERE v1.composition_id=@compositionId
		                    AND v2.composition_view_id=@compositionViewId 
		                    AND v1.create_date<v2.create_date
		                    AND v1.composition_view_id IN 
			                    (SELECT DISTINCT composition_view_id FROM {0}) 

                    insert into @CompViewIdWithSeverityExceptions
	                    SELECT e.composition_view_id --, COUNT(e.exception_entry_id) AS excepton_count
		                    FROM [adm].[exception_entry] e
			                    LEFT OUTER JOIN [adm].[workitem] w ON e.[exception_entry_id]=w.[object_id]
			                    LEFT OUTER JOIN [adm].[state_transition] t ON w.current_state_id = t.from_state_id
		                    WHERE e.[composition_view_id] IN (select id from @AllCompViewIdConsideredToDeletion) AND
			                    e.[exception_severity_id] IN (
					                    SELECT DISTINCT exception_severity_id 
					                    FROM adm.exception_distribution_severity s
						                    INNER JOIN adm.File_distribution_definition d 
							                    ON d.exception_distribution_id = s.exception_distribution_id
					                    WHERE d.composition_id = @compositionId) 
			                    AND 
			                    NOT(t.state_transition_id IS NULL AND w.workitem_id IS NOT NULL)
                                AND
				                    e.composition_view_id IN ( -- is scheduled for distribution and not processed
				                    SELECT composition_view_id FROM adm.scheduler_link where composition_view_id NOT IN (
					                    -- get composition view id for a given worker
					                    SELECT data.value('data(/)', 'bigint') FROM adm.worker_metadata_attribute_values WHERE attribute_id IN (
						                    SELECT attribute_id FROM adm.worker_metadata_attributes WHERE attribute_name = 'composition_view_id'
						                    AND metadata_id IN (
							                    SELECT metadata_id FROM adm.worker_metadata WHERE worker_id IN (
								                    SELECT worker_id FROM adm.workers WHERE current_activity = 'Distribution' AND [state] = 'ProcessingSucceeded' 
							                    )
						                    )
					                    )
				                    )
			                    ) 
		                    GROUP BY e.composition_view_id
		                    HAVING COUNT(e.exception_entry_id) > 0	
	
	                -- composition_view_id without exceptions
                    select a.id from @AllCompViewIdConsideredToDeletion a
	                    left join @CompViewIdWithSeverityExceptions b on a.id = b.id
	                    where b.id is null";


            var result = new List<long>();
            var compositionManager = new CompositionRuleManager();
            var compositionEntity = compositionManager.GetCompositionEntity((int)compositionId);

            if (compositionEntity == null)
            {
                return null;
            }

            // The data table name is inlined as {0}, and the ids are bound as parameters. The
            // first attribute group's physical entity is taken as the composition's data table.
            sql = string.Format(sql, compositionEntity.AttributeGroups[0].PhysicalEntity.FullyQualifiedDatabaseObjectName);

            // CommandTimeout 0 means no timeout, so a large history can make this call block for a
            // long time.
            using (var command = new SqlCommand(sql, dal.Connection) { CommandTimeout = 0 })
            {
                command.Parameters.Add("@compositionId", SqlDbType.BigInt).Value = compositionId;
                command.Parameters.Add("@compositionViewId", SqlDbType.BigInt).Value = compositionViewId;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetInt64(0));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the current composition view.
        /// </summary>
        /// <param name="dal">The dal.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="selectedColumns">The selected columns.</param>
        /// <param name="stateIds">The state ids.</param>
        /// <param name="severityIds">The severity ids.</param>
        /// <param name="holdAllIfUnactioned">set to true if all should be held while there are unactioned exceptions.</param>
        /// <param name="deltaFilter">The delta filter.</param>
        /// <param name="distributionId">The distribution id.</param>
        /// <param name="workerId">The worker id.</param>
        /// <returns>
        /// Returns requested composition data
        /// </returns>
        private DataTable GetCurrentCompositionView(SimpleDataAccess dal, long compositionViewId, Entity compositionEntity, Entity compositionViewDescriptionEntity, List<string> selectedColumns, List<long> stateIds, List<long> severityIds, bool holdAllIfUnactioned, DeltaFilter deltaFilter, long? distributionId, long? workerId)
        {
            return this.GetCurrentCompositionView(dal, compositionViewId, compositionEntity, compositionViewDescriptionEntity, selectedColumns, stateIds, severityIds, holdAllIfUnactioned, deltaFilter, distributionId, workerId, false);
        }

        /// <summary>
        /// Gets the current composition view.
        /// </summary>
        /// <param name="dal">The dal.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="selectedColumns">The selected columns.</param>
        /// <param name="stateIds">The state ids.</param>
        /// <param name="severityIds">The severity ids.</param>
        /// <param name="holdAllIfUnactioned">set to true if all should be held while there are unactioned exceptions.</param>
        /// <param name="deltaFilter">The delta filter.</param>
        /// <param name="distributionId">The distribution id.</param>
        /// <param name="workerId">The worker id.</param>
        /// <param name="useHistory">if set to <c>true</c> [use history].</param>
        /// <returns>
        /// Returns requested composition data
        /// </returns>
        public DataTable GetCurrentCompositionView(SimpleDataAccess dal, long compositionViewId, Entity compositionEntity, Entity compositionViewDescriptionEntity, List<string> selectedColumns, List<long> stateIds, List<long> severityIds, bool holdAllIfUnactioned, DeltaFilter deltaFilter, long? distributionId, long? workerId, bool useHistory)
        {
            // Held only when severities are given, because the count is always 0 without them.
            if (holdAllIfUnactioned && this.CountUnactionedExceptions(dal.Connection, compositionViewId, severityIds) > 0)
            {
                return null;
            }

            List<CompositionAttribute> compositionAttributes;

            // Get the attributes for the view
            List<Attribute> compositionViewAttributes;
            // A null selectedColumns means all columns of the view definition. An empty list
            // yields no attributes.
            if (selectedColumns == null)
            {
                compositionViewAttributes = this.GetCompositionViewAttributes(compositionEntity, new List<long> { compositionViewId }, compositionViewDescriptionEntity, dal, out compositionAttributes);
            }
            else
            {
                compositionViewAttributes = this.GetSelectedCompositionViewAttributes(compositionEntity, compositionViewId, selectedColumns, compositionViewDescriptionEntity, dal, out compositionAttributes);
            }

            // The history or current choice is always taken from the view's active flag, so the
            // useHistory value passed in has no effect on which source is read.
            useHistory = this.IsViewInHistory(compositionViewId, dal);

            DataTable dt;
            if (useHistory)
            {
                // History reads skip the exception, state and delta filtering that current reads
                // apply.
                dt = this.GetCompositionHistoryData(dal, compositionViewId, compositionEntity, compositionViewAttributes, compositionAttributes);
            }
            else
            {
                dt = this.GetCompositionCurrentData(dal, compositionViewId, severityIds, compositionEntity, compositionViewAttributes, deltaFilter, workerId, distributionId, stateIds, compositionAttributes);
            }

            return dt;
        }

        /// <summary>
        /// Gets the composition current data.
        /// </summary>
        /// <param name="dal">The dal.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="severityIds">The severity ids.</param>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewAttributes">The composition view attributes.</param>
        /// <param name="deltaFilter">The delta filter.</param>
        /// <param name="workerId">The worker id.</param>
        /// <param name="distributionId">The distribution id.</param>
        /// <param name="stateIds">The state ids.</param>
        /// <param name="compositionAttributes">The composition attributes.</param>
        /// <returns>Returns the current composition data.</returns>
        private DataTable GetCompositionCurrentData(SimpleDataAccess dal, long compositionViewId, List<long> severityIds, Entity compositionEntity, List<Attribute> compositionViewAttributes, DeltaFilter deltaFilter, long? workerId, long? distributionId, List<long> stateIds, List<CompositionAttribute> compositionAttributes)
        {
            // The alias "compositionView" is required by the exception filter text, which refers
            // to [compositionView] by name.
            var select = new SelectQueryExpression(compositionViewAttributes, "compositionView");
            var composition_filter = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(
                compositionEntity.Attributes[CompositionDataModelManager.CompositionViewIdRowField].ToQueryAttribute(select.FocusEntity), 
                TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal, 
                compositionViewId);

            select.AddCriteria(composition_filter);

            string sql = select.ToString();

            if (deltaFilter != null)
            {
                // A delta filter requires both workerId and distributionId to have values, and
                // .Value throws if either is null. The filter given (041 CompositionDistributor's
                // ApplyDeltaFilter) takes the worker id first.
                sql = deltaFilter(sql, workerId.Value, distributionId.Value);
            }

            //update and execute the query
            sql = CompositionService.GetCompositionFilterBasedOnExceptions(sql, compositionViewId, stateIds, severityIds);

            return BeautifyColumnNames(compositionAttributes, dal.ExecuteQuery(sql));
        }

        /// <summary>
        /// Gets the composition history data.
        /// </summary>
        /// <param name="dal">The dal.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewAttributes">The composition view attributes.</param>
        /// <param name="compositionAttributes">The composition attributes.</param>
        /// <returns>Returns the composition history data.</returns>
        private DataTable GetCompositionHistoryData(SimpleDataAccess dal, long compositionViewId, Entity compositionEntity, List<Attribute> compositionViewAttributes, List<CompositionAttribute> compositionAttributes)
        {
            SelectQueryExpression select = new SelectQueryExpression(compositionViewAttributes, "compositionView");
            var composition_filter = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(
                compositionEntity.Attributes[CompositionDataModelManager.CompositionViewIdRowField].ToQueryAttribute(select.FocusEntity),
                TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal,
                compositionViewId);

            select.AddCriteria(composition_filter);

            string sql = select.ToString();

            // The select list is reused from the builder's output up to the first "FROM", and the
            // FROM and WHERE parts are replaced by the history tables. The alias passed as {4}
            // must match the one given to SelectQueryExpression, or the column prefixes no longer
            // resolve.
            int indexOfFrom = sql.IndexOf("FROM");
            string columns = sql.Substring(0, indexOfFrom);

            // Example: versions 10, 12 and 15 of master 7 give only the row with [ac id] 15.
            sql = string.Format("{0} FROM {1} [{4}] WHERE [ac id] IN (" +
                    "SELECT MAX(chp.version_ac_id) FROM {1} ch " +
                        "INNER JOIN {2} chp ON ch.[ac id] = chp.version_ac_id\r\n" +
                        "WHERE [composition_view_id] = {3}\r\n" +
                        "GROUP BY chp.master_ac_id);", 
                columns,
                compositionEntity.HistoryEntity.FullyQualifiedDatabaseObjectName, 
                compositionEntity.HistoryEntity.HistoryEntity.FullyQualifiedDatabaseObjectName,
                compositionViewId,
                "compositionView");

            return BeautifyColumnNames(compositionAttributes, dal.ExecuteQuery(sql));
        }

        /// <summary>
        /// Counts the nr of unactioned exceptions.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="severityIds">The severity ids.</param>
        /// <returns>Returns nr of unactioned exceptions</returns>
        private int CountUnactionedExceptions(SqlConnection connection, long compositionViewId, List<long> severityIds)
        {
            // No severities means nothing can hold the view, so the query is skipped.
            if (severityIds == null || severityIds.Count == 0)
            {
                return 0;
            }

            // The view id and severity list are inlined, not bound. The outer join to
            // state_transition yields one row per outgoing transition, so an exception whose state
            // has several transitions is counted more than once. Callers only test for a count
            // above 0.
            string sql = string.Format("SELECT COUNT(e.exception_entry_id) " +
                                "FROM [adm].[exception_entry] e " +
                                "LEFT OUTER JOIN [adm].[workitem] w ON e.[exception_entry_id]=w.[object_id]" +
                                "LEFT OUTER JOIN [adm].[state_transition] t ON w.current_state_id = t.from_state_id" +
                                " WHERE e.[composition_view_id]={0} " +
                                    "AND e.[exception_severity_id] IN ({1})" +
                                    "AND NOT(t.state_transition_id IS NULL AND w.workitem_id IS NOT NULL)", compositionViewId, CommonHelper.GetListOfIds(severityIds));

            using (var command = new SqlCommand(sql, connection) { CommandTimeout = 0 })
            {
                object result = command.ExecuteScalar();

                if (result == null)
                {
                    return 0;
                }

                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Gets the attributes of the selected columns from the url.
        /// </summary>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="columnNames">The column names.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="dal">The dal.</param>
        /// <param name="compositionAttributes">The composition attributes.</param>
        /// <returns>
        /// Return the list of Attributes
        /// </returns>
        private List<Attribute> GetSelectedCompositionViewAttributes(Entity compositionEntity, long compositionViewId, List<string> columnNames, Entity compositionViewDescriptionEntity, SimpleDataAccess dal, out List<CompositionAttribute> compositionAttributes)
        {
            var res = new List<Attribute>();
            var viewDefinition = this.GetCompositionViewAttributeNames(compositionViewId, compositionViewDescriptionEntity, dal);
            compositionAttributes = new List<CompositionAttribute>();            
            
            foreach (var column in columnNames)
            {
                for (int i = 0; i < viewDefinition.Count; i++)
                {
                    if (viewDefinition[i].ColumnName == column)
                    {
                        compositionAttributes.Add(new CompositionAttribute { AttributeName = viewDefinition[i].AttributeName, ColumnName = viewDefinition[i].ColumnName });
                        res.Add(compositionEntity.Attributes[viewDefinition[i].AttributeName]);
                        break;
                    }
                }   
            }

            return res;
        }

        /// <summary>
        /// Gets the attributes of the composition view.
        /// </summary>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewIds">The composition view ids.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="dal">The dal.</param>
        /// <param name="compositionAttributes">The composition attributes.</param>
        /// <returns>
        /// Return the list of Attributes
        /// </returns>
        public List<Attribute> GetCompositionViewAttributes(Entity compositionEntity, List<long> compositionViewIds, Entity compositionViewDescriptionEntity, SimpleDataAccess dal, out List<CompositionAttribute> compositionAttributes)
        {
            List<CompositionAttribute> viewDefinition;

            compositionAttributes = new List<CompositionAttribute>();
            var res = new List<Attribute>();

            foreach (long compositionViewId in compositionViewIds)
            {
                viewDefinition = this.GetCompositionViewAttributeNames(compositionViewId, compositionViewDescriptionEntity, dal);

                foreach (var compositionViewAttributeName in viewDefinition)
                {
                    if (compositionAttributes.Where(a => a.AttributeName == compositionViewAttributeName.AttributeName).FirstOrDefault() == null)
                    {
                        compositionAttributes.Add(new CompositionAttribute { AttributeName = compositionViewAttributeName.AttributeName, ColumnName = compositionViewAttributeName.ColumnName });
                        // The indexer has to find every attribute named in the definition, and a
                        // definition row naming an attribute the entity lacks fails here.
                        res.Add(compositionEntity.Attributes[compositionViewAttributeName.AttributeName]);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Gets the composition view each attributes name
        /// </summary>
        /// <param name="compositionViewId">composition view id</param>
        /// <param name="compositionViewDescriptionEntity">composition view description entity</param>
        /// <param name="dal">data access layer</param>
        /// <returns>list of composition view attributes constructed of AttributeName and ColumnName</returns>
        private List<CompositionAttribute> GetCompositionViewAttributeNames(long compositionViewId, Entity compositionViewDescriptionEntity, SimpleDataAccess dal)
        {
            var attributeNames = new List<CompositionAttribute> { 
                new CompositionAttribute 
                    { 
                        AttributeName = CompositionDataModelManager.CompositionViewIdRowField, 
                        ColumnName = CompositionDataModelManager.CompositionViewIdRowField
                    }, 
                new CompositionAttribute 
                    {
                        AttributeName = CompositionDataModelManager.CompositionSourceRowIdField,
                        ColumnName = CompositionDataModelManager.CompositionSourceRowIdField
                    } 
                };

            var query = new SelectQueryExpression(
            new List<Attribute>
                {
                    compositionViewDescriptionEntity.Attributes[CompositionAttributeFieldName],
                    compositionViewDescriptionEntity.Attributes[CompositionColumnNameField]
                }, "compositioncolumns");

            var filterCondition = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(
                query.FocusEntity.Entity.Attributes[CompositionDataModelManager.CompositionViewIdRowField].ToQueryAttribute(query.FocusEntity),
                TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal,
                compositionViewId);

            query.AddCriteria(filterCondition);

            query.AddSortOrder(
                query.FocusEntity.Entity.Attributes[ColumnOrderFieldName].ToQueryAttribute(query.FocusEntity),
                SortOrderType.Ascending);

            using (var command = new SqlCommand(query.ToString(), dal.Connection) { CommandTimeout = 0 })
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    attributeNames.Add(new CompositionAttribute
                    {
                        AttributeName = reader.GetString(reader.GetOrdinal(CompositionAttributeFieldName)),
                        ColumnName = reader.GetString(reader.GetOrdinal(CompositionColumnNameField))
                    });
                }
            }
            
            return attributeNames;
        }


        /// <summary>
        /// Gets all composition views
        /// </summary>
        /// <param name="compositionId">The composition id.</param>
        /// <param name="dal">dal</param>
        /// <returns>
        /// Returns the list of views
        /// </returns>
        public DataTable GetCompositionViews(long? compositionId, SimpleDataAccess dal)
        {
            var listOfFilters = new List<string>();

            if (compositionId.HasValue)
            {
                // The id is a long formatted into the text, so only a number can reach the SQL
                // here.
                listOfFilters.Add(string.Format("cv.composition_id = {0}", compositionId));
            }

            string sql = @"
                select distinct cv.composition_view_id, cv.composition_id, cv.create_date, cv.active, cv.note, cv.composition_version_id, cv.label
                from adm.composition_view cv inner join adm.composition_view_description cvd on cv.composition_view_id=cvd.composition_view_id";

            if (listOfFilters.Count > 0)
            {
                sql += " where " + string.Join(" and ", listOfFilters.ToArray());
            }

            return dal.ExecuteQuery(sql);
        }

        /// <summary>
        /// Get the rule version id used for the value
        /// </summary>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="dal">The dal.</param>
        /// <returns>Returns rule version id used for the value</returns>
        public int? GetCompositionValueRuleVersionId(long compositionViewId, string columnName, Entity compositionViewDescriptionEntity, SimpleDataAccess dal)
        {
            var query = new SelectQueryExpression(
                new List<Attribute>
                {
                    compositionViewDescriptionEntity.Attributes[RuleVersionIdAttributeName]
                }, "rule_ver");

            var filterCondition = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(
                query.FocusEntity.Entity.Attributes[CompositionDataModelManager.CompositionViewIdRowField].ToQueryAttribute(query.FocusEntity),
                TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal,
                compositionViewId);

            var filterCondition2 = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(
                query.FocusEntity.Entity.Attributes[CompositionColumnNameField].ToQueryAttribute(query.FocusEntity),
                TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal,
                columnName);

            query.AddCriteria(filterCondition);
            query.AddCriteria(filterCondition2);
            query.AddTopRowsRestriction(1);

            var ruleVersionId = default(int?);

            using (var command = new SqlCommand(query.ToString(), dal.Connection) { CommandTimeout = 0 })
            {
                object result = command.ExecuteScalar();
                if (result != null)
                {
                    int intResult = Convert.ToInt32(result);

                    if (intResult > 0)
                    {
                        ruleVersionId = Convert.ToInt32(result);
                    }
                }
            }

            return ruleVersionId;
        }

        /// <summary>
        /// Retrieves the complete history of a cell from a composition
        /// </summary>
        /// <param name="compositionName">name of the composition (check entity label)</param>
        /// <param name="compositionViewId">id of the specific composition view</param>
        /// <param name="sourceRowId">id of the source row</param>
        /// <param name="compositionAttributeName">attribute name in the composition entity (EG: [composition_attribute_name] from [adm].[composition_view_description])</param>
        /// <param name="ddlService">DDLService</param>
        /// <returns>a complex structre that contains the CompositionColumnName + value + date_time + user for each row in the composition history
        /// (the source_row_id is unique across history so we're filtering by that one, no matter the version_rule_id).
        /// If there's only one value in that row's history (nothing changed over time) we're not returning it.</returns>
        public DataTable GetAudits(string compositionName, long compositionViewId, long sourceRowId, string compositionAttributeName, DDLService ddlService)
        {
            using (var dataAccess = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                if (compositionViewId == 0 || sourceRowId == 0 || string.IsNullOrEmpty(compositionAttributeName))
                {
                    // we need to have value for all of these input parameters
                    return new DataTable();
                }

                var entity = ddlService.Schemas[CompositionHistorySchemaName].Entities.Where(e => e.EntityLabel == compositionName).FirstOrDefault();
                if (entity == null)
                {
                    return new DataTable();
                }

                //returning all available data
                var sql = string.Format(
                    @"SELECT [compositionView].[{0}] [value],
                                                [compositionView].[log_date] [datetime],
                                                [compositionView].[user_id] 
                                                FROM [{1}].{2}('17530101 00:00:00:000') [compositionView]
                                                WHERE [compositionView].[composition_view_id]={3}
                                                    AND [compositionView].[source_row_id]={4}
                                                ORDER BY [compositionView].[log_date] DESC",
                    compositionAttributeName.Replace("]", "]]"),
                    CompositionHistorySchemaName,
                    entity.HistoryFromDateFunctionName,
                    compositionViewId,
                    sourceRowId);

                var data = dataAccess.ExecuteQuery(sql);
                if (data.Rows.Count == 1)
                {
                    //if there is only one row in the history, the value didn't change over time, so we don't need audit
                    return new DataTable();
                }

                return data;
            }
        }

        /// <summary>
        /// return composition id related to composition view
        /// </summary>
        /// <param name="compositionViewId">composition view id</param>
        /// <param name="connection">Connection</param>
        /// <returns>composition id (long)</returns>
        public long GetCompositionId(long compositionViewId, SqlConnection connection)
        {
            string sql = "SELECT composition_id FROM adm.composition_view WHERE composition_view_id=@compositionViewId";

            using (var command = new SqlCommand(sql, connection) { CommandTimeout = 0 })
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                command.Parameters.Add("@compositionViewId", SqlDbType.BigInt).Value = compositionViewId;
                object result = command.ExecuteScalar();

                if (result == DBNull.Value || result == null)
                {
                    return 0;
                }

                return Convert.ToInt64(result);
            }
        }

        /// <summary>
        /// Gets the row history.
        /// </summary>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionId">The composition id.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="sourceRowId">The source row id.</param>
        /// <param name="compositionViewDescriptionEntity">The composition view description entity.</param>
        /// <param name="dal">The dal.</param>
        /// <returns>
        /// Returns the row history.
        /// </returns>
        public DataTable GetCompositionRowHistory(Entity compositionEntity, long compositionId, long compositionViewId, long sourceRowId, Entity compositionViewDescriptionEntity, SimpleDataAccess dal)
        {
            var compositionViewIds = this.GetPreviousCompositionViewIds(compositionId, compositionViewId, dal.Connection);

            if (compositionViewIds == null || compositionViewIds.Count == 0)
            {
                return new DataTable();
            }

            List<CompositionAttribute> compositionAttributes;
            var compositionViewAttributes = this.GetCompositionViewAttributes(compositionEntity, compositionViewIds, compositionViewDescriptionEntity, dal, out compositionAttributes);
            var select = new SelectQueryExpression(compositionViewAttributes, "compositionView");

            var composition_filter = new TM.Utilities.QueryBuilder.Expression.InCriteria(
                compositionEntity.Attributes[CompositionDataModelManager.CompositionViewIdRowField].ToQueryAttribute(select.FocusEntity),
                compositionViewIds.ToArray());

            var composition_filter_sourceRow = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(
                compositionEntity.Attributes[CompositionDataModelManager.CompositionSourceRowIdField].ToQueryAttribute(select.FocusEntity),
                TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal,
                sourceRowId);

            select.AddCriteria(composition_filter);
            select.AddCriteria(composition_filter_sourceRow);

            #region duplicate column labels code
            //When selecting multiple attributes of the same Name, select elect distinct is treated as a join, resulting in returning records
            //where the selected attributes have exactly the same value. This is a postmortem resolution - resolved by appending the column name
            //with the attribute name it is stored under
            var duplicateColumns = compositionAttributes.GroupBy(ca => ca.ColumnName).Where(c => c.Count() > 1);

            foreach (var compAttributes in duplicateColumns)
            {
                foreach (var currentAttribute in compositionAttributes.Where(ca => compAttributes.FirstOrDefault(c => c.AttributeName == ca.AttributeName) != null))
                {
                    currentAttribute.ColumnName = string.Format("{0} (stored under {1})", currentAttribute.ColumnName, currentAttribute.AttributeName);
                }
            }
            #endregion

            var dt = dal.ExecuteQuery(select);
            dt = BeautifyColumnNames(compositionAttributes, dt);

            return dt;
        }

        /// <summary>
        /// Gets the composition run version ids prior to the compositionViewId specified
        /// </summary>
        /// <param name="compositionId">composition id</param>
        /// <param name="compositionViewId">composition view id</param>
        /// <param name="connection">data connection</param>
        /// <returns>list of composition view ids</returns>
        private List<long> GetPreviousCompositionViewIds(long compositionId, long compositionViewId, SqlConnection connection)
        {
            var sql = "SELECT v1.composition_view_id " +
                    "FROM adm.composition_view v1 " +
                        "JOIN adm.composition_view v2 " +
                            "ON v1.composition_Id = v2.composition_id " +
                    "WHERE v1.composition_id=@compositionId " +
                        "AND v2.composition_view_id=@compositionViewId " +
                        "AND v1.create_date<v2.create_date";

            var compositionViewIds = new List<long>();

            using (var command = new SqlCommand(sql, connection) { CommandTimeout = 0 })
            {
                command.Parameters.Add("@compositionViewId", SqlDbType.BigInt).Value = compositionViewId;
                command.Parameters.Add("@compositionId", SqlDbType.BigInt).Value = compositionId;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        compositionViewIds.Add(reader.GetInt64(reader.GetOrdinal("composition_view_id")));			
                    }
                }
            }

            return compositionViewIds;
        }

        /// <summary>
        /// Gets the composition entity.
        /// </summary>
        /// <param name="compositionName">Name of the composition.</param>
        /// <param name="ddlService">The DDL service.</param>
        /// <returns>
        /// Returns the composition entity.
        /// </returns>
        public Entity GetCompositionEntity(string compositionName, DDLService ddlService)
        {
            return ddlService.Schemas[CompositionSchemaName].Entities.Where(e => e.EntityLabel == compositionName).FirstOrDefault();
        }

        /// <summary>
        /// Return exceptions for exceptions Ids
        /// </summary>
        /// <param name="compositionViewId">composition view Id</param>
        /// <param name="sourceRowIds">list of source row ids</param>
        /// <param name="columnName">column name accepted as a header by UI</param>
        /// <param name="exceptionSeverity">exception severity</param>
        /// <param name="description">description of the exception</param>
        /// <param name="userName">user name</param>
        /// <param name="shouldOverwrite">should overwrite flag</param>
        /// <param name="ddlService">database wrapper</param>
        /// <returns>returns a list of exceptions</returns>
        public List<GalveVoExceptionCore> GetExceptions(long compositionViewId, List<long> sourceRowIds, string columnName, ExceptionSeverity exceptionSeverity, string description, string userName, bool shouldOverwrite, DDLService ddlService)
        {
            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                // The composition id found for the view is what GetCompositionRule receives, and
                // it is 0 when the view is unknown.
                var compositionId = this.GetCompositionId(compositionViewId, dal.Connection);
                var compositionRuleManager = new CompositionRuleManager();
                var compositionRule = compositionRuleManager.GetCompositionRule((int)compositionId);
                var sheetColumnName = compositionRule.Columns.Where(c => c.Name == columnName).First().CompositionAttributeName;

                var compositionEntity = ddlService.Schemas[CompositionSchemaName].Entities.Where(e => e.EntityLabel == compositionRule.CompositionName).FirstOrDefault();
                var compositionColumnNameAttribute = compositionEntity.Attributes[sheetColumnName];
                var exceptions = new List<GalveVoExceptionCore>(sourceRowIds.Count);
                
                var singleColumnRowValues = this.GetSingleColumnRowValues(dal, compositionEntity, sourceRowIds, compositionColumnNameAttribute);

                foreach (DataRow row in singleColumnRowValues.Rows)
                {
                    // row[0] is the source row id and row[1] is the value, in the order the
                    // attributes are listed in GetSingleColumnRowValues.
                    string primaryKeyValue = this.GetValueByRowId(compositionEntity, compositionViewId, (long)row[0], new ExceptionPersistenceHelper().GetSourcePrimaryKeyName(compositionRule), dal);;

                    exceptions.Add(new GalveVoExceptionCore
                    {
                        ActivityId = (int)ActivityType.Exception,
                        SourceRowId = (long)row[0],
                        CompositionId = (long)compositionRule.RuleVersionId,
                        CompositionName = compositionRule.CompositionName,
                        TargetEntityId = compositionEntity.EntityID,
                        CompositionViewId = compositionViewId,
                        CompositionColumnName = columnName,
                        OutputValue = row[1].ToString(),
                        TargetAttributeId = compositionColumnNameAttribute.ID,
                        SourceRowPrimaryKey = primaryKeyValue,
                        SourceEntityId = compositionRule.Focus,
                        ExceptionInfo = description,
                        SeverityId = Convert.ToInt64(exceptionSeverity),
                        User = userName,
                        ExceptionTypeId = (long)ExceptionType.UserDefinedException,
                        RuleId = 0,                 // Not Set
                        ExceptionMessage = description,
                    });
                }

                return exceptions;
            }
        }
        
        /// <summary>
        /// Gets the single column of values for the set of rows
        /// </summary>
        /// <param name="dal">data access</param>
        /// <param name="compositionEntity">composition entity</param>
        /// <param name="sourceRowIds">list of source row ids</param>
        /// <param name="compositionColumnNameAttribute">column name attribute in composition entity</param>
        /// <returns>returns a DataTable of values for the specific column name attribute</returns>
        private DataTable GetSingleColumnRowValues(SimpleDataAccess dal, Entity compositionEntity, List<long> sourceRowIds, Attribute compositionColumnNameAttribute)
        {
            var selectPrimaryKeyValuesQuery = new SelectQueryExpression(
                    new List<Attribute>(2)
                    {
                        compositionEntity.Attributes[CompositionDataModelManager.CompositionSourceRowIdField],
                        compositionColumnNameAttribute 
                    },
                    "compositionView");

            var inCriteria = new TM.Utilities.QueryBuilder.Expression.InCriteria(
                compositionEntity.Attributes[CompositionDataModelManager.CompositionSourceRowIdField].ToQueryAttribute(selectPrimaryKeyValuesQuery.FocusEntity),
                sourceRowIds.ToArray());

            selectPrimaryKeyValuesQuery.AddCriteria(inCriteria);
            return dal.ExecuteQuery(selectPrimaryKeyValuesQuery);
        }

        /// <summary>
        /// Looks for the default column for a given composition view
        /// </summary>
        /// <param name="compositionViewId">composition view id</param>
        /// <param name="connection">The connection.</param>
        /// <returns>
        /// Returns CompositionRuleColumn default for a composition
        /// </returns>
        public CompositionRuleColumn GetCompositionDefaultColumn(long compositionViewId, SqlConnection connection)
        {
            var compositionRuleManager = new CompositionRuleManager();
            var compositionRule = compositionRuleManager.GetCompositionRule((int)this.GetCompositionId(compositionViewId, connection));

            return compositionRule.Columns.Where(c => c.IsPartOfRecordName == true).FirstOrDefault();
        }      

        /// <summary>
        /// Gets the value by row id.
        /// </summary>
        /// <param name="compositionEntity">The composition entity.</param>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="sourceRowId">The source row id.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="dal">The dal.</param>
        /// <returns>
        /// Returns the value.
        /// </returns>
        public string GetValueByRowId(Entity compositionEntity, long compositionViewId, long sourceRowId, string attributeName, SimpleDataAccess dal)
        {
            return new CompositionCore().GetValueByRowId(compositionEntity, compositionViewId, sourceRowId, attributeName, dal);
        }

        /// <summary>
        /// Loads the composition information for manual execption - Opens Override dialog
        /// </summary>
        /// <param name="compositionViewId">composition view Id</param>
        /// <param name="sourceRowId">source row Id</param>
        /// <param name="columnName">column name</param>
        /// <param name="outputValue">composition output value</param>
        /// <param name="ddlService">sql data wrapper</param>
        /// <returns>returns composition information</returns>
        public CompositionInfoForManualException GetCompositionInfoForManualExecption(long compositionViewId, long sourceRowId, string columnName, string outputValue, DDLService ddlService)
        {
            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                var compositionInfo = new CompositionInfoForManualException();
                var compositionRuleManager = new CompositionRuleManager();
                var compositionRule = compositionRuleManager.GetCompositionRule((int)this.GetCompositionId(compositionViewId, dal.Connection));
                var compositionService = new CompositionCore();

                compositionInfo.SourceRowId = sourceRowId;
                var compositionEntity = ddlService.Schemas[CompositionSchemaName].Entities.Where(e => e.EntityLabel == compositionRule.CompositionName).FirstOrDefault();
                compositionInfo.EntityLabel = compositionEntity.EntityLabel;

                compositionInfo.DefaultColumnValue = this.GetValueByRowId(compositionEntity, compositionViewId, sourceRowId, new ExceptionPersistenceHelper().GetSourcePrimaryKeyName(compositionRule), dal);
               
                compositionInfo.OutputValue = outputValue;

                var compositionHistoryEntity = ddlService.Schemas[CompositionHistorySchemaName].Entities.Where(e => e.EntityLabel == compositionRule.CompositionName).FirstOrDefault();
                compositionInfo.PreviousValue = compositionService.GetPreviousCompositionValue((long)compositionRule.MasterRuleId, compositionRule.CompositionName, compositionViewId, columnName, sourceRowId, compositionHistoryEntity, dal);

                return compositionInfo;
            }
        }

        /// <summary>
        /// Gets the active composition view date.
        /// </summary>
        /// <param name="compositionId">The composition id.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>Returns the active composition view date.</returns>
        public DateTime GetActiveCompositionViewDate(long compositionId, SqlConnection connection)
        {
            var sql = @"
                select create_date
                from adm.composition_view
                where active=@active 
                AND composition_id=@compositionId";

            using (var command = new SqlCommand(sql, connection) { CommandTimeout = 0 })
            {
                command.Parameters.Add("@active", SqlDbType.Bit).Value = true;
                command.Parameters.Add("@compositionId", SqlDbType.BigInt).Value = compositionId;

                object obj = command.ExecuteScalar();
                if (obj == null || obj == DBNull.Value)
                {
                    return default(DateTime);
                }

                return Convert.ToDateTime(obj);
            }
        }
        
        /// <summary>
        /// Gets the value of the target attribute for the given source rows
        /// </summary>
        /// <param name="compositionId">composition id</param>
        /// <param name="connection">connection</param>
        /// <param name="targetAttributeName">target attribute name</param>
        /// <param name="sourceRowIds">list of source row ids</param>
        /// <returns>returns the value of the first matching row</returns>
        public string GetActiveColumnValue(long compositionId, SqlConnection connection, string targetAttributeName, List<long> sourceRowIds)
        {            
            string value = string.Empty;
            var ruleCompositionManager = new CompositionRuleManager();
            var entity = ruleCompositionManager.GetCompositionEntity((int)compositionId);
            var select = new SelectQueryExpression(
                        new List<Attribute>
                            {
                                entity.Attributes[targetAttributeName],
                                entity.Attributes[CompositionDataModelManager.CompositionSourceRowIdField]
                            }, "value");

            Criteria concatenatedCriteria = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(select.FocusEntity.GetColumn(CompositionDataModelManager.CompositionSourceRowIdField), TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal, sourceRowIds[0]);

            for (int i = 1; i < sourceRowIds.Count; i++)
            {
                Criteria criteria = new TM.Utilities.QueryBuilder.Expression.MatchCriteria(select.FocusEntity.GetColumn(CompositionDataModelManager.CompositionSourceRowIdField), TM.Utilities.QueryBuilder.Expression.ComparisonOperatorType.Equal, sourceRowIds[i]);
                concatenatedCriteria = new TM.Utilities.QueryBuilder.Expression.OR(concatenatedCriteria, criteria);
            }

            select.AddCriteria(concatenatedCriteria);
            
            using (var command = new SqlCommand(select.ToString(), connection) { CommandTimeout = 0 })
            using (var reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    // A non-string value becomes null through "as", and a database NULL becomes an
                    // empty string.
                    value = reader.IsDBNull(0) ? string.Empty : reader.GetValue(0) as string;
                }
            }

            return value;
        }

        /// <summary>
        /// Deletes the composition related data of previous composition runs that can be safely removed:
        /// first the related exceptions, overrides and workitems, then the composition data itself.
        /// </summary>
        /// <param name="compositionId">composition id to be used in delete operation.</param>
        /// <param name="compositionViewId">composition view id to be used in delete operation</param>
        /// <param name="ddlService">ddl service</param>
        /// <param name="dal">DAL</param>
        public void DeleteCompositionRelatedData(long compositionId, long compositionViewId, DDLService ddlService, SimpleDataAccess dal)
        {
            var compositionViewIdToDelete = this.GetCompositionPreviousRunViewIdWhichDataCanBeDeleted(compositionId, compositionViewId, ddlService, dal);

            if (compositionViewIdToDelete == null || compositionViewIdToDelete.Count == 0)
            {
                return;
            }

            this.DeleteCompositionExceptionRelatedData(compositionId, compositionViewId, compositionViewIdToDelete, dal);
            this.DeletePreviousCompositionsData(compositionId, compositionViewIdToDelete);
        }

        /// <summary>
        /// Deletes the composition data of the previous composition views
        /// </summary>
        /// <param name="compositionId">composition id</param>
        /// <param name="compositionViewIdToDelete">previous composition views</param>
        private void DeletePreviousCompositionsData(long compositionId, List<long> compositionViewIdToDelete)
        {
            var ruleCompositionManager = new CompositionRuleManager();
            var compositionEntity = ruleCompositionManager.GetCompositionEntity((int)compositionId);

            if (compositionEntity == null)
            {
                return;
            }

            // Without a composition_view_id attribute nothing is deleted, because the bulk delete
            // is keyed on that column.
            var compositionViewIdAttribute = compositionEntity.Attributes.Where(a => a.AttributeName == "composition_view_id").FirstOrDefault();
                    
            if (compositionViewIdAttribute != null)
            {
                var bulkDelete = new SimpleBulkDelete();
                bulkDelete.SqlBulkDelete(compositionEntity, compositionViewIdAttribute, compositionViewIdToDelete);
            }
        }

        /// <summary>
        /// Removes all records linked to the composition run version id's in the list
        /// </summary>
        /// <param name="compositionId">the composition</param>
        /// <param name="currentCompositionViewId">the composition/rule version in use</param>
        /// <param name="compositionViewIds">List of the id's (long) of rows to remove</param>
        /// <param name="dal">The data record</param>
        private void DeleteCompositionExceptionRelatedData(long compositionId, long currentCompositionViewId, List<long> compositionViewIds, SimpleDataAccess dal)
        {
            List<long> finalStateIds = StateTransitionHelper.GetTerminalStateTransitions();

            // The view ids and terminal state ids are inlined lists, and an empty terminal list
            // would make "in ()" invalid SQL. The temporary tables live only on this
            // connection's session and are dropped at the end.
            string sql = string.Format(
                @"
                    -- {0} - compositionId
                    -- {1} - composition view ids coma separated list
                    -- {2} - final states coma separated list

                    create table #excepton_per_workitem 
                    (
	                    workitem_id bigint,
	                    exception_entry_id bigint
                    );

                    create table #selected_override
                    (
	                    override_id bigint
                    );

                    create table #selected_exceptions
                    (
	                    exception_id bigint
                    ); 

-- overrides                   

                    -- overrides linked to workitems in a final state
                    insert into #excepton_per_workitem 
	                    select w.workitem_id, e.exception_entry_id from adm.workitem w
		                    inner join adm.exception_entry e on w.object_id = e.exception_entry_id and e.activity_id = 5
		                    where 
                                context_id in (1,2) and 
                                w.activity_id = 5 and 
                                e.composition_view_id in ({1}) and 
                                w.current_state_id in ({2});

                    -- overrides that are expired
                    insert into #excepton_per_workitem 
	                    select w.workitem_id, e.exception_entry_id from adm.workitem w
		                    inner join adm.exception_entry e on w.object_id = e.exception_entry_id and e.activity_id = 5
		                    inner join adm.override o on o.exception_id = e.exception_entry_id
		                    where 
			                    context_id in (1,2) and 
			                    w.activity_id = 5 and
			                    e.composition_view_id in ({1}) and
			                    o.active = 0;

                    insert into #selected_override
	                    select override_id from adm.override where activity_id = 5 and exception_id in (select distinct exception_entry_id from #excepton_per_workitem);

                    -- delete all overrides (and related workitems) connected to particular composition run that are expired or linked with workitems that are in final state
                    delete r from adm.override_row r inner join #selected_override o on r.override_id = o.override_id;
                    delete r from adm.override_applied r inner join #selected_override o on r.override_id = o.override_id where r.composition_view_id != {3};
                    delete r from adm.override r inner join #selected_override o on r.override_id = o.override_id;
                    delete w from adm.workitem w inner join #selected_override o on w.object_id = o.override_id;
                    delete w from adm.workitem w inner join #excepton_per_workitem e on w.workitem_id = e.workitem_id;
                    delete e from adm.exception_entry e where e.exception_entry_id in (select distinct exception_entry_id from #excepton_per_workitem);

-- overwirtes

                    -- get all exception_id that we can safely remove
                    insert into #selected_exceptions
                        select e.exception_entry_id from adm.exception_entry e
                            inner join adm.workitem w on w.object_id = e.exception_entry_id 
                            left join adm.override o on o.exception_id = e.exception_entry_id
                            where 
                                e.activity_id = 5 and 
                                e.composition_view_id in ({1}) and 
                                o.override_id is null;

                    --delete all workitems connected to exceptions raised in composition (context = 1)
                    delete w from adm.workitem w
	                    inner join #selected_exceptions e on w.object_id = e.exception_id
		                    where 
                                context_id = 1 and 
                                w.activity_id = 5; 
		
                    -- delete all workitems associated with deleted exceptions
                    delete w from adm.workitem w 
                        inner join #selected_exceptions e on w.object_id = e.exception_id
                            where 
                                w.activity_id = 5;

                    --delete all exceptions connected to composition run		
                    delete from adm.exception_entry where exception_entry_id in (select exception_id from #selected_exceptions);

                    drop table #excepton_per_workitem;
                    drop table #selected_override;
                    drop table #selected_exceptions;",
                compositionId,                                     // {0}
                ListUtils.ToSqlList(compositionViewIds, false),    // {1}
                ListUtils.ToSqlList(finalStateIds, false),         // {2}
                currentCompositionViewId);                         // {3}

            dal.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Determines whether a CompositionView is in the history
        /// </summary>
        /// <param name="compositionViewId">composition Id</param>
        /// <param name="dal">database accessor</param>
        /// <returns>True if the view is in the history or false if not</returns>
        private bool IsViewInHistory(long compositionViewId, SimpleDataAccess dal)
        {
            string sql = "SELECT active FROM adm.composition_view WHERE composition_view_id = " + compositionViewId;

            // ExecuteScalar through the generic helper. The comparison with 1 decides between the
            // current and history sources.
            var value = DataAccessGenericHelper.GenericModify(sql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, dal.Connection);

            // When active is 1 it means that view is in the current data set otherwise it is in the history
            if (value == 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// composition attribute definition
        /// </summary>
        public class CompositionAttribute
        {
            /// <summary>
            /// gets the attribute name
            /// </summary>
            public string AttributeName { get; set; }

            /// <summary>
            /// get the column name
            /// </summary>
            public string ColumnName { get; set; }
        }
    }
}
