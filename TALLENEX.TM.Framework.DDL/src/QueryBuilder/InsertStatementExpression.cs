/*
 * Builds the text of an "exec" call to an entity's insert stored procedure from one record, given
 * either as a DataRow or as a string dictionary. Both build methods read the inherited _entity and
 * _row, walk every entity attribute in order and render one "@name=value" argument per attribute.
 * Numbers are written in the invariant culture, text is quoted with single quotes doubled, and
 * values that fail to parse are sent as null. An identity attribute with no value becomes an
 * "output" argument and is added to the inherited _outputParameters, so generated keys can be read
 * back after the statement runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Utilities.QueryBuilder;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    public class InsertStatementExpression : StatementExpression
    {

        public InsertStatementExpression(Entity entity, DataRow row) : base(entity, row) { }

        public InsertStatementExpression(Entity entity, Dictionary<string, string> row) : base(entity, row) { }

        protected override string BuildStatementWithDataRow()
        {

            var row = (DataRow)_row;
            // The procedure name comes from the entity's "insert_command" extended property,
            // prefixed with its schema name.
            string stmt = string.Format("exec {0}.{1}{2}", _entity.Schema.SchemaName, _entity.ExtendedProperties["insert_command"].PropertyValue, Environment.NewLine);

            List<string> paramList = new List<string>();

            foreach (Attribute attribute in _entity.Attributes)
            {

                string param = string.Format("@{0}", attribute.DatabaseObjectName);

                // The DataRow column is looked up by AttributeName, while the parameter uses
                // DatabaseObjectName. DataRow.IsNull throws ArgumentException if the row has no
                // such column.
                if (!row.IsNull(attribute.AttributeName))
                {

                    string value = row[attribute.AttributeName].ToString();

                    if (attribute.DataType.IsNumeric)
                    {

                        decimal outDec;
                        if (Decimal.TryParse(value, out outDec))
                        {
                            // Decimal.TryParse reads the current culture, but output uses the
                            // invariant culture, so the decimal separator in the SQL is always a
                            // dot, for example "=1234.5".
                            param += string.Format("={0}", outDec.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // A numeric value that does not parse is sent as null instead of
                            // raising an error.
                            param += "=null";
                        }

                    }
                    else if (attribute.DataType.DataTypeID == GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Date)
                    {

                        DateTime outDate;
                        if (DateTime.TryParse(value, out outDate))
                        {
                            // A parsed date is rewritten through GetISODateTimeString and quoted,
                            // so the SQL text does not depend on the input format.
                            param += string.Format("='{0}'", outDate.GetISODateTimeString());
                        }
                        else
                        {
                            param += "=null";
                        }

                    }
                    else
                    {
                        // Single quotes are doubled so that the literal stays closed: it's becomes
                        // 'it''s'.
                        param += string.Format("='{0}'", value.Replace("'", "''"));
                    }
                }
                else
                {

                    // Only a null identity attribute becomes an output parameter. Any other null
                    // attribute is sent as null.
                    if (attribute.IsIdentity)
                    {

                        _outputParameters.Add(attribute);
                        param += " output";

                    }
                    else
                    {
                        param += "=null";
                    }

                }

                paramList.Add(param);

            }

            // Arguments are separated by a comma and a newline, with none after the last. With no
            // attributes, the result is only the exec line.
            stmt += string.Join(string.Format(",{0}", Environment.NewLine), paramList.ToArray());

            return stmt;

        }

        /// <summary>
        /// The dictionary version has three separate null cases. A missing key gives null, or
        /// output for an identity attribute. A key whose value is null gives null, even for
        /// identity attributes. The value "N.A." gives null for any data type.
        /// </summary>
        protected override string BuildStatementWithDictionary()
        {

            var dictionary = (Dictionary<string, string>)_row;
            string stmt = string.Format("exec {0}.{1}{2}", _entity.Schema.SchemaName, _entity.InsertCommandName, Environment.NewLine);

            List<string> paramList = new List<string>();

            foreach (Attribute attribute in _entity.Attributes)
            {

                string param = string.Format("@{0}", attribute.DatabaseObjectName);

                if (dictionary.ContainsKey(attribute.AttributeName))
                {
                    if (dictionary[attribute.AttributeName] == null)
                    {

                        param += "=null";

                    }
                    else
                    {

                        string value = dictionary[attribute.AttributeName].ToString();

                        // "N.A." is taken as a null marker before any type check, so it never
                        // reaches numeric or date parsing.
                        if (value == "N.A.")
                        {

                            param += "=null";

                        }
                        else if (attribute.DataType.IsNumeric)
                        {

                            decimal outDec;
                            if (Decimal.TryParse(value, out outDec))
                            {
                                param += string.Format("={0}", outDec.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                param += "=null";
                            }

                        }
                        else if (attribute.DataType.DataTypeID == GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Date)
                        {

                            DateTime outDate;

                            // The date is accepted in any format DateTime.TryParse understands, or
                            // in compact yyyyMMdd form. Either way the original text is sent
                            // quoted and is not reformatted, so the database must interpret it.
                            if (DateTime.TryParse(value, out outDate))
                            {

                                param += string.Format("='{0}'", value.Replace("'", "''"));

                            }
                            else if (DateTime.TryParseExact(value, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out outDate))
                            {

                                param += string.Format("='{0}'", value.Replace("'", "''"));

                            }
                            else
                            {

                                param += "=null";

                            }

                        }
                        else
                        {
                            param += string.Format("='{0}'", value.Replace("'", "''"));
                        }

                    }
                }
                else
                {

                    if (attribute.IsIdentity)
                    {

                        _outputParameters.Add(attribute);
                        param += " output";

                    }
                    else
                    {

                        param += "=null";

                    }

                }

                paramList.Add(param);

            }

            stmt += string.Join(string.Format(",{0}", Environment.NewLine), paramList.ToArray());

            return stmt;

        }

    }
}
