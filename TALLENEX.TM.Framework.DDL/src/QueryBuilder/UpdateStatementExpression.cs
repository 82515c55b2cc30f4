/*
 * Builds the text calling an entity's update stored procedure: the schema-qualified procedure
 * name, then one "@name=value" argument per attribute. The record comes from a DataRow or from a
 * string dictionary held in the inherited _row. The procedure name comes from the "update_command"
 * extended property. The text starts directly with that name. Every attribute is sent, and any
 * missing or null value becomes null. No output parameters are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    public class UpdateStatementExpression : StatementExpression
    {

        public UpdateStatementExpression(Entity entity, DataRow row) : base(entity, row) { }

        public UpdateStatementExpression(Entity entity, Dictionary<string, string> row) : base(entity, row) { }

        /// <summary>
        /// Numbers are written in the invariant culture and dates through GetISODateTimeString.
        /// Text is quoted with single quotes doubled. Values that do not parse become null.
        /// </summary>
        protected override string BuildStatementWithDataRow()
        {

            var row = (DataRow)_row;
            string stmt = string.Format("{0}.{1}{2}", _entity.Schema.SchemaName, _entity.ExtendedProperties["update_command"].PropertyValue, Environment.NewLine);

            List<string> paramList = new List<string>();

            foreach (Attribute attribute in _entity.Attributes)
            {

                string param = string.Format("@{0}", attribute.DatabaseObjectName);

                if (!row.IsNull(attribute.AttributeName))
                {

                    string value = row[attribute.AttributeName].ToString();

                    if (attribute.DataType.IsNumeric)
                    {

                        decimal outDec;
                        if (Decimal.TryParse(value, out outDec))
                        {
                            // The invariant format provider makes the decimal separator a dot
                            // whatever the current culture.
                            param += string.Format(CultureInfo.InvariantCulture, "={0}", outDec);
                        }
                        else
                        {
                            param += "=null";
                        }

                    }
                    else if (attribute.DataType.DataTypeID == GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Date)
                    {

                        DateTime outDate;
                        if (DateTime.TryParse(value, out outDate))
                        {
                            param += string.Format("='{0}'", outDate.GetISODateTimeString());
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
                else
                {

                    // Identity attributes get null too, since every attribute is always listed.
                    param += "=null";

                }

                paramList.Add(param);

            }

            stmt += string.Join(string.Format(",{0}", Environment.NewLine), paramList.ToArray());

            return stmt;

        }

        protected override string BuildStatementWithDictionary()
        {

            var dictionary = (Dictionary<string, string>)_row;
            string stmt = string.Format("{0}.{1}{2}", _entity.Schema.SchemaName, _entity.ExtendedProperties["update_command"].PropertyValue, Environment.NewLine);

            List<string> paramList = new List<string>();

            foreach (Attribute attribute in _entity.Attributes)
            {

                string param = string.Format("@{0}=", attribute.DatabaseObjectName);

                if (dictionary.ContainsKey(attribute.AttributeName))
                {
                    if (dictionary[attribute.AttributeName] == null)
                    {

                        param += "null";

                    }
                    else
                    {

                        string value = dictionary[attribute.AttributeName].ToString();

                        if (attribute.DataType.IsNumeric)
                        {

                            decimal outDec;
                            if (Decimal.TryParse(value, out outDec))
                            {
                                param += string.Format(CultureInfo.InvariantCulture, "{0}", outDec);
                            }
                            else
                            {
                                // A numeric value that does not parse is sent as null instead of
                                // failing.
                                param += "null";
                            }

                        }
                        else
                        {
                            param += string.Format("'{0}'", value.Replace("'", "''"));
                        }

                    }
                }
                else
                {

                    param += "null";

                }

                paramList.Add(param);

            }

            // Arguments are separated by a comma and a newline, with none after the last.
            stmt += string.Join(string.Format(",{0}", Environment.NewLine), paramList.ToArray());

            return stmt;

        }

    }

}
