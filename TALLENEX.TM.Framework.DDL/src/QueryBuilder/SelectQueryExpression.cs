/*
 * Assembles a SELECT over one focus entity plus related entities, on top of the shared SelectQuery
 * builder. A constructor registers the focus QueryEntity under an alias in _queryEntities and adds
 * its columns. AddEntity, AddAttributeGroup and AddAttribute register further entities under their
 * own aliases. They join those entities to the focus through AddEntityRelationship, which walks
 * the relationship path and creates any intermediate entities it needs. A date range other than
 * the MinValue/MaxValue defaults makes the query historical: entities are swapped for their
 * history entities, wrapped in HistoryQueryEntity, and joins become left outer joins. Criteria,
 * sorting, row limits and tag columns and filters are passed to _selectQuery, and ToString renders
 * the SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;
using TALLENEX.TM.Utilities.QueryBuilder.IO;
using TALLENEX.TM.Utilities.QueryBuilder.DataType;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    public class SelectQueryExpression
    {

        #region Members

        /// <summary>
        /// Every column, join, criterion and sort order ends up here. It must exist before any
        /// AddAttributes call.
        /// </summary>
        protected SelectQuery _selectQuery;
        /// <summary>
        /// Keyed by alias. It holds the focus, the entities the caller added and any intermediate
        /// entities created while joining.
        /// </summary>
        protected Dictionary<string, QueryEntity> _queryEntities;

        /// <summary>
        /// MinValue and MaxValue mean no range. Equal values mean a single point in time, which
        /// IsSnapshot detects.
        /// </summary>
        protected DateTime _fromDate;
        protected DateTime _toDate;

        /// <summary>
        /// Created on first use by GetTagDataColumn and reused afterwards.
        /// </summary>
        protected TagDataColumn _tagDataColumn;

        protected bool _fullyQualifyColumnNames;

        #endregion

        #region Accessors

        public bool FullQualifyColumnNames { get { return _fullyQualifyColumnNames; } }

        public bool IsSnapshot
        {
            get
            {
                return _fromDate == _toDate;
            }
        }

        public bool IsHistoricalQuery
        {
            get
            {
                // Inside the constructors, _queryEntities is still empty when this is read, so
                // FocusEntity is null and only the two dates decide the result.
                return (_fromDate != DateTime.MinValue ||
                    _toDate != DateTime.MaxValue ||
                    (FocusEntity != null && FocusEntity.Entity.IsHistory));
            }
        }

        public Dictionary<string, QueryEntity> Entities { get { return _queryEntities; } }

        public QueryEntity FocusEntity
        {
            get
            {
                // Returns the first entry flagged as focus, or null if there is none.
                return _queryEntities.Values.FirstOrDefault(i => i.IsFocus);
            }
        }

        public IEnumerable<KeyValuePair<string, QueryEntity>> RelatedEntities
        {
            get
            {
                // This includes intermediate entities that AddEntityRelationship created for
                // joins, not only those the caller added.
                return _queryEntities.Where(e => !e.Value.IsFocus);
            }
        }

        public virtual bool Distinct
        {
            get
            {
                return _selectQuery.Distinct;
            }
            set
            {
                _selectQuery.Distinct = value;
            }
        }

        #endregion

        /// <summary>
        /// The entry point to using SelectQueryExpression to build a query
        /// </summary>
        public SelectQueryExpression(Entity entity) : this(entity, null, DateTime.MinValue, DateTime.MaxValue, false) { }

        public SelectQueryExpression(Entity entity, string alias) : this(entity, alias, DateTime.MinValue, DateTime.MaxValue, false) { }

        /// <summary>
        /// atDate becomes both bounds, so the query is a historical snapshot. Even atDate =
        /// DateTime.MinValue counts as historical, because the upper bound is no longer MaxValue.
        /// </summary>
        public SelectQueryExpression(Entity entity, string alias, DateTime atDate) : this(entity, alias, atDate, atDate, false) { }

        public SelectQueryExpression(Entity entity, bool fullyQualifyColumnNames) : this(entity, null, DateTime.MinValue, DateTime.MaxValue, fullyQualifyColumnNames) { }

        public SelectQueryExpression(Entity entity, string alias, bool fullyQualifyColumnNames) : this(entity, alias, DateTime.MinValue, DateTime.MaxValue, fullyQualifyColumnNames) { }

        public SelectQueryExpression(Entity entity, string alias, DateTime atDate, bool fullyQualifyColumnNames) : this(entity, alias, atDate, atDate, fullyQualifyColumnNames) { }

        public SelectQueryExpression(Entity entity, string alias, DateTime fromDate, DateTime toDate) : this(entity, alias, fromDate, toDate, false) { }

        /// <summary>
        /// Decides historical mode from the dates and picks the history entity if needed. A null
        /// alias defaults to the label of the chosen entity, which may be the history entity.
        /// Registers the focus, then adds all of its attributes as columns.
        /// </summary>
        public SelectQueryExpression(Entity entity, string alias, DateTime fromDate, DateTime toDate, bool fullQualifyColumnNames)
        {

            _fromDate = fromDate;
            _toDate = toDate;
            _fullyQualifyColumnNames = fullQualifyColumnNames;

            _queryEntities = new Dictionary<string, QueryEntity>();

            Entity queryEntity;
            if (IsHistoricalQuery && !entity.IsHistory)
            {
                queryEntity = entity.HistoryEntity;
            }
            else
            {
                queryEntity = entity;
            }

            alias = alias ?? queryEntity.EntityLabel;

            QueryEntity newQueryEntity;
            // A history entity is wrapped in HistoryQueryEntity even without a date range. It then
            // receives the default MinValue/MaxValue bounds.
            if (IsHistoricalQuery || queryEntity.IsHistory)
            {
                // The focus gets null where later entities receive FocusEntity as the third
                // argument.
                newQueryEntity = new HistoryQueryEntity(queryEntity, alias, null, _fromDate, _toDate);
            }
            else
            {
                newQueryEntity = new QueryEntity(queryEntity, alias, null);
            }

            _queryEntities.Add(alias, newQueryEntity);

            // The SelectQuery must be created before AddAttributes, which writes to it.
            _selectQuery = new SelectQuery();

            AddAttributes(newQueryEntity.Entity.Attributes.ToQueryAttributeList(newQueryEntity, _fullyQualifyColumnNames));

        }

        public SelectQueryExpression(List<Attribute> attributes, string alias) : this(attributes, alias, DateTime.MinValue, DateTime.MaxValue, false) { }
        
        public SelectQueryExpression(List<Attribute> attributes, string alias, bool fullyQualifyColumnNames) : this(attributes, alias, DateTime.MinValue, DateTime.MaxValue, fullyQualifyColumnNames) { }

        public SelectQueryExpression(List<Attribute> attributes, string alias, DateTime fromDate, DateTime toDate) : this(attributes, alias, fromDate, toDate, false) { }

        /// <summary>
        /// Works like the entity constructor, but only the listed attributes become columns. The
        /// entity is taken from the first attribute.
        /// </summary>
        public SelectQueryExpression(List<Attribute> attributes, string alias, DateTime fromDate, DateTime toDate, bool fullyQualifyColumnNames)
        {

            #region Validate Input
            
            // Entities are compared by Name. An empty list passes this check and then fails at
            // attributes[0] with ArgumentOutOfRangeException.
            if ((from a in attributes select a.AttributeGroup.Entity.Name).Distinct().Count() > 1)
            {

                throw new Exception("All attributes must belong to the same entity");

            }
            
            #endregion

            _fromDate = fromDate;
            _toDate = toDate;
            _fullyQualifyColumnNames = fullyQualifyColumnNames;

            _queryEntities = new Dictionary<string, QueryEntity>();

            Entity queryEntity;
            if (IsHistoricalQuery && !attributes[0].AttributeGroup.Entity.IsHistory)
            {

                queryEntity = attributes[0].AttributeGroup.Entity.HistoryEntity;

            }
            else
            {

                queryEntity = attributes[0].AttributeGroup.Entity;

            }

            alias = alias ?? queryEntity.EntityLabel;

            QueryEntity newQueryEntity;
            if (IsHistoricalQuery || queryEntity.IsHistory)
            {

                newQueryEntity = new HistoryQueryEntity(queryEntity, alias, null, _fromDate, _toDate);

            }
            else
            {

                newQueryEntity = new QueryEntity(queryEntity, alias, null);
            }

            _queryEntities.Add(alias, newQueryEntity);

            _selectQuery = new SelectQuery();

            // Wraps only the given attributes, using the first attribute's DDLObjectManager and
            // IsDisconnected. ToQueryAttributeList binds them to newQueryEntity, which may be the
            // history entity.
            AttributeCollection attColl = new AttributeCollection(attributes, attributes[0].DDLObjectManager, attributes[0].IsDisconnected);

            AddAttributes(attColl.ToQueryAttributeList(newQueryEntity, _fullyQualifyColumnNames));

        }

        public void AddHistoryLogDate()
        {

            // CONVERT with style 108 renders log_date as hh:mi:ss text, exposed as log_time.
            FunctionCall logTime = new FunctionCall("CONVERT", "log_time", new ConstantLiteral("VARCHAR"), new ConstantLiteral("log_date"), new IntegerLiteral(108));

            // log_time is placed at selection position 0, and the log_date column is inserted
            // through InsertColumn. Both rely on the focus table having a log_date column.
            _selectQuery.AddToSelectionAt(0, logTime);
            _selectQuery.InsertColumn(new Column(FocusEntity, "log_date", "log_date"));

        }

        public void AddHistoryUserId()
        {

            _selectQuery.InsertColumn(new Column(FocusEntity, "user_id"));

        }

        public void RemoveHistoryLogDate()
        {

            IColumn column;

            // Single throws unless exactly one table carries the focus alias.
            column = _selectQuery.ListTables().Single(t => t.Alias == FocusEntity.Alias).GetColumn("log_date");
            _selectQuery.RemoveFromSelection(column);

            column = _selectQuery.ListTables().Single(t => t.Alias == FocusEntity.Alias).GetColumn("log_time");
            _selectQuery.RemoveFromSelection(column);

        }

        public void AddEntity(Entity entity)
        {

            AddEntity(entity, null);

        }

        /// <summary>
        /// Adds every attribute of the entity. Unlike AddAttributeGroup and AddAttribute, a reused
        /// alias is rejected here instead of shared.
        /// </summary>
        public void AddEntity(Entity entity, string alias)
        {

            //Use entity label if alias is null
            if (alias == null)
            {
                alias = entity.EntityLabel;
            }

            if (_queryEntities.ContainsKey(alias))
            {
                throw new ArgumentException("Alias already exists", "alias");
            }

            Entity queryEntity;
            if (IsHistoricalQuery && !entity.IsHistory)
            {

                queryEntity = entity.HistoryEntity;

            }
            else
            {

                queryEntity = entity;

            }

            QueryEntity newQueryEntity;
            if (IsHistoricalQuery || queryEntity.IsHistory)
            {

                newQueryEntity = new HistoryQueryEntity(queryEntity, alias, FocusEntity, _fromDate, _toDate);

            }
            else
            {

                newQueryEntity = new QueryEntity(queryEntity, alias, FocusEntity);

            }

            _queryEntities.Add(alias, newQueryEntity);

            // The join is set up before the columns are added. It needs a focus entity, which
            // every constructor registers.
            AddEntityRelationship(newQueryEntity);

            AddAttributes(newQueryEntity.Entity.Attributes.ToQueryAttributeList(newQueryEntity, _fullyQualifyColumnNames));

        }

        public void AddAttributeGroup(AttributeGroup attributeGroup, string entityAlias)
        {

            #region Handle entity alias not passed

            if (entityAlias == null)
            {
                entityAlias = attributeGroup.Entity.EntityLabel;
            }

            #endregion

            Entity queryEntity;
            if (IsHistoricalQuery && !attributeGroup.Entity.IsHistory)
            {
                queryEntity = attributeGroup.Entity.HistoryEntity;
            }
            else
            {
                queryEntity = attributeGroup.Entity;
            }

            QueryEntity newQueryEntity;

            // An existing alias is reused as is, without checking that it refers to the same
            // entity.
            if (_queryEntities.ContainsKey(entityAlias))
            {

                newQueryEntity = _queryEntities[entityAlias];

            }
            else
            {

                if (IsHistoricalQuery || queryEntity.IsHistory)
                {
                    newQueryEntity = new HistoryQueryEntity(queryEntity, entityAlias, FocusEntity, _fromDate, _toDate);
                }
                else
                {
                    newQueryEntity = new QueryEntity(queryEntity, entityAlias, FocusEntity);

                }

                _queryEntities.Add(entityAlias, newQueryEntity);

                AddEntityRelationship(newQueryEntity);

            }

            // The group is looked up by name on the entity actually queried, so in historical mode
            // the history entity's group of that name supplies the columns.
            AddAttributes(newQueryEntity.Entity.AttributeGroups[attributeGroup.Name].Attributes.ToQueryAttributeList(newQueryEntity, _fullyQualifyColumnNames));

        }

        public void AddAttribute(Attribute attribute, string entityAlias)
        {

            #region Handle entity alias not passed

            if (entityAlias == null)
            {
                entityAlias = attribute.AttributeGroup.Entity.EntityLabel;
            }

            #endregion

            Entity queryEntity;
            if (IsHistoricalQuery && !attribute.AttributeGroup.Entity.IsHistory)
            {

                queryEntity = attribute.AttributeGroup.Entity.HistoryEntity;

            }
            else
            {

                queryEntity = attribute.AttributeGroup.Entity;

            }

            QueryEntity newQueryEntity;

            if (_queryEntities.ContainsKey(entityAlias))
            {

                newQueryEntity = _queryEntities[entityAlias];

            }
            else
            {

                if (IsHistoricalQuery || queryEntity.IsHistory)
                {

                    newQueryEntity = new HistoryQueryEntity(queryEntity, entityAlias, FocusEntity, _fromDate, _toDate);

                }
                else
                {

                    newQueryEntity = new QueryEntity(queryEntity, entityAlias, FocusEntity);

                }

                _queryEntities.Add(entityAlias, newQueryEntity);

                AddEntityRelationship(newQueryEntity);

            }

            // The attribute is looked up by Name on the queried entity, so in historical mode it
            // is the history entity's attribute.
            Attribute childAttribute = newQueryEntity.Entity.Attributes[attribute.Name];

            if (_fullyQualifyColumnNames)
            {
                // With full qualification, the column alias is the attribute's ToString text.
                _selectQuery.AddColumn(new QueryAttribute(newQueryEntity, childAttribute, childAttribute.ToString()));
            }
            else
            {
                _selectQuery.AddColumn(new QueryAttribute(newQueryEntity, childAttribute));
            }

        }

        protected void AddAttributes(List<QueryAttribute> attributes)
        {

            foreach (QueryAttribute attribute in attributes)
            {
                _selectQuery.AddColumn(attribute);
            }

        }

        /// <summary>
        /// Matches by entity ID, not alias, and returns the first hit. If one entity is registered
        /// under two aliases, joins attach to the earlier one. A new entry uses EntityLabel as its
        /// alias, so Dictionary.Add throws ArgumentException if that alias already holds a
        /// different entity.
        /// </summary>
        protected QueryEntity GetFirstOrCreateDefaultQueryEntity(Entity entity)
        {

            QueryEntity queryEntity = _queryEntities.Values.FirstOrDefault(e => e.Entity.ID == entity.ID);

            if (queryEntity == null)
            {
                if (IsHistoricalQuery || entity.IsHistory)
                {
                    queryEntity = new HistoryQueryEntity(entity, entity.EntityLabel, FocusEntity, _fromDate, _toDate);
                }
                else
                {
                    queryEntity = new QueryEntity(entity, entity.EntityLabel, FocusEntity);
                }
                _queryEntities.Add(queryEntity.Alias, queryEntity);
            }

            return queryEntity;
        }

        /// <summary>
        /// Walks the relationship path from the focus to toEntity. Each step may run in either
        /// direction, so the far end of each relationship becomes the next parent. Take
        /// relationship R with ParentEntity A and ChildEntity B. From A it joins
        /// A.ExternalReferenceAttribute = B.R.ChildAttribute. From B it joins B.R.ChildAttribute =
        /// A.ExternalReferenceAttribute. Returns the last entity reached, or null for an empty
        /// path.
        /// </summary>
        protected QueryEntity AddEntityRelationship(QueryEntity toEntity)
        {

            QueryEntity fromEntity = FocusEntity;

            RelationshipCollection path = fromEntity.Entity.GetRelationshipPath(toEntity.Entity);

            Entity parentEntity = fromEntity.Entity;

            Entity childEntity = null;

            JoinType joinType;

            foreach (Relationship relationship in path)
            {

                if (relationship.ParentEntity.EntityID == parentEntity.EntityID)
                {
                    childEntity = relationship.ChildEntity;
                }
                else
                {
                    childEntity = relationship.ParentEntity;
                }
                // In historical mode, left outer joins keep focus rows that have no matching
                // related history row.
                if (IsHistoricalQuery)
                {

                    joinType = JoinType.LeftOuterJoin;

                }
                else
                {

                    joinType = JoinType.InnerJoin;

                }

                if (relationship.ParentEntity.EntityID == parentEntity.EntityID)
                {

                    _selectQuery.AddJoin(joinType, GetFirstOrCreateDefaultQueryEntity(parentEntity), parentEntity.ExternalReferenceAttribute.Name,
                        ComparisonOperatorType.Equals, GetFirstOrCreateDefaultQueryEntity(childEntity), relationship.ChildAttribute.Name, true);

                }
                else
                {

                    _selectQuery.AddJoin(joinType, GetFirstOrCreateDefaultQueryEntity(parentEntity), relationship.ChildAttribute.Name,
                        ComparisonOperatorType.Equals, GetFirstOrCreateDefaultQueryEntity(childEntity), childEntity.ExternalReferenceAttribute.Name, true);

                }

                parentEntity = childEntity;

            }

            return (childEntity != null ? GetFirstOrCreateDefaultQueryEntity(childEntity) : null);

        }

        protected ITable GetTable(Entity entity)
        {
            return GetTable(entity.EntityLabel);
        }

        /// <summary>
        /// Lookup is by alias only. It returns null when the alias is unknown.
        /// </summary>
        protected ITable GetTable(string alias)
        {

            if (_queryEntities.ContainsKey(alias))
            {

                return _queryEntities[alias];

            }
            else
            {

                return null;

            }

        }

        public void AddCriteria(Criteria criteria)
        {
            _selectQuery.AddCriteria(criteria);
        }

        public virtual void RemoveCriteria(Criteria criteria)
        {
            _selectQuery.RemoveCriteria(criteria);
        }

        public virtual void AddSortOrder(SortOrder order)
        {
            _selectQuery.AddSortOrder(order);
        }

        public virtual void AddSortOrder(QueryAttribute a, SortOrderType sortOrderType)
        {
            AddSortOrder(new SortOrder(a,sortOrderType));
        }

        public virtual void RemoveSortOrder(SortOrder order)
        {
            _selectQuery.RemoveSortOrder(order);
        }

        /// <summary>
        /// The first call fixes the focus entity and its first primary key attribute. Later calls
        /// return that same column. The focus needs at least one primary key attribute.
        /// </summary>
        protected TagDataColumn GetTagDataColumn()
        {
            QueryEntity focusEntity = FocusEntity;

            if (_tagDataColumn == null)
            {
                _tagDataColumn = new TagDataColumn();
                _tagDataColumn.FocusEntityPrimaryKeyColumn = focusEntity.Entity.PrimaryKeyAttributes[0].ToQueryAttribute(focusEntity);
                _tagDataColumn.FocusEntity = focusEntity;
            }

            return _tagDataColumn;
        }

        public void AddTaggingInformation()
        {
            _selectQuery.AddColumn(GetTagDataColumn());
        }

        /// <summary>
        /// Joins the focus's first primary key to tag_data.ac_id and keeps only rows for the given
        /// tag rule.
        /// </summary>
        public void AddFilteringByTaggingInformation(long tagRuleId)
        {
            TagDataTable tagDataTable = new TagDataTable("tag_data");
            _selectQuery.AddJoin(FocusEntity.Entity.PrimaryKeyAttributes[0].ToQueryAttribute(FocusEntity), tagDataTable.RowIDColumn);
            Criteria taggingCriteria = new MatchCriteria(tagDataTable, "tag_rule_id", ComparisonOperatorType.Equals, tagRuleId);
            _selectQuery.AddCriteria(taggingCriteria);
        }

        /// <summary>
        /// Chains focus, tag_data, tag_rule and tag in the adm schema, then filters on tag.tag_data
        /// equal to tagData.
        /// </summary>
        public void AddFilteringByTaggingData(string tagData)
        {

            TagDataTable tagDataTable = new TagDataTable("tag_data");
            Table taggingRuleTable = new Table("tag_rule", "tag_rule", "adm");
            Table taggingTable = new Table("tag", "tag", "adm");

            _selectQuery.AddJoin(FocusEntity.Entity.PrimaryKeyAttributes[0].ToQueryAttribute(FocusEntity), tagDataTable.RowIDColumn);
            _selectQuery.AddJoin(JoinType.Join, tagDataTable, "tag_rule_id", ComparisonOperatorType.Equals, taggingRuleTable, "tag_rule_id");
            _selectQuery.AddJoin(JoinType.Join, taggingRuleTable, "tag_id", ComparisonOperatorType.Equals, taggingTable, "tag_id");

            Criteria taggingCriteria = new MatchCriteria(taggingTable, "tag_data", ComparisonOperatorType.Equals, tagData);
            _selectQuery.AddCriteria(taggingCriteria);

        }

        public void AddTopRowsRestriction(long topRowsRestriction)
        {
            _selectQuery.Top = topRowsRestriction;
        }

        public void RemoveTopRowsRestriction()
        {
            // Setting Top to 0 is how the restriction is removed.
            _selectQuery.Top = 0;
        }

        public override string ToString()
        {
            return _selectQuery.ToString();
        }

    }
}
