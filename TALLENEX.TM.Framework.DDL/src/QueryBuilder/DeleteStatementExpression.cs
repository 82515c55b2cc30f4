/*
 * Builds the text that calls an entity's delete procedure with its primary key as the only
 * parameter: "schema.procedure", a newline, then "@column=value". The base constructor builds the
 * statement at once, dispatching on whether the row is a DataRow or a dictionary. Numeric keys are
 * written bare; other keys are wrapped in single quotes with inner quotes doubled. So key 42 gives
 * "@item_id=42" and the text it's gives "@code='it''s'".
 */
using System;

using TALLENEX.GalveVo.Framework.ContractModel;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Utilities.QueryBuilder.IO;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.DDL.History;

using DataTypeEnum = TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    public class DeleteStatementExpression:StatementExpression
    {
        public DeleteStatementExpression(Entity entity, DataRow row)
            : base(entity, row)
        {

        }

        /// <summary>
        /// The cast picks the dictionary base constructor, and with a null row that builder returns
        /// null. The statement is therefore built here, once the one-entry dictionary is in place.
        /// key must equal the primary key's AttributeName, since the builder looks the value up by
        /// that name.
        /// </summary>
        public DeleteStatementExpression(Entity entity, string key, long rowID)
            : base(entity, (Dictionary<string, string>)null)
        {
            var d = new Dictionary<string, string>();
            d.Add(key, rowID.ToString());
            _row = d;
            _statement = BuildStatement();
        }
        

        /// <summary>
        /// Single requires exactly one attribute whose is_primary property reads "True" and throws
        /// otherwise. This path names the parameter from the key's column_name property, while the
        /// dictionary path uses its DatabaseObjectName.
        /// </summary>
        protected override String BuildStatementWithDataRow()
        {
            //Extract Row
            DataRow row = (DataRow)_row;

            //Build Statement
            string statement = string.Format("{0}.{1}{2}", _entity.Schema.SchemaName, _entity.ExtendedProperties["delete_command"].PropertyValue, Environment.NewLine);

            //Get Primary Key
            Attribute primaryKey = _entity.Attributes.Single(a => a.ExtendedProperties["is_primary"].PropertyValue == true.ToString());

            //Build Parameter
            string parameterSql = string.Format("@{0}=", primaryKey.ExtendedProperties["column_name"].PropertyValue);

            //Get the value
            string rowValue = row[primaryKey.AttributeName].ToString();

            if (primaryKey.DataType.IsNumeric)
            {
                parameterSql = parameterSql + rowValue;
            }
            else
            {
                parameterSql = parameterSql + String.Format("'{0}'", rowValue.Replace("'", "''"));
            }

            //Append parameter
            statement = statement + parameterSql;

            //clean up
            return statement;
        }

        protected override String BuildStatementWithDictionary()
        {
            //Extract Row
            Dictionary<string, string> row = (Dictionary<string, string>)_row;

            // A null dictionary, as the key-based constructor passes to its base, yields no
            // statement.
            if (row == null)
            {
                return null;
            }

            //Build Statement
            string statement = string.Format("{0}.{1}{2}", _entity.Schema.SchemaName, _entity.ExtendedProperties["delete_command"].PropertyValue, Environment.NewLine);

            //Get Primary Key
            Attribute primaryKey = _entity.Attributes.Single(a => a.ExtendedProperties["is_primary"].PropertyValue == true.ToString());

            //Build Parameter
            string parameterSql = string.Format("@{0}=", primaryKey.DatabaseObjectName);

            //Get the value
            string rowValue = row[primaryKey.AttributeName].ToString();

            if (primaryKey.DataType.IsNumeric)
            {
                parameterSql = parameterSql + rowValue;
            }
            else
            {
                parameterSql = parameterSql + String.Format("'{0}'", rowValue.Replace("'", "''"));
            }

            //Append parameter
            statement = statement + parameterSql;

            //clean up
            return statement;
        }
    }
}
