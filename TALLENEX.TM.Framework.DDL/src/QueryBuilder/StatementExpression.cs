/*
 * Holds an entity, one row of values, the statement text built from them and a list of output
 * parameters. The row is kept as an object that is either a DataRow or a string dictionary. Every
 * constructor builds the statement at once through BuildStatement, which sends DataRow rows to one
 * abstract builder and everything else, null included, to the other. Because this happens in the
 * base constructor, a subclass builder runs before the subclass constructor body and can rely only
 * on the fields set here.
 */
using System;
using System.Data;
using System.Collections.Generic;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    public abstract class StatementExpression
    {
        protected Entity _entity;
        protected Object _row;

        protected string _statement;

        protected List<Attribute> _outputParameters;


        public Entity Entity
        {
            get
            {
                return _entity;
            }
        }

        public Object Row
        {
            get
            {
                return _row;
            }
        }

        public String Statement
        {
            get
            {
                return _statement;
            }
        }

        public List<Attribute> OutputParameters
        {
            get
            {
                return _outputParameters;
            }
        }


        public StatementExpression(Entity entity, DataRow row, List<Attribute> outputParameters)
        {
            _entity = entity;
            _row = row;

            _outputParameters = outputParameters;
            // A null list is replaced by an empty one, so OutputParameters does not return null
            // for objects built through these constructors.
            if (_outputParameters == null)
            {
                _outputParameters = new List<Attribute>();
            }

            _statement = BuildStatement();
        }

        public StatementExpression(Entity entity, DataRow row) : this(entity, row, null) { }
        

        public StatementExpression(Entity entity, Dictionary<String, String> row, List<Attribute> outputParameters)
        {
            _entity = entity;
            _row = row;


            _outputParameters = outputParameters;
            if (_outputParameters == null)
            {
                _outputParameters = new List<Attribute>();
            }

            _statement = BuildStatement();
        }

        public StatementExpression(Entity entity, Dictionary<String, String> row) : this(entity, row, null) { }
        

        protected abstract String BuildStatementWithDataRow();
        protected abstract String BuildStatementWithDictionary();

        /// <summary>
        /// Public so a subclass can rebuild after replacing _row, as the key-based delete
        /// constructor does.
        /// </summary>
        public String BuildStatement()
        {
            if (_row is DataRow)
            {
                return BuildStatementWithDataRow();
            }
            else
            {
                return BuildStatementWithDictionary();
            }
        }
    }
}
