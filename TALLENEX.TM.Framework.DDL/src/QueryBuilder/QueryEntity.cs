using System;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.IO;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.History;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    /// <summary>
    /// This is a represntation of a materialized entity in the query builder
    /// </summary>
    public class QueryEntity : ITable
    {
        #region Fields

        protected Entity _entity;
        protected string _alias;
        protected QueryEntity _focusQueryEntity;

        #endregion

        #region Properties

        /// <summary>
        /// The associated entity
        /// </summary>
        public Entity Entity
        {
            get
            {
                return _entity;
            }
        }
        /// <summary>
        /// The alias
        /// </summary>
        public string Alias
        {
            get
            {
                return _alias;
            }
        }
        /// <summary>
        /// Returns indicator if queryEntity is a focus query entity
        /// </summary>
        public bool IsFocus
        {
            // An entity is a focus when it has no parent focus entity.
            get
            {
                return (_focusQueryEntity == null);
            }
        }
        /// <summary>
        /// Returns parent focus query entity
        /// </summary>
        public QueryEntity FocusQueryEntity
        {
            get
            {
                return _focusQueryEntity;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new QueryEntity Object
        /// </summary>
        /// <param name="entity">The associated entity</param>
        /// <param name="alias">The alias</param>
        public QueryEntity(Entity entity, string alias) : this(entity, alias, null) { }

        /// <summary>
        /// Instantiates a new QueryEntity Object
        /// </summary>
        /// <param name="entity">The associated entity</param>
        /// <param name="alias">The alias</param>
        /// <param name="focusQueryEntity">The parent focus query entity</param>
        public QueryEntity(Entity entity, string alias, QueryEntity focusQueryEntity)
        {
            _entity = entity;
            _alias = alias;
            _focusQueryEntity = focusQueryEntity;
        }

        /// <summary>
        /// Instantiates a new QueryEntity Object
        /// </summary>
        /// <param name="entity">The associated entity</param>
        public QueryEntity(Entity entity) : this(entity, entity.EntityLabel) { }

        #endregion

        #region Methods

        /// <summary>
        /// This is an implementation of ITable. This resolves a column into its materialized counterpart
        /// </summary>
        /// <param name="columnName">ColumnName to resovle</param>
        /// <returns>Materialized column</returns>
        public IColumn GetColumn(string columnName)
        {
            // Unknown column names return null instead of throwing.
            return (_entity.Attributes.Contains(columnName)) ? (_entity.Attributes[columnName].ToQueryAttribute(this)) : null;
        }

        /// <summary>
        /// This is an implementation of IOutputable. This allows you to call ToString
        /// on this object to get the expression representation.
        /// </summary>
        /// <param name="output">The string buffer that will be appended during ToString / Write</param>
        public virtual void Write(Output output)
        {
            // Written as the fully qualified object name followed by the bracketed alias.
            output.Print(_entity.FullyQualifiedDatabaseObjectName + " [" + this.Alias + "]");
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object. 
        /// </summary>
        /// <param name="o">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object o)
        {
            // Equality and hashing use only the alias, so two query entities with the same alias
            // count as the same table even over different entities.
            if (this == o)
            {
                return true;
            }

            if (o == null)
            {
                return false;
            }

            if (!(o is ITable))
            {
                return false;
            }

            ITable table = (ITable)o;
            return this.Alias.Equals(table.Alias);
        }
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>A hash code for the current System.Object.</returns>
        public override int GetHashCode()
        {
            return this.Alias.GetHashCode();
        }

        /// <summary>
        /// Returns the expression representation of this object
        /// </summary>
        /// <returns>Expression representation of this object</returns>
        public override string ToString()
        {
            return TALLENEX.TM.Utilities.QueryBuilder.IO.ToStringer.ToString(this);
        }

        #endregion
    }
}
