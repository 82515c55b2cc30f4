/*
 * Answers extract requests over a composition view. Each call first resolves the requested view to
 * a composition entity and a view id. It then loads the view's rows, or its column metadata,
 * through CompositionService on the connection of a fresh DDLService. The where clause, the match
 * sets and the paging are all applied in memory after the whole view has been loaded. GetData and
 * FindData share Extract and differ only in their request and response types, while GetAttributes
 * returns the columns with no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.TM.Framework.DDL;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// Serves the rows and the column list of a composition view through CompositionService.
    /// A composition view is named by its id, or by its composition name (the composition entity's
    /// label) and then the view that was active at the timestamp, or the active view without one.
    /// Rows can be narrowed by match sets (a row is kept when its values equal every field of one
    /// match-set row, columns named through the match set's column ids) and by the where clause,
    /// written as a DataColumn filter expression over the view's column names; they are then
    /// paged (PageNbr counts from 1; a PageLength of 0 or less returns every row).
    /// </summary>
    public class CompositionExtractService : ICompositionExtractService
    {
        /// <summary>
        /// Every successful response carries this status. Failures throw instead of returning a
        /// different status.
        /// </summary>
        private const string StatusOk = "OK";

        public GetDataResponse GetData(GetDataRequest request)
        {
            return Extract(request, request.WhereClause);
        }

        public FindDataResponse FindData(FindDataRequest request)
        {
            return Extract(request, request.WhereClause);
        }

        public GetAttributesResponse GetAttributes(GetAttributesRequest request)
        {
            CompositionView view = GetCompositionView(request);
            GetAttributesResponse response = request.CreateResponse();

            var ddlService = new DDLService();
            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                Entity compositionEntity;
                long compositionViewId;
                ResolveView(view, ddlService, dal, out compositionEntity, out compositionViewId);

                List<CompositionService.CompositionAttribute> columnNames;
                // The Select below pairs the i-th attribute with columnNames[i], so the two lists
                // are read as parallel and must keep the same order and length.
                List<Attribute> attributes = new CompositionService().GetCompositionViewAttributes(
                    compositionEntity, new List<long> { compositionViewId }, GetViewDescriptionEntity(ddlService), dal, out columnNames);

                response.Data = new TableData
                {
                    Name = view.Name,
                    Columns = attributes.Select((a, i) => new TableColumn
                    {
                        Name = columnNames[i].ColumnName,
                        Type = GetWireType(a.DataType.DataTypeID),
                        Length = a.Length ?? 0,
                        MetaAttributeName = a.AttributeName,
                        MetaDataType = a.DataType.Name,
                        MetaLength = a.Length ?? 0,
                        MetaScale = a.Scale ?? 0,
                        MetaPrecision = a.Precision ?? 0
                    }).ToArray(),
                    Rows = new TableRow[0]
                };
                // No rows are returned here, so TotalRecords holds the number of columns.
                response.TotalRecords = attributes.Count;
            }

            response.Status = StatusOk;
            return response;
        }

        public void Dispose()
        {
            // Each call opens and closes its own connection; nothing is held between calls.
        }

        /// <summary>
        /// The order of steps is: resolve the view, load it, filter by the where clause, filter by
        /// every match set, take the page, and copy that page into a table with the view's schema.
        /// </summary>
        private static TResponse Extract<TResponse>(BaseExtractRequest<TResponse> request, Where where) where TResponse : BaseExtractResponse, new()
        {
            CompositionView view = GetCompositionView(request);
            TResponse response = request.CreateResponse();

            DataTable data;
            var ddlService = new DDLService();
            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                Entity compositionEntity;
                long compositionViewId;
                ResolveView(view, ddlService, dal, out compositionEntity, out compositionViewId);

                // A missing or empty column list is passed on as null rather than as an empty
                // list.
                List<string> selectedColumns = view.Columns == null || view.Columns.Length == 0 ? null : view.Columns.Select(c => c.Name).ToList();
                data = new CompositionService().GetCurrentCompositionView(dal, compositionViewId, compositionEntity, GetViewDescriptionEntity(ddlService),
                    selectedColumns, null, null, false, null, null, null, false);
            }

            // DataTable.Select reads the clause as a filter expression over the loaded column
            // names. A clause naming an unloaded column, or one with bad syntax, throws here.
            IEnumerable<DataRow> rows = where == null || string.IsNullOrEmpty(where.Clause) ? data.Rows.Cast<DataRow>() : data.Select(where.Clause);
            List<MatchSet> matchSets = request.GetViews<MatchSet>().ToList();
            // A row must satisfy every match set. With no match sets, All is true for each row, so
            // every row is kept.
            List<DataRow> selectedRows = rows.Where(r => matchSets.All(m => Matches(r, m))).ToList();

            // Example: with PageNbr 3 and PageLength 20, 40 rows are skipped and the next 20
            // taken. A PageNbr of 0 or less is treated as page 1, but the response still echoes
            // the requested number.
            IEnumerable<DataRow> page = request.PageLength > 0
                ? selectedRows.Skip((Math.Max(request.PageNbr, 1) - 1) * request.PageLength).Take(request.PageLength)
                : selectedRows;
            // Clone copies the schema without any rows, and ImportRow then copies the values of
            // each page row into it.
            DataTable pageTable = data.Clone();
            foreach (DataRow row in page)
            {
                pageTable.ImportRow(row);
            }

            response.Data = pageTable;
            response.Data.Name = view.Name;
            // TotalRecords counts all rows that passed the filters, not just the rows on this
            // page.
            response.TotalRecords = selectedRows.Count;
            response.PageNbr = request.PageNbr;
            response.PageLength = request.PageLength;
            response.Status = StatusOk;
            return response;
        }

        /// <summary>
        /// Only the first CompositionView of the request is used, and it must carry either a name
        /// or a positive id.
        /// </summary>
        private static CompositionView GetCompositionView<TResponse>(BaseExtractRequest<TResponse> request) where TResponse : BaseExtractResponse, new()
        {
            CompositionView view = request.GetViews<CompositionView>().FirstOrDefault();
            if (view == null || (string.IsNullOrEmpty(view.Name) && view.ID <= 0))
            {
                throw new ArgumentException("The request names no composition view.", "request");
            }
            return view;
        }

        /// <summary>
        /// A match set without data does not narrow the rows.
        /// </summary>
        private static bool Matches(DataRow row, MatchSet matchSet)
        {
            if (matchSet.Data == null)
            {
                return true;
            }
            // Fields are looked up from their id to a column name. A field whose id is not among
            // the match set's columns fails its match-set row. Values are compared as
            // invariant-culture strings with ordinal case-sensitive equality, so a decimal 12.5
            // must be given as "12.5". A non-null but empty Data keeps no row, and duplicate
            // column ids make ToDictionary throw.
            Dictionary<int, string> columns = (matchSet.Columns ?? new Column[0]).ToDictionary(c => c.ID, c => c.Name);
            return matchSet.Data.Any(fields => fields.All(f => columns.ContainsKey(f.ID)
                && string.Equals(Convert.ToString(row[columns[f.ID]], CultureInfo.InvariantCulture), f.Value, StringComparison.Ordinal)));
        }

        /// <summary>
        /// There are three cases. With an id only, the name comes from the composition rule of that
        /// view's composition. With a name only, the id is the latest view, or the view at the
        /// timestamp. With both, both are used as given.
        /// </summary>
        private static void ResolveView(CompositionView view, DDLService ddlService, SimpleDataAccess dal, out Entity compositionEntity, out long compositionViewId)
        {
            var compositionService = new CompositionService();
            var ruleManager = new CompositionRuleManager();
            string compositionName = view.Name;
            compositionViewId = view.ID;

            if (string.IsNullOrEmpty(compositionName))
            {
                // The composition id is narrowed to int to look up its rule, and a missing rule
                // leaves the name null, which fails the check below.
                CompositionRule rule = ruleManager.GetCompositionRule((int)compositionService.GetCompositionId(compositionViewId, dal.Connection));
                compositionName = rule == null ? null : rule.CompositionName;
            }
            else if (compositionViewId <= 0)
            {
                CompositionRule rule = ruleManager.GetCompositionRule(compositionName);
                if (rule != null)
                {
                    // The timestamp is parsed with the invariant culture, so an unparseable value
                    // throws a FormatException.
                    compositionViewId = string.IsNullOrEmpty(view.TimeStamp)
                        ? CompositionCore.GetLatestCompositionViewId(rule.MasterRuleId, dal.Connection)
                        : GetCompositionViewIdAt(rule.MasterRuleId, DateTime.Parse(view.TimeStamp, CultureInfo.InvariantCulture), dal.Connection);
                }
            }

            compositionEntity = compositionName == null ? null : compositionService.GetCompositionEntity(compositionName, ddlService);
            // An unknown name, a rule with no view, or a timestamp earlier than every view all end
            // here with a zero id or a null entity.
            if (compositionEntity == null || compositionViewId <= 0)
            {
                throw new ArgumentException(string.Format("No composition view matches {0}.", string.IsNullOrEmpty(view.Name) ? view.ID.ToString() : view.Name), "request");
            }
        }

        /// <summary>
        /// The view of the composition created last at or before the time.
        /// </summary>
        private static long GetCompositionViewIdAt(long compositionId, DateTime timeStamp, SqlConnection connection)
        {
            const string sql = @"SELECT TOP 1 composition_view_id FROM adm.composition_view
                WHERE composition_id = @compositionId AND create_date <= @timeStamp ORDER BY create_date DESC";

            // A CommandTimeout of 0 lets the query run without a time limit.
            using (var command = new SqlCommand(sql, connection) { CommandTimeout = 0 })
            {
                command.Parameters.Add("@compositionId", SqlDbType.BigInt).Value = compositionId;
                command.Parameters.Add("@timeStamp", SqlDbType.DateTime).Value = timeStamp;
                object id = command.ExecuteScalar();
                // A composition with no view created by that time gives 0, which ResolveView then
                // rejects.
                return id == null || id == DBNull.Value ? 0 : Convert.ToInt64(id);
            }
        }

        private static Entity GetViewDescriptionEntity(DDLService ddlService)
        {
            return ddlService.Schemas["adm"].Entities["composition_view_description"];
        }

        /// <summary>
        /// The TableData type name of the values of an attribute of this data type.
        /// </summary>
        private static string GetWireType(DataTypeEnum dataType)
        {
            // Any data type not listed below, such as text, is sent as "string".
            switch (dataType)
            {
                case DataTypeEnum.Number:
                    return "long";
                case DataTypeEnum.Decimal:
                    return "decimal";
                case DataTypeEnum.Date:
                    return "datetime";
                case DataTypeEnum.Boolean:
                    return "bool";
                default:
                    return "string";
            }
        }
    }
}
