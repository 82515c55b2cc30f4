using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// Database side of a composition: the metadata (DDLService), one connection (Dal), the
    /// adm.composition_view rows and the source data of each record to compose.
    /// A record is a matching bucket of the focus entity (adm.bucket_no_hash / adm.match_no_hash);
    /// for a focus entity outside the ldm schema ("two-dee based") every focus row is a record of
    /// its own, keyed by its primary key. Each member row reaches its source entity through
    /// adm.mapping_link; the source schema name is the data source.
    /// Rows are put into the record under the names the rule texts use: "ldm.{source}.{entity}"
    /// for the focus entity and its related entities, "{source}.source.{entity}" for source rows.
    /// Nothing connects to the database until a member that needs it is used.
    /// </summary>
    public class CompositionDDLInterface
    {
        private const int MaxIdsPerCommand = 1000;

        private DDLService _ddlService;
        private SimpleDataAccess _dal;

        public DDLService DDLService
        {
            get { return _ddlService ?? (_ddlService = new DDLService()); }
        }

        public DDLObjectManager DDLObjectManager
        {
            get { return DDLService.Objects; }
        }

        /// <summary>
        /// Opened on the metadata connection on first use and kept for the life of this instance.
        /// </summary>
        public SimpleDataAccess Dal
        {
            get { return _dal ?? (_dal = new SimpleDataAccess((SqlConnection)DDLService.DataContext.Connection)); }
        }

        /// <summary>
        /// A matching quality accepts its own status and every better one: 2 (Fair) gives "1", "2".
        /// Zero or less (no quality configured) gives an empty list, which sets no restriction.
        /// </summary>
        public string[] ExpandQualities(int quality)
        {
            var qualities = new List<string>();
            for (int status = 1; status <= quality; status++)
            {
                qualities.Add(status.ToString());
            }
            return qualities.ToArray();
        }

        /// <summary>
        /// The focus of a composition rule is the id of its focus entity.
        /// </summary>
        public long GetEntityIdFromFocus(int focus)
        {
            return GetFocusEntity(focus).EntityID;
        }

        public string GetSchemaName(int focus)
        {
            return GetFocusEntity(focus).Schema.Name;
        }

        private Entity GetFocusEntity(long focus)
        {
            Entity entity = DDLService.Get<Entity>(focus);
            if (entity == null)
            {
                throw new ArgumentException(string.Format("No entity has the focus id {0}.", focus), "focus");
            }
            return entity;
        }

        /// <summary>
        /// Adds the view of a new composition run as the active view of the composition; the
        /// composition's earlier views become inactive. Returns the new view id.
        /// </summary>
        public long InsertCompositionView(long compositionId, int ruleVersionId, long historyLogId, string runNote)
        {
            long compositionViewId = DDLService.GetNextIdentifier();
            const string sql = @"UPDATE adm.composition_view SET active = 0 WHERE composition_id = @compositionId AND active = 1;
                INSERT INTO adm.composition_view (composition_view_id, composition_id, create_date, active, note, composition_version_id, history_log_id)
                VALUES (@compositionViewId, @compositionId, @createDate, 1, @note, @compositionVersionId, @historyLogId);";

            using (var command = new SqlCommand(sql, Dal.Connection) { CommandTimeout = 0 })
            {
                command.Parameters.Add("@compositionViewId", SqlDbType.BigInt).Value = compositionViewId;
                command.Parameters.Add("@compositionId", SqlDbType.BigInt).Value = compositionId;
                command.Parameters.Add("@createDate", SqlDbType.DateTime).Value = DateTime.Now;
                command.Parameters.Add("@note", SqlDbType.NVarChar).Value = (object)runNote ?? DBNull.Value;
                command.Parameters.Add("@compositionVersionId", SqlDbType.Int).Value = ruleVersionId;
                command.Parameters.Add("@historyLogId", SqlDbType.BigInt).Value = historyLogId;
                command.ExecuteNonQuery();
            }
            return compositionViewId;
        }

        public void SaveCompositionViewLabel(long compositionId, long compositionViewId, string label)
        {
            const string sql = "UPDATE adm.composition_view SET label = @label WHERE composition_view_id = @compositionViewId AND composition_id = @compositionId";

            using (var command = new SqlCommand(sql, Dal.Connection) { CommandTimeout = 0 })
            {
                command.Parameters.Add("@label", SqlDbType.NVarChar).Value = (object)label ?? DBNull.Value;
                command.Parameters.Add("@compositionViewId", SqlDbType.BigInt).Value = compositionViewId;
                command.Parameters.Add("@compositionId", SqlDbType.BigInt).Value = compositionId;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the records of one batch keyed by record (bucket) id.
        /// With startBucketId and batchSize the batch is the ids from startBucketId up to, not
        /// including, startBucketId + batchSize, and nextMinimumId is the first id at or past that
        /// end (null when there is none), so the caller can skip gaps in the ids. Without them the
        /// first maxBucketsToProcess records are returned. In a preview with beSmart the records
        /// with the most sources are taken first.
        /// Only members from the data sources are used: members from the store (default source)
        /// need a matching status in defaultSourceMatchingQuality, the others one in
        /// otherSourcesMatchingQuality (an empty list accepts every status). With scopes only
        /// records holding a row tagged with one of those tags are returned.
        /// </summary>
        public SortedList<long, RelatedRecordSet> GetRelatedRecordsets(
            long focusEntityId,
            RequiredAttributesSets requiredAttributes,
            List<long> scopes,
            long maxBucketsToProcess,
            List<string> dataSources,
            bool beSmart,
            bool isPreview,
            string[] defaultSourceMatchingQuality,
            string[] otherSourcesMatchingQuality,
            long storeSchemaId,
            bool is2DBased,
            long? startBucketId,
            long? batchSize,
            bool getTotalCount,
            out long? totalCount,
            out long? nextMinimumId)
        {
            Entity focusEntity = GetFocusEntity(focusEntityId);
            var filter = new MemberFilter(focusEntity, is2DBased, dataSources, scopes, storeSchemaId, defaultSourceMatchingQuality, otherSourcesMatchingQuality);
            bool isPaged = startBucketId.HasValue && batchSize.HasValue;

            var bucketIds = new List<long>();
            using (var command = new SqlCommand { Connection = Dal.Connection, CommandTimeout = 0 })
            {
                string top = maxBucketsToProcess > 0 && maxBucketsToProcess < Int64.MaxValue ? "TOP (@top) " : string.Empty;
                string range = isPaged ? " AND " + filter.RecordIdColumn + " >= @start AND " + filter.RecordIdColumn + " < @end" : string.Empty;
                string order = isPreview && beSmart && !is2DBased ? filter.SourceCountExpression + " DESC, " + filter.RecordIdColumn : filter.RecordIdColumn;
                command.CommandText = "SELECT " + top + filter.RecordIdColumn + filter.RecordsFrom(command) + range + " ORDER BY " + order;
                command.Parameters.Add("@top", SqlDbType.BigInt).Value = maxBucketsToProcess;
                if (isPaged)
                {
                    command.Parameters.Add("@start", SqlDbType.BigInt).Value = startBucketId.Value;
                    command.Parameters.Add("@end", SqlDbType.BigInt).Value = startBucketId.Value + batchSize.Value;
                }
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        bucketIds.Add(Convert.ToInt64(reader.GetValue(0)));
                    }
                }
            }

            totalCount = null;
            if (getTotalCount)
            {
                using (var command = new SqlCommand { Connection = Dal.Connection, CommandTimeout = 0 })
                {
                    command.CommandText = "SELECT COUNT(*)" + filter.RecordsFrom(command);
                    totalCount = Convert.ToInt64(command.ExecuteScalar());
                }
            }

            nextMinimumId = null;
            if (isPaged)
            {
                using (var command = new SqlCommand { Connection = Dal.Connection, CommandTimeout = 0 })
                {
                    command.CommandText = "SELECT MIN(" + filter.RecordIdColumn + ")" + filter.RecordsFrom(command) + " AND " + filter.RecordIdColumn + " >= @end";
                    command.Parameters.Add("@end", SqlDbType.BigInt).Value = startBucketId.Value + batchSize.Value;
                    object next = command.ExecuteScalar();
                    nextMinimumId = next == null || next == DBNull.Value ? (long?)null : Convert.ToInt64(next);
                }
            }

            return BuildRelatedRecordsets(focusEntity, requiredAttributes, dataSources, filter, bucketIds);
        }

        /// <summary>
        /// The record of one bucket (or, with isSingleSource, of one focus row), with every member
        /// from the data sources whatever its matching status; null when it has no member.
        /// </summary>
        public RelatedRecordSet GetRelatedRecordset(long focusEntityId, RequiredAttributesSets requiredAttributes, List<string> dataSources, long sourceRowId, bool isSingleSource)
        {
            Entity focusEntity = GetFocusEntity(focusEntityId);
            var filter = new MemberFilter(focusEntity, isSingleSource, dataSources, null, 0, null, null);
            SortedList<long, RelatedRecordSet> recordSets = BuildRelatedRecordsets(focusEntity, requiredAttributes, dataSources, filter, new List<long> { sourceRowId });

            RelatedRecordSet recordSet;
            return recordSets.TryGetValue(sourceRowId, out recordSet) ? recordSet : null;
        }

        #region Record building

        /// <summary>
        /// One row of a record: the focus row id, its matching status and the source row it was
        /// mapped from.
        /// </summary>
        private class Member
        {
            public long RecordId { get; set; }
            public long RowId { get; set; }
            public int Status { get; set; }
            public long? SourceEntityId { get; set; }
            public long? SourceRowId { get; set; }
            public string SourceName { get; set; }
        }

        /// <summary>
        /// For every data source the best member of the record (lowest status, then lowest row id)
        /// gives the focus row and its related rows; for every source entity the best member mapped
        /// from it gives the source row. Two-dee records show their one focus row under every data
        /// source.
        /// </summary>
        private SortedList<long, RelatedRecordSet> BuildRelatedRecordsets(Entity focusEntity, RequiredAttributesSets requiredAttributes, List<string> dataSources, MemberFilter filter, List<long> recordIds)
        {
            var recordSets = new SortedList<long, RelatedRecordSet>();
            if (recordIds.Count == 0)
            {
                return recordSets;
            }

            List<Member> members = GetMembers(filter, recordIds);
            if (filter.Is2DBased && dataSources != null && dataSources.Count > 0)
            {
                // The focus row stands for its record under every data source name.
                members = members.SelectMany(m => dataSources.Select(d => new Member { RecordId = m.RecordId, RowId = m.RowId, SourceEntityId = m.SourceEntityId, SourceRowId = m.SourceRowId, SourceName = d })).ToList();
            }
            var chosenMembers = members
                .Where(m => m.SourceName != null)
                .GroupBy(m => new { m.RecordId, m.SourceName })
                .Select(g => g.OrderBy(m => m.Status).ThenBy(m => m.RowId).First())
                .ToList();

            // Focus rows, with the keys of the parent entities they refer to.
            Attribute focusKey = focusEntity.PrimaryKeyAttributes[0];
            var focusAttributes = new List<Attribute>(requiredAttributes.FocusEntityAttributes ?? new List<Attribute>()) { focusKey };
            var relatedEntities = new List<KeyValuePair<Entity, List<Attribute>>>();
            if (requiredAttributes.RelatedEntitiesAttributes != null)
            {
                foreach (var related in requiredAttributes.RelatedEntitiesAttributes.Where(r => r.Value != null && r.Value.Count > 0))
                {
                    Entity relatedEntity = DDLService.Get<Entity>(related.Key);
                    Relationship toParent = relatedEntity == null ? null : focusEntity.GetRelationshipWithParentEntity(relatedEntity);
                    if (toParent != null)
                    {
                        focusAttributes.Add(toParent.ChildAttribute);
                    }
                    relatedEntities.Add(new KeyValuePair<Entity, List<Attribute>>(relatedEntity, related.Value));
                }
            }
            List<long> focusRowIds = chosenMembers.Select(m => m.RowId).Distinct().ToList();
            Dictionary<string, SourceRow> focusRows = LoadRows(focusEntity, focusAttributes, focusKey, focusRowIds.Cast<object>().ToList());

            // Related rows: the parent row a focus row refers to, or the first child row referring
            // to the focus row.
            var relatedRows = new List<KeyValuePair<Entity, Dictionary<long, SourceRow>>>();
            foreach (var related in relatedEntities.Where(r => r.Key != null))
            {
                Entity relatedEntity = related.Key;
                var rowsByFocusRow = new Dictionary<long, SourceRow>();
                Relationship toParent = focusEntity.GetRelationshipWithParentEntity(relatedEntity);
                Relationship toChild = toParent == null ? focusEntity.GetRelationshipWithChildEntity(relatedEntity) : null;
                if (toParent != null)
                {
                    Attribute parentKey = toParent.ParentAttributes[0];
                    var references = focusRowIds.Where(id => focusRows.ContainsKey(id.ToString()))
                        .ToDictionary(id => id, id => focusRows[id.ToString()][toParent.ChildAttribute.Name]);
                    Dictionary<string, SourceRow> parents = LoadRows(relatedEntity, new List<Attribute>(related.Value) { parentKey }, parentKey,
                        references.Values.Where(v => !string.IsNullOrEmpty(v)).Distinct().Cast<object>().ToList());
                    foreach (var reference in references.Where(r => r.Value != null && parents.ContainsKey(r.Value)))
                    {
                        rowsByFocusRow.Add(reference.Key, parents[reference.Value]);
                    }
                }
                else if (toChild != null)
                {
                    Dictionary<string, SourceRow> children = LoadRows(relatedEntity, new List<Attribute>(related.Value) { toChild.ChildAttribute }, toChild.ChildAttribute,
                        focusRowIds.Cast<object>().ToList());
                    foreach (long focusRowId in focusRowIds.Where(id => children.ContainsKey(id.ToString())))
                    {
                        rowsByFocusRow.Add(focusRowId, children[focusRowId.ToString()]);
                    }
                }
                relatedRows.Add(new KeyValuePair<Entity, Dictionary<long, SourceRow>>(relatedEntity, rowsByFocusRow));
            }

            // Source rows, per source entity.
            var sourceRows = new List<KeyValuePair<Entity, Dictionary<string, SourceRow>>>();
            if (requiredAttributes.SourceAttributes != null)
            {
                foreach (var source in requiredAttributes.SourceAttributes)
                {
                    Entity sourceEntity = DDLService.Get<Entity>(source.Key);
                    if (sourceEntity == null)
                    {
                        continue;
                    }
                    Attribute sourceKey = sourceEntity.PrimaryKeyAttributes[0];
                    List<object> sourceRowIds = members.Where(m => m.SourceEntityId == source.Key && m.SourceRowId.HasValue)
                        .Select(m => (object)m.SourceRowId.Value).Distinct().ToList();
                    sourceRows.Add(new KeyValuePair<Entity, Dictionary<string, SourceRow>>(sourceEntity,
                        LoadRows(sourceEntity, new List<Attribute>(source.Value) { sourceKey }, sourceKey, sourceRowIds)));
                }
            }

            Dictionary<long, HashSet<long>> overridesByRow = GetActiveOverrides(recordIds.Concat(focusRowIds).Distinct().ToList());

            foreach (long recordId in recordIds)
            {
                var recordSet = new RelatedRecordSet { BucketId = recordId, ProcessedRowIds = new List<long> { recordId } };
                foreach (Member member in chosenMembers.Where(m => m.RecordId == recordId))
                {
                    SourceRow focusRow;
                    if (!focusRows.TryGetValue(member.RowId.ToString(), out focusRow))
                    {
                        continue;
                    }
                    recordSet.Add(string.Format("ldm.{0}.{1}", member.SourceName, focusEntity.EntityName), focusRow);
                    if (!recordSet.ProcessedRowIds.Contains(member.RowId))
                    {
                        recordSet.ProcessedRowIds.Add(member.RowId);
                    }
                    foreach (var related in relatedRows.Where(r => r.Value.ContainsKey(member.RowId)))
                    {
                        recordSet.Add(string.Format("ldm.{0}.{1}", member.SourceName, related.Key.EntityName), related.Value[member.RowId]);
                    }
                }
                foreach (var source in sourceRows)
                {
                    Member member = members.Where(m => m.RecordId == recordId && m.SourceEntityId == source.Key.EntityID && m.SourceRowId.HasValue)
                        .OrderBy(m => m.Status).ThenBy(m => m.RowId).FirstOrDefault();
                    SourceRow sourceRow;
                    if (member != null && source.Value.TryGetValue(member.SourceRowId.Value.ToString(), out sourceRow))
                    {
                        recordSet.Add(string.Format("{0}.source.{1}", source.Key.Schema.Name, source.Key.EntityName), sourceRow);
                    }
                }
                recordSet.OverridesCount = recordSet.ProcessedRowIds
                    .Where(overridesByRow.ContainsKey)
                    .SelectMany(id => overridesByRow[id])
                    .Distinct()
                    .Count();
                recordSets.Add(recordId, recordSet);
            }

            return recordSets;
        }

        private List<Member> GetMembers(MemberFilter filter, List<long> recordIds)
        {
            var members = new List<Member>();
            foreach (List<long> chunk in Chunks(recordIds))
            {
                using (var command = new SqlCommand { Connection = Dal.Connection, CommandTimeout = 0 })
                {
                    command.CommandText = filter.MembersSelect(command, AddListParameters(command, "@record", chunk, SqlDbType.BigInt));
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            members.Add(new Member
                            {
                                RecordId = Convert.ToInt64(reader.GetValue(0)),
                                RowId = Convert.ToInt64(reader.GetValue(1)),
                                Status = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2)),
                                SourceEntityId = reader.IsDBNull(3) ? (long?)null : Convert.ToInt64(reader.GetValue(3)),
                                SourceRowId = reader.IsDBNull(4) ? (long?)null : Convert.ToInt64(reader.GetValue(4)),
                                SourceName = reader.IsDBNull(5) ? null : reader.GetString(5)
                            });
                        }
                    }
                }
            }
            return members;
        }

        /// <summary>
        /// The active overrides set on each of the rows: row id to override ids.
        /// </summary>
        private Dictionary<long, HashSet<long>> GetActiveOverrides(List<long> rowIds)
        {
            var overrides = new Dictionary<long, HashSet<long>>();
            foreach (List<long> chunk in Chunks(rowIds))
            {
                using (var command = new SqlCommand { Connection = Dal.Connection, CommandTimeout = 0 })
                {
                    command.CommandText = "SELECT r.row_id, r.override_id FROM adm.override_row r INNER JOIN adm.override o ON o.override_id = r.override_id WHERE o.active = 1 AND r.row_id IN ("
                        + AddListParameters(command, "@row", chunk, SqlDbType.BigInt) + ")";
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            long rowId = Convert.ToInt64(reader.GetValue(0));
                            if (!overrides.ContainsKey(rowId))
                            {
                                overrides.Add(rowId, new HashSet<long>());
                            }
                            overrides[rowId].Add(Convert.ToInt64(reader.GetValue(1)));
                        }
                    }
                }
            }
            return overrides;
        }

        /// <summary>
        /// Reads the attributes of the entity rows whose key attribute holds one of the values, as
        /// attribute name to text (database null as null), keyed by the key value's text; the first
        /// row of a key value wins.
        /// </summary>
        private Dictionary<string, SourceRow> LoadRows(Entity entity, List<Attribute> attributes, Attribute keyAttribute, List<object> keyValues)
        {
            var rows = new Dictionary<string, SourceRow>();
            List<Attribute> columns = attributes.GroupBy(a => a.ID).Select(g => g.First()).ToList();
            int keyIndex = columns.FindIndex(a => a.ID == keyAttribute.ID);

            for (int offset = 0; offset < keyValues.Count; offset += MaxIdsPerCommand)
            {
                var select = new SelectQueryExpression(columns, "focus");
                select.AddCriteria(new TM.Utilities.QueryBuilder.Expression.InCriteria(
                    keyAttribute.ToQueryAttribute(select.FocusEntity),
                    keyValues.Skip(offset).Take(MaxIdsPerCommand).ToList()));

                foreach (DataRow dataRow in Dal.ExecuteQuery(select).Rows)
                {
                    var row = new SourceRow();
                    for (int i = 0; i < columns.Count; i++)
                    {
                        row[columns[i].Name] = dataRow.IsNull(i) ? null : Convert.ToString(dataRow[i]);
                    }
                    string key = row[columns[keyIndex].Name];
                    if (key != null && !rows.ContainsKey(key))
                    {
                        rows.Add(key, row);
                    }
                }
            }
            return rows;
        }

        private static IEnumerable<List<long>> Chunks(List<long> ids)
        {
            for (int offset = 0; offset < ids.Count; offset += MaxIdsPerCommand)
            {
                yield return ids.Skip(offset).Take(MaxIdsPerCommand).ToList();
            }
        }

        /// <summary>
        /// Adds one parameter per value and returns their names as a list for an IN clause; an
        /// empty list gives NULL, which matches nothing.
        /// </summary>
        private static string AddListParameters<T>(SqlCommand command, string prefix, IEnumerable<T> values, SqlDbType type)
        {
            var names = new List<string>();
            foreach (T value in values)
            {
                string name = prefix + names.Count;
                command.Parameters.Add(name, type).Value = value;
                names.Add(name);
            }
            return names.Count == 0 ? "NULL" : string.Join(", ", names.ToArray());
        }

        /// <summary>
        /// The SQL that picks the records of a focus entity and their members, with the data source,
        /// matching quality and scope restrictions of one call.
        /// </summary>
        private class MemberFilter
        {
            private readonly Entity _focusEntity;
            private readonly List<string> _dataSources;
            private readonly List<long> _scopes;
            private readonly long _storeSchemaId;
            private readonly string[] _defaultQualities;
            private readonly string[] _otherQualities;

            public MemberFilter(Entity focusEntity, bool is2DBased, List<string> dataSources, List<long> scopes,
                long storeSchemaId, string[] defaultQualities, string[] otherQualities)
            {
                _focusEntity = focusEntity;
                Is2DBased = is2DBased;
                _dataSources = dataSources ?? new List<string>();
                _scopes = scopes ?? new List<long>();
                _storeSchemaId = storeSchemaId;
                _defaultQualities = defaultQualities ?? new string[0];
                _otherQualities = otherQualities ?? new string[0];
            }

            public bool Is2DBased { get; private set; }

            private string FocusKeyColumn
            {
                get { return "e.[" + _focusEntity.PrimaryKeyAttributes[0].Name.Replace("]", "]]") + "]"; }
            }

            public string RecordIdColumn
            {
                get { return Is2DBased ? FocusKeyColumn : "b.bucket_id"; }
            }

            /// <summary>
            /// The number of source entities that reach a bucket.
            /// </summary>
            public string SourceCountExpression
            {
                get
                {
                    return @"(SELECT COUNT(DISTINCT ml2.source_entity_id) FROM adm.match_no_hash m2
                        INNER JOIN adm.mapping_link ml2 ON ml2.destination_row_id = m2.ac_id WHERE m2.bucket_id = b.bucket_id)";
                }
            }

            /// <summary>
            /// " FROM ... WHERE ..." of the records: buckets of the focus entity with at least one
            /// member passing the restrictions, or (two-dee) focus rows in scope.
            /// </summary>
            public string RecordsFrom(SqlCommand command)
            {
                if (Is2DBased)
                {
                    return " FROM " + _focusEntity.FullyQualifiedDatabaseObjectName + " e WHERE " + ScopeCondition(command, FocusKeyColumn);
                }

                command.Parameters.Add("@entityId", SqlDbType.BigInt).Value = _focusEntity.EntityID;
                return " FROM adm.bucket_no_hash b WHERE b.entity_id = @entityId AND EXISTS (SELECT 1" + BucketMembersFrom(command)
                    + " AND m.bucket_id = b.bucket_id AND " + ScopeCondition(command, "m.ac_id") + ")";
            }

            /// <summary>
            /// The members of the given records: record id, row id, status, source entity, source
            /// row, source name.
            /// </summary>
            public string MembersSelect(SqlCommand command, string recordIdList)
            {
                if (Is2DBased)
                {
                    return "SELECT " + FocusKeyColumn + ", " + FocusKeyColumn + @", 0, ml.source_entity_id, ml.source_row_id, s.schema_name
                        FROM " + _focusEntity.FullyQualifiedDatabaseObjectName + @" e
                        LEFT OUTER JOIN adm.mapping_link ml ON ml.destination_row_id = " + FocusKeyColumn + @"
                        LEFT OUTER JOIN mdm.[_entity] se ON se.entity_id = ml.source_entity_id
                        LEFT OUTER JOIN mdm.[_schema] s ON s.schema_id = se.schema_id
                        WHERE " + FocusKeyColumn + " IN (" + recordIdList + ")";
                }

                return "SELECT m.bucket_id, m.ac_id, m.status_id, ml.source_entity_id, ml.source_row_id, s.schema_name"
                    + BucketMembersFrom(command) + " AND m.bucket_id IN (" + recordIdList + ")";
            }

            /// <summary>
            /// " FROM ... WHERE ..." of the bucket members of enabled matching rules that come from
            /// a data source with an accepted matching status.
            /// </summary>
            private string BucketMembersFrom(SqlCommand command)
            {
                var sql = new StringBuilder(@" FROM adm.match_no_hash m
                    INNER JOIN adm.rules r ON r.rule_id = m.parent_rule_id AND r.enabled = 1
                    INNER JOIN adm.mapping_link ml ON ml.destination_row_id = m.ac_id
                    INNER JOIN mdm.[_entity] se ON se.entity_id = ml.source_entity_id
                    INNER JOIN mdm.[_schema] s ON s.schema_id = se.schema_id
                    WHERE 1 = 1");

                if (_dataSources.Count > 0 && !command.Parameters.Contains("@source0"))
                {
                    AddListParameters(command, "@source", _dataSources, SqlDbType.NVarChar);
                }
                if (_dataSources.Count > 0)
                {
                    sql.Append(" AND s.schema_name IN (" + string.Join(", ", _dataSources.Select((d, i) => "@source" + i).ToArray()) + ")");
                }

                if (_defaultQualities.Length > 0 || _otherQualities.Length > 0)
                {
                    if (!command.Parameters.Contains("@store"))
                    {
                        command.Parameters.Add("@store", SqlDbType.BigInt).Value = _storeSchemaId;
                        AddListParameters(command, "@defaultQuality", _defaultQualities.Select(q => Convert.ToInt32(q)), SqlDbType.Int);
                        AddListParameters(command, "@otherQuality", _otherQualities.Select(q => Convert.ToInt32(q)), SqlDbType.Int);
                    }
                    sql.Append(" AND ((se.schema_id = @store AND " + QualityCondition("@defaultQuality", _defaultQualities.Length)
                        + ") OR (se.schema_id <> @store AND " + QualityCondition("@otherQuality", _otherQualities.Length) + "))");
                }
                return sql.ToString();
            }

            private static string QualityCondition(string prefix, int count)
            {
                return count == 0 ? "1 = 1" : "m.status_id IN (" + string.Join(", ", Enumerable.Range(0, count).Select(i => prefix + i).ToArray()) + ")";
            }

            /// <summary>
            /// The row is tagged with one of the scope tags; always true without scopes.
            /// </summary>
            private string ScopeCondition(SqlCommand command, string rowIdColumn)
            {
                if (_scopes.Count == 0)
                {
                    return "1 = 1";
                }
                if (!command.Parameters.Contains("@scope0"))
                {
                    AddListParameters(command, "@scope", _scopes, SqlDbType.BigInt);
                }
                return rowIdColumn + " IN (SELECT t.ac_id FROM adm.tag_data t INNER JOIN adm.tag_rule tr ON tr.tag_rule_id = t.tag_rule_id WHERE tr.tag_id IN ("
                    + string.Join(", ", _scopes.Select((s, i) => "@scope" + i).ToArray()) + "))";
            }
        }

        #endregion
    }
}
