/*
 * Wraps one row of the data type lookup table, held as an Id and a Name on the base, and maps it
 * to a SQL Server parameter type. The static properties such as Date fetch a row by its fixed id
 * through LookupHelper.Instance. That call opens a new data context and runs a query on every
 * read. So each read yields a new object, or null when the row is missing. The Is methods compare
 * Id only, so they give the same answer for any instance with that Id, wherever it came from.
 */
using System.Data;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class DataType : LookupBase
    {
        public int DataTypeId { get { return (int)Id; } }
        public string DataTypeName { get { return Name; } }

        public DataType(int dataTypeId, string dataTypeName)
        {
            Id = dataTypeId;
            Name = dataTypeName;
        }

        /// <summary>
        /// The SQL type is chosen from Id alone. For example, an instance built with the Text fixed
        /// id gives NVarChar, while any Id outside the five fixed ids throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SqlDbType GetSqlType()
        {
            switch (Id)
            {
                case (int)DataTypeFixedId.Date:
                    return SqlDbType.DateTime;
                case (int)DataTypeFixedId.Text:
                    return SqlDbType.NVarChar;
                case (int)DataTypeFixedId.Number:
                    return SqlDbType.BigInt;
                case (int)DataTypeFixedId.Decimal:
                    return SqlDbType.Decimal;
                case (int)DataTypeFixedId.Boolean:
                    return SqlDbType.Bit;
                default:
                    throw new System.ArgumentOutOfRangeException("GetSqlType - no corresponding type defined");
            }
        }

        public bool IsDate()
        {
            return Id == (int)DataTypeFixedId.Date;
        }

        public bool IsText()
        {
            return Id == (int)DataTypeFixedId.Text;
        }

        public bool IsNumber()
        {
            return Id == (int)DataTypeFixedId.Number;
        }

        public bool IsDecimal()
        {
            return Id == (int)DataTypeFixedId.Decimal;
        }

        public bool IsBoolean()
        {
            return Id == (int)DataTypeFixedId.Boolean;
        }

        public static DataType Date
        {
            get { return LookupHelper.Instance.GetDataType((int)DataTypeFixedId.Date); }
        }
        public static DataType Text
        {
            get { return LookupHelper.Instance.GetDataType((int)DataTypeFixedId.Text); }
        }
        public static DataType Number
        {
            get { return LookupHelper.Instance.GetDataType((int)DataTypeFixedId.Number); }
        }
        public static DataType Decimal
        {
            get { return LookupHelper.Instance.GetDataType((int)DataTypeFixedId.Decimal); }
        }
        public static DataType Boolean
        {
            get { return LookupHelper.Instance.GetDataType((int)DataTypeFixedId.Boolean); }
        }
    }
}
