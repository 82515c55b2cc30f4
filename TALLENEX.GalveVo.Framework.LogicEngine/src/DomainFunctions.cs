/*
 * Provides logic-engine functions that look inside the current rule's bucket for exactly one
 * matched record, searching a list of source schemas and narrowing by equality conditions. Both
 * public functions read the bucket id and entity id from the ExceptionBag held in the engine's
 * local memory. They query the match and mapping-link tables one source at a time, in listed
 * order, and then apply conditions by importance until a single record remains.
 * CountRecordsInBucket stores its outcome in local memory under a key built from the source text,
 * the condition text and the bucket id. GetUniqueAttributeValue reads the stored match id when one
 * is present, so calling the count first lets the value lookup skip its own search. A requested
 * attribute is read from the current entity when its name starts with "ldm", and otherwise from
 * the linked source row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Parameters are positional: [0] is comma-separated source schema names, [1] is
    /// comma-separated "attribute=value" conditions, and [2] (value lookup only) is a dotted
    /// attribute name.
    /// </summary>
    public static class DomainFunctions
    {
        #region Functions

        /// <summary>
        /// Returns 1 when a source, alone or after one condition, yields exactly one record, and
        /// stores that record's match id. Otherwise it returns the count left by the last query it
        /// ran. It returns 0 for short parameters, a missing bucket or entity, or no sources.
        /// </summary>
        public static int CountRecordsInBucket(ExecutionEngine engine, IList<object> parameters)
        {
            // Both the source string and the condition string are required; with fewer parameters
            // nothing is stored in local memory.
            if (parameters == null || parameters.Count < 2)
            {
                return 0;
            }

            var currentBucketId = GetCurrentBucketId(engine);
            var currentEntityId = GetCurrentEntityId(engine);

            var ddlService = new DDLService();

            // One connection is shared by every source and condition query in the loop below.
            using (var connection = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                if (currentBucketId == -1 || currentEntityId == -1)
                {
                    return 0;
                }

                // With sources "A,B", conditions "x.y.email=" and bucket 42, the key is
                // "A,B_x.y.email=_42".
                var repeatableKey = GetRepeatableKey((string)parameters[0], (string)parameters[1], currentBucketId);
                
                // A count stored here is never negative, so any stored count is returned without
                // running a query.
                if (CheckParameter(engine, LogicEngineVariables.REC_COUNT + repeatableKey))
                {
                    var param = GetParameter(engine, LogicEngineVariables.REC_COUNT + repeatableKey);
                    if (param != -1)
                    {
                        return (int)param;
                    }
                }

                var sources = GetSourceList((string)parameters[0]);
                // Condition entries that fail to parse are dropped. An empty condition string
                // gives no conditions, so several records from one source cannot be narrowed down.
                var criteria = GetConditionList(ddlService, currentEntityId, (string)parameters[1]);

                if (sources == null || sources.Count == 0)
                {
                    return 0;
                }

                var count = 0;
                List<long> recordsIds = null;
                List<long> conditionRecordsIds = null;

                // The first source that yields one record wins, and later sources are not queried.
                foreach (var source in sources)
                {
                    recordsIds = GetRecordsIdsForCurrentBucketAndSourceForCount(connection.Connection, currentBucketId, source);
                    // count is overwritten for each source. For example, if A gives 3 records, its
                    // conditions leave 2 and then 0, and B gives 0, the method returns 0.
                    count = recordsIds.Count;
                    
                    if (count == 1)
                    {
                        SetParameter(engine, LogicEngineVariables.AC_ID + repeatableKey, recordsIds[0]);
                        SetParameter(engine, LogicEngineVariables.REC_COUNT + repeatableKey, 1);
                        return 1;
                    }

                    if (count != 0)
                    {
                        // Each condition is applied to this source's full record set on its own,
                        // so a condition never narrows the result of an earlier one.
                        foreach (var condition in criteria.OrderBy(c => c.Importance))
                        {
                            var localEntity = ddlService.Get<Entity>(currentEntityId);
                            conditionRecordsIds = GetRecordsIdsForCurrentBucketAndSourceAndConditionForValue(connection.Connection,
                                                                                                     localEntity,
                                                                                                     currentBucketId,
                                                                                                     recordsIds, condition);
                            count = conditionRecordsIds.Count;

                            if (count == 1)
                            {
                                SetParameter(engine, LogicEngineVariables.AC_ID + repeatableKey, conditionRecordsIds[0]);
                                SetParameter(engine, LogicEngineVariables.REC_COUNT + repeatableKey, 1);
                                return 1;
                            }
                        }
                    }
                }

                // Storing -1 as the match id makes a later GetUniqueAttributeValue with the same
                // key return null without searching.
                SetParameter(engine, LogicEngineVariables.AC_ID + repeatableKey, -1);
                SetParameter(engine, LogicEngineVariables.REC_COUNT + repeatableKey, count);
                return count;
            }
        }

        /// <summary>
        /// Returns the named attribute's value for the single record found by the same source and
        /// condition search, or null when no unique record exists. Unlike the count, it stores
        /// nothing in local memory.
        /// </summary>
        public static string GetUniqueAttributeValue(ExecutionEngine engine, IList<object> parameters)
        {
            if (parameters == null || parameters.Count < 3)
            {
                return null;
            }

            var currentBucketId = GetCurrentBucketId(engine);
            var currentEntityId = GetCurrentEntityId(engine);

            if (currentBucketId == -1 || currentEntityId == -1)
            {
                return null;
            }

            var ddlService = new DDLService();
            using (var connection = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                var sources = GetSourceList((string)parameters[0]);
                var criteria = GetConditionList(ddlService, currentEntityId, (string)parameters[1]);
                
                var attributeName = (string)parameters[2];
                // The attribute name must be dotted into three or four parts; otherwise no query
                // runs.
                if (sources == null || sources.Count == 0 || string.IsNullOrEmpty(attributeName) || !IsProperNPartName(attributeName))
                {
                    return null;
                }

                var repeatableKey = GetRepeatableKey((string)parameters[0], (string)parameters[1], currentBucketId);

                // Any stored match id short-circuits the search, including the -1 that means no
                // unique record exists.
                if (CheckParameter(engine, LogicEngineVariables.AC_ID + repeatableKey))
                {
                    var acId = GetParameter(engine, LogicEngineVariables.AC_ID + repeatableKey);

                    if (acId != -1)
                    {
                        // Maps the stored match id back to its mapping link, which carries the
                        // source row and entity that non-"ldm" names need.
                        var acIdHelper = GetAcIdHelper(connection.Connection, acId, sources);
                        
                        var result = GetRecordAttributeValueForCurrentBucketAndSource(ddlService,
                                                                                      currentEntityId,
                                                                                      acIdHelper,
                                                                                      attributeName);
                        // Only the first returned value is used.
                        return result[0];
                    }
                    return null;
                }

                var recordsIds = new List<ACIdHelper>();
                List<ACIdHelper> conditionRecordsIds = null;

                foreach (var source in sources)
                {
                    recordsIds = GetRecordsIdsForCurrentBucketAndSourceForValue(connection.Connection, currentBucketId, source);
                    
                    if (recordsIds.Count == 0)
                    {
                        continue;
                    }

                    if (recordsIds.Count == 1)
                    {
                        var result = GetRecordAttributeValueForCurrentBucketAndSource(ddlService,
                                                                                      currentEntityId,
                                                                                      recordsIds[0],
                                                                                      attributeName);
                        return result[0];
                    }

                    // Conditions run in the order they were listed and filter this source's links.
                    // The first condition that leaves exactly one link decides the result.
                    foreach (var condition in criteria.OrderBy(c => c.Importance))
                    {
                        var localEntity = ddlService.Get<Entity>(currentEntityId);
                        conditionRecordsIds = GetRecordsIdsForCurrentBucketAndSourceAndConditionForValue(connection.Connection,
                                                                                                 localEntity,
                                                                                                 recordsIds,
                                                                                                 condition);

                        if (conditionRecordsIds.Count == 1)
                        {
                            var result = GetRecordAttributeValueForCurrentBucketAndSource(ddlService,
                                                                                          currentEntityId,
                                                                                          conditionRecordsIds[0],
                                                                                          attributeName);
                            return result[0];
                        }
                    }
                }
            }

            // Reached when no source produced a single record, either directly or through a
            // condition.
            return null;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns the distinct schema names of every source linked to a match in the current
        /// bucket, joined with commas, or "" when there is no current rule data.
        /// </summary>
        public static string BucketSources(ExecutionEngine engine)
        {
            var currentBucketId = GetCurrentBucketId(engine);

            if (currentBucketId == -1)
            {
                return "";
            }

            var query = string.Format(
                    "SELECT DISTINCT s.schema_name FROM adm.match_no_hash ma INNER JOIN adm.mapping_link mp ON mp.destination_row_id = ma.ac_id INNER JOIN mdm._entity e ON e.entity_id = mp.source_entity_id INNER JOIN mdm._schema s ON e.schema_id = s.schema_id WHERE ma.bucket_id = {0}"
                    , currentBucketId
                );

            // Opens its own connection from the default connection string instead of using the
            // service's data context.
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                var sources = GetListValues<string>(connection, query);
                var sb = new StringBuilder();
                sources.ForEach((string s) =>
                {
                    sb.AppendFormat("{0},", s);
                }
                );
                // Drops the trailing separator: "A,B," becomes "A,B".
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The bucket id is taken from the rule data's SourceRowId; -1 means no rule data is set.
        /// </summary>
        private static long GetCurrentBucketId(ExecutionEngine engine)
        {
            var ex = (ExceptionBag)engine.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;
            if (ex == null)
            {
                return -1;
            }
            return ex.SourceRowId;
        }

        /// <summary>
        /// The entity id comes from the same rule data's SourceEntityId; -1 means no rule data is
        /// set.
        /// </summary>
        private static long GetCurrentEntityId(ExecutionEngine engine)
        {
            var ex = (ExceptionBag)engine.LocalMemory.GetElement(LogicEngineVariables.CURRENT_RULE_DATA).Value;
            if (ex == null)
            {
                return -1;
            }
            return ex.SourceEntityId;
        }

        /// <summary>
        /// Returns -1 for an absent key, which callers treat the same as a stored "no unique
        /// record".
        /// </summary>
        private static long GetParameter(ExecutionEngine engine, string key)
        {
            var parameter = engine.LocalMemory.GetElement(key);
            if (parameter != null)
            {
                return Convert.ToInt64(parameter.Value);
            }
            return -1;
        }

        private static void SetParameter(ExecutionEngine engine, string key, long value)
        {
            engine.LocalMemory.SetElement(key, ResultType.Number, value);
        }

        private static bool CheckParameter(ExecutionEngine engine, string key)
        {
            return engine.LocalMemory.Contains(key);
        }

        /// <summary>
        /// Joins the raw parameter strings with the bucket id. Different spellings of the same
        /// lists, such as extra spaces, produce different keys.
        /// </summary>
        private static string GetRepeatableKey(string sources, string criteria, long bucketId)
        {
            return string.Format("{0}_{1}_{2}", sources, criteria, bucketId);
        }

        /// <summary>
        /// Entries are not trimmed: "A, B" yields "A" and " B", and each is compared to schema
        /// names exactly as written.
        /// </summary>
        private static List<string> GetSourceList(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                return null;
            }

            var splitedValues = parameter.Split(',');
            var result = new List<string>();

            for (int i = 0; i < splitedValues.Length; i++)
            {
                result.Add(splitedValues[i]);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list, not null, for an empty string, so callers can iterate it
        /// directly.
        /// </summary>
        private static List<Condition> GetConditionList(DDLService ddlService, long entityId, string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                return new List<Condition>();
            }

            var splitedValues = parameter.Split(',');
            var result = new List<Condition>();

            for (int i = 0; i < splitedValues.Length; i++)
            {
                Condition condition = GetCondition(ddlService, entityId, splitedValues[i]);

                if (condition != null)
                {
                    // Importance is the entry's position in the original list. Positions of
                    // dropped entries are skipped, but the listed order is kept.
                    condition.Importance = i;
                    result.Add(condition);
                }
            }

            return result;
        }

        /// <summary>
        /// Parses one "attribute=value" entry into an equality condition, or returns null unless it
        /// contains exactly one '='.
        /// </summary>
        private static Condition GetCondition(DDLService ddlService, long entityId, string parameter)
        {
            var splitedValues = parameter.Split('=');

            if (splitedValues.Length != 2)
            {
                return null;
            }

            var result = new Condition();

            result.AttributeName = splitedValues[0].Trim();
            result.ComparisonType = ComparisonOperatorType.Equals;
            
            // "attr=" compares the attribute against an empty literal string.
            if (string.IsNullOrEmpty(splitedValues[1]))
            {
                result.IsLiteralValue = true;
                result.ComparisonValue = string.Empty;
            }
            else
            {
                var entity = ddlService.Objects.Get<Entity>(entityId);
                if (entity != null)
                {
                    // The right side counts as a column reference when its last dotted segment
                    // names an attribute of the entity, compared case-insensitively. Otherwise it
                    // is a literal.
                    var atName = GetAttributeNameFromNPartName(splitedValues[1].ToLower());
                    var isLiteral = entity.Attributes.Where(a => a.AttributeName.ToLower() == atName).FirstOrDefault();

                    result.IsLiteralValue = isLiteral == null;

                }
                result.ComparisonValue = splitedValues[1].Trim();
            }

            return result;
        }

        /// <summary>
        /// "s.e.attr" and "ldm.s.e.attr" pass; "attr" and "e.attr" fail.
        /// </summary>
        private static bool IsProperNPartName(string attributeName)
        {
            var splitedValues = attributeName.Split('.');
            return splitedValues.Length == 3 || splitedValues.Length == 4;
        }

        /// <summary>
        /// Reads the first column of each row into a list. For string results, a NULL becomes "" so
        /// that each row still gives one entry; for other types, NULL rows are skipped.
        /// </summary>
        private static List<T> GetListValues<T>(SqlConnection connection, string query, params SqlParameter[] parameters)
        {
            var list = new List<T>();
            using (var command = new SqlCommand(query, connection))
            {
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            if (typeof(T) == typeof(string))
                            {
                                list.Add((T)(object)Convert.ToString(reader.GetValue(0)));
                            }
                            else
                            {
                                // Unboxing requires the column's runtime type to be exactly T, for
                                // example a bigint column for long.
                                list.Add((T)reader.GetValue(0));
                            }
                        }
                        else if (typeof(T) == typeof(string))
                        {
                            list.Add((T)Convert.ChangeType(string.Empty, typeof(T)));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Expects three bigint columns, in order: match id, source row id and source entity id.
        /// </summary>
        private static List<ACIdHelper> GetListValues(SqlConnection connection, string query, params SqlParameter[] parameters)
        {
            var list = new List<ACIdHelper>();
            using (var command = new SqlCommand(query, connection))
            {
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var match_id = reader.GetInt64(0);
                        var source_id = reader.GetInt64(1);
                        var source_entity_id = reader.GetInt64(2);
                        list.Add(new ACIdHelper { DestinationRowId = match_id, SourceRowId = source_id, SourceEntityId = source_entity_id });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the match ids in the bucket that have a mapping link from an entity in the named
        /// schema. The bucket id is formatted into the SQL text, while the schema name is passed as
        /// a parameter.
        /// </summary>
        private static List<long> GetRecordsIdsForCurrentBucketAndSourceForCount(SqlConnection connection, long bucketId, string sourceName)
        {
            string query;
            query = string.Format("select m.destination_row_id" + 
                                   " from adm.match_no_hash ma" +
                                    " inner join adm.mapping_link m on ma.ac_id=m.destination_row_id" +
                                    " inner join mdm._entity e on m.source_entity_id = e.entity_id" +
                                    " inner join mdm._schema s on e.schema_id = s.schema_id" +
                                   " where ma.bucket_id = {0}"+
                                    " and s.schema_name = @sourceName", bucketId);

            return GetListValues<long>(connection, query, new SqlParameter("@sourceName", (object)sourceName ?? DBNull.Value));
        }

        /// <summary>
        /// Runs the same join as the count query but returns the whole link (match id, source row,
        /// source entity) for each result.
        /// </summary>
        private static List<ACIdHelper> GetRecordsIdsForCurrentBucketAndSourceForValue(SqlConnection connection, long bucketId, string sourceName)
        {
            string query;
            query = string.Format("select m.destination_row_id,m.source_row_id,m.source_entity_id"+
                                   " from adm.match_no_hash ma" +
                                    " inner join adm.mapping_link m on ma.ac_id=m.destination_row_id" +
                                    " inner join mdm._entity e on m.source_entity_id = e.entity_id" +
                                    " inner join mdm._schema s on e.schema_id = s.schema_id" +
                                   " where ma.bucket_id = {0}"+
                                    " and s.schema_name = @sourceName", bucketId);

            return GetListValues(connection, query, new SqlParameter("@sourceName", (object)sourceName ?? DBNull.Value));
        }

        /// <summary>
        /// Looks up links by match id alone, without the bucket, because the match id came from a
        /// previous bucket search.
        /// </summary>
        private static ACIdHelper GetAcIdHelper(SqlConnection connection, long acId, List<string> sources)
        {
            string query;
            query = string.Format("select m.destination_row_id,m.source_row_id,m.source_entity_id" +
                                  " from adm.mapping_link m" +
                                    " inner join mdm._entity e on m.source_entity_id = e.entity_id" +
                                    " inner join mdm._schema s on e.schema_id = s.schema_id" +
                                 " where destination_row_id = {0}" +
                                    " and s.schema_name = @sourceName", acId);

            // Takes the match id's mapping link from the first listed source that maps to it, as
            // the uncached search tries the sources in order.
            var links = new List<ACIdHelper>();
            for (var i = 0; links.Count == 0 && i < sources.Count; i++)
            {
                links = GetListValues(connection, query, new SqlParameter("@sourceName", sources[i]));
            }
            return links[0];
        }

        /// <summary>
        /// Returns the listed match ids whose entity row also satisfies the condition. The list
        /// must hold at least two ids, because the OR chain starts from criteria[1]; callers only
        /// reach this with two or more.
        /// </summary>
        private static List<long> GetRecordsIdsForCurrentBucketAndSourceAndConditionForValue(SqlConnection connection, Entity entity, long bucketId, List<long> acIds, Condition condition)
        {    
            if(entity == null)
            {
                return new List<long>();
            }
            var query = new SelectQueryExpression(new List<Attribute>() {entity.PrimaryKeyAttributes[0]}, entity.EntityLabel);
            
            var criteria = new List<Criteria>();
            var queryAt = entity.PrimaryKeyAttributes[0].ToQueryAttribute(query.FocusEntity);
            foreach (var acId in acIds)
            {
                criteria.Add(new MatchCriteria(queryAt, ComparisonOperatorType.Equals, acId));
            }

            // For ids 5, 6 and 7 this builds OR(pk=7, OR(pk=6, pk=5)).
            Criteria c = new OR(criteria[1], criteria[0]);
            for (var i = 2; i < criteria.Count; i++)
            {
                c = new OR(criteria[i], c);
            }
            
            query.AddCriteria(c);

            // The condition attribute is matched on its last dotted segment, ignoring case.
            var conditionAttributeName = GetAttributeNameFromNPartName(condition.AttributeName);
            var conditionAttribute = entity.Attributes.Where(a => a.AttributeName.ToLower() == conditionAttributeName.ToLower()).FirstOrDefault();
            // A literal compares the column with a value; otherwise the column is compared with
            // another column of the same row.
            if (condition.IsLiteralValue)
            {
                query.AddCriteria(new MatchCriteria(conditionAttribute.ToQueryAttribute(query.FocusEntity), condition.ComparisonType, condition.ComparisonValue));
            }
            else
            {
                var comparisonAttributeName = GetAttributeNameFromNPartName(condition.ComparisonValue);
                var comparisonAttribute = entity.Attributes.Where(a => a.AttributeName.ToLower() == comparisonAttributeName.ToLower()).FirstOrDefault();
                query.AddCriteria(new MatchCriteria(conditionAttribute.ToQueryAttribute(query.FocusEntity), condition.ComparisonType, comparisonAttribute.ToQueryAttribute(query.FocusEntity)));
            }

            var sql = query.ToString();
            return GetListValues<long>(connection, sql);
        }

        /// <summary>
        /// Runs the same query as the overload above on each link's match id, then keeps the links
        /// whose match id the query returned.
        /// </summary>
        private static List<ACIdHelper> GetRecordsIdsForCurrentBucketAndSourceAndConditionForValue(SqlConnection connection, Entity entity, List<ACIdHelper> acIds, Condition condition)
        {    
            if(entity == null)
            {
                return new List<ACIdHelper>();
            }
            var query = new SelectQueryExpression(new List<Attribute>() {entity.PrimaryKeyAttributes[0]}, entity.EntityLabel);
            
            var criteria = new List<Criteria>();
            var queryAt = entity.PrimaryKeyAttributes[0].ToQueryAttribute(query.FocusEntity);
            foreach (var acId in acIds)
            {
                criteria.Add(new MatchCriteria(queryAt, ComparisonOperatorType.Equals, acId.DestinationRowId));
            }

            Criteria c = new OR(criteria[1], criteria[0]);
            for (var i = 2; i < criteria.Count; i++)
            {
                c = new OR(criteria[i], c);
            }
            
            query.AddCriteria(c);

            var conditionAttributeName = GetAttributeNameFromNPartName(condition.AttributeName);
            var conditionAttribute = entity.Attributes.Where(a => a.AttributeName.ToLower() == conditionAttributeName.ToLower()).FirstOrDefault();
            if (condition.IsLiteralValue)
            {
                query.AddCriteria(new MatchCriteria(conditionAttribute.ToQueryAttribute(query.FocusEntity), condition.ComparisonType, condition.ComparisonValue));
            }
            else
            {
                var comparisonAttributeName = GetAttributeNameFromNPartName(condition.ComparisonValue);
                var comparisonAttribute = entity.Attributes.Where(a => a.AttributeName.ToLower() == comparisonAttributeName.ToLower()).FirstOrDefault();
                query.AddCriteria(new MatchCriteria(conditionAttribute.ToQueryAttribute(query.FocusEntity), condition.ComparisonType, comparisonAttribute.ToQueryAttribute(query.FocusEntity)));
            }

            var sql = query.ToString();
            var ids = GetListValues<long>(connection, sql);

            // Keeps the input order and keeps every link sharing a returned match id.
            var filteredList = acIds.Where(a => ids.Contains(a.DestinationRowId)).ToList();

            return filteredList;
        }

        /// <summary>
        /// True when the name starts with "ldm" in any letter case.
        /// </summary>
        private static bool IsLdm(string attributeName)
        {
            return attributeName.Substring(0, 3).ToLower() == "ldm";
        }

        /// <summary>
        /// Returns the segment after the last dot: "s.e.email" gives "email", and a name without
        /// dots is returned whole.
        /// </summary>
        private static string GetAttributeNameFromNPartName(string nPartAttributeName)
        {
            var splitedValues = nPartAttributeName.Split('.');
            return splitedValues[splitedValues.Length - 1];
        }

        /// <summary>
        /// Builds a query for the matching attribute of one row and returns the values it reads.
        /// </summary>
        private static List<string> GetRecordAttributeValueForCurrentBucketAndSource(DDLService ddlService, long entityId, ACIdHelper rowId, string nPartAttributeName)
        {
            Entity entity = null;
            var sql = string.Empty;

            var isLdm = IsLdm(nPartAttributeName);
            var attributeName = GetAttributeNameFromNPartName(nPartAttributeName);
            
            // "ldm" names read the current entity's row, keyed by the match id.
            if(isLdm)
            {
                entity = ddlService.Objects.Get<Entity>(entityId);
                var attributes = entity.Attributes.Where(a => a.AttributeName.ToLower() == attributeName.ToLower()).ToList();
                var query = new SelectQueryExpression(attributes, entity.EntityLabel);
                query.AddCriteria(new MatchCriteria(entity.PrimaryKeyAttributes[0].ToQueryAttribute(query.FocusEntity), ComparisonOperatorType.Equals, rowId.DestinationRowId));
                sql = query.ToString();
            }
            else
            {
                // Other names read the linked source entity's row, keyed by the source row id.
                entity = ddlService.Objects.Get<Entity>(rowId.SourceEntityId);
                var attributes = entity.Attributes.Where(a => a.AttributeName.ToLower() == attributeName.ToLower()).ToList();
                var query = new SelectQueryExpression(attributes, entity.EntityLabel);
                query.AddCriteria(new MatchCriteria(entity.PrimaryKeyAttributes[0].ToQueryAttribute(query.FocusEntity), ComparisonOperatorType.Equals, rowId.SourceRowId));
                sql = query.ToString();
            }


            // Runs on the data context's connection, not the SimpleDataAccess wrapper the caller
            // opened.
            return GetListValues<string>((SqlConnection)ddlService.DataContext.Connection, sql);
        }
        #endregion
    }
}
