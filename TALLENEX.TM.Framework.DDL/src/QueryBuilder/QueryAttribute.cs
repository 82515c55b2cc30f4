using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.IO;
using DataTypeEnum = TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    /// <summary>
    /// This class represents a materialized attribute in the query builder
    /// </summary>
    public class QueryAttribute:IColumn
    {
        #region Fields

        protected QueryEntity _queryEntity;
        protected Attribute _attribute;
        protected string _alias;
        protected bool _fullyQualifyColumnNames;

        #endregion

        #region Properties

        /// <summary>
        /// This is the materialized attribute in the query builder
        /// </summary>
        public Attribute Attribute
        {
            get
            {
                return _attribute;
            }
        }

        /// <summary>
        /// This is the materialized entity in the query builder
        /// </summary>
        public QueryEntity QueryEntity
        {
            get
            {
                return _queryEntity;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new QueryAttribute Object
        /// </summary>
        /// <param name="queryEntity">The parent query entity</param>
        /// <param name="attribute">The associated attribute</param>
        /// <param name="alias">The alias</param>
        public QueryAttribute(QueryEntity queryEntity, Attribute attribute, string alias)
        {
            _queryEntity = queryEntity;
            _attribute = attribute;
            _alias = alias;
        }

        /// <summary>
        /// Instantiates a new QueryAttribute Object
        /// </summary>
        /// <param name="queryEntity">The parent query entity</param>
        /// <param name="attribute">The associated attribute</param>
        public QueryAttribute(QueryEntity queryEntity, Attribute attribute)
            : this(queryEntity, attribute, attribute.AttributeLabel) { }

        /// <summary>
        /// Instantiates a new QueryAttribute Object
        /// </summary>
        /// <param name="queryEntity">The parent query entity</param>
        /// <param name="attributeName">The associated attribute</param>
        /// <param name="alias">The alias</param>
        public QueryAttribute(QueryEntity queryEntity, string attributeName, string alias)
            : this(queryEntity, queryEntity.Entity.Attributes[attributeName], alias) { }

        /// <summary>
        /// Instantiates a new QueryAttribute Object
        /// </summary>
        /// <param name="queryEntity">The parent query entity</param>
        /// <param name="attributeName">The associated attribute</param>
        public QueryAttribute(QueryEntity queryEntity, string attributeName)
            : this(queryEntity, queryEntity.Entity.Attributes[attributeName], queryEntity.Entity.Attributes[attributeName].AttributeLabel) { }

        #endregion

        #region Methods

        /// <summary>
        /// This is an implementation of IOutputable. This allows you to call ToString
        /// on this object to get the expression representation.
        /// </summary>
        /// <param name="output">The string buffer that will be appended during ToString / Write</param>
        /// <param name="withAlias">Will the output be fully qualified</param>
        public void Write(Output output, bool withAlias)
        {
            //write with alias?
            if (withAlias == true)
            {
                // With alias the column is written as "[entity].[attribute] [alias]", as needed in
                // a select list; without it only the qualified column name is written.
                output.Print(GetFormattedOutput(_queryEntity.Alias, this.Alias));

            }
            else //return as attribute only
            {
                //get the output formatted
                output.Print(
                        string.Format("[{0}].[{1}]", _queryEntity.Alias, _attribute.Name)
                    );
            }
        }

        /// <summary>
        /// Decimal columns are cast to their declared precision and scale, defaulting to 38 and 10
        /// when unset; other types are written as a plain aliased column.
        /// </summary>
        private string GetFormattedOutput(string entityAlias, string attributeAlias)
        {
            string sql = string.Empty;
            switch (Attribute.DataType.DataTypeID)
            {
                case DataTypeEnum.Number:
                    sql = string.Format(
                            "[{0}].[{1}] [{2}]",
                            entityAlias,
                            Attribute.Name,
                            attributeAlias
                        );
                    break;

                case DataTypeEnum.Decimal:
                    string outputFormat = "CAST([{0}].[{1}] as DECIMAL({3},{4})) [{2}]";
                    object[] outputParameters = new object[5];
                    outputParameters[0] = entityAlias;
                    outputParameters[1] = Attribute.Name;
                    outputParameters[2] = attributeAlias;
                    // With precision 18 and scale 4 this yields CAST([e].[Price] as DECIMAL(18,4))
                    // [Price].
                    outputParameters[3] = Attribute.Precision ?? TALLENEX.TM.Framework.Metadata.Repository._attribute.DEFAULT_NUMERIC_PRECISION;
                    outputParameters[4] = Attribute.Scale ?? TALLENEX.TM.Framework.Metadata.Repository._attribute.DEFAULT_NUMERIC_SCALE;
                    sql = string.Format(outputFormat, outputParameters);
                    break;

                default:
                    sql = string.Format(
                            "[{0}].[{1}] [{2}]",
                            entityAlias,
                            Attribute.Name,
                            attributeAlias
                        );
                    break;
            }

            return sql;
        }

        /// <summary>
        /// This is an implementation of IOutputable. This allows you to call ToString
        /// on this object to get the expression representation.
        /// </summary>
        /// <param name="output">The string buffer that will be appended during ToString / Write</param>
        public void Write(Output output)
        {
            this.Write(output, false);
        }

        /// <summary>
        /// A column references only its own query entity.
        /// </summary>
        public void AddReferencedTablesTo(List<ITable> tables)
        {
            tables.Add(this._queryEntity);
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

        #region ISelectable Members

        public virtual string Alias
        {
            get { return _alias; }
        }
        #endregion
    }
}
