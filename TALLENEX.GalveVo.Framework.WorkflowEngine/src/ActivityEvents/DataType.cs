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
        /// Maps the lookup id to the SQL Server parameter type. Ids 1 to 5 must match the rows of
        /// the data type table, and any other id throws.
        /// </summary>
        public SqlDbType GetSqlType()
        {
            switch (Id)
            {
                case 1:
                    return SqlDbType.DateTime;
                case 2:
                    return SqlDbType.NVarChar;
                case 3:
                    return SqlDbType.BigInt;
                case 4:
                    return SqlDbType.Decimal;
                case 5:
                    return SqlDbType.Bit;
                default:
                    // An id added to the lookup table without a case here fails at this point
                    // rather than falling back to a default type.
                    throw new System.ArgumentOutOfRangeException("GetSqlType - no corresponding type defined");
            }
        }

        public bool IsDate()
        {
            return Id == 1;
        }

        public bool IsText()
        {
            return Id == 2;
        }

        public bool IsNumber()
        {
            return Id == 3;
        }

        public bool IsDecimal()
        {
            return Id == 4;
        }

        public bool IsBoolean()
        {
            return Id == 5;
        }

        /// <summary>
        /// Each static accessor queries the database on every read and returns a new instance. It
        /// is null when the row for that id is missing.
        /// </summary>
        public static DataType Date
        {
            get { return LookupHelper.Instance.GetDataType(1); }
        }
        public static DataType Text
        {
            get { return LookupHelper.Instance.GetDataType(2); }
        }
        public static DataType Number
        {
            get { return LookupHelper.Instance.GetDataType(3); }
        }
        public static DataType Decimal
        {
            get { return LookupHelper.Instance.GetDataType(4); }
        }
        public static DataType Boolean
        {
            get { return LookupHelper.Instance.GetDataType(5); }
        }
    }
}
