// Stands in for SQL Server Management Objects (SMO): Microsoft.SqlServer.Management.Smo.DataType and
// SqlDataType, the column/parameter type description GalveVo builds and reads back.
using System;

namespace Microsoft.SqlServer.Management.Smo
{
    /// <summary>
    /// The SQL Server type kinds GalveVo names.
    /// </summary>
    public enum SqlDataType
    {
        None,
        BigInt,
        Binary,
        Bit,
        Char,
        DateTime,
        Decimal,
        Float,
        Image,
        Int,
        Money,
        NChar,
        NText,
        NVarChar,
        NVarCharMax,
        Real,
        SmallDateTime,
        SmallInt,
        SmallMoney,
        Text,
        Timestamp,
        TinyInt,
        UniqueIdentifier,
        VarBinary,
        VarBinaryMax,
        VarChar,
        VarCharMax,
        Variant,
        Xml,
        SysName,
        Numeric,
        Date,
        Time,
        DateTimeOffset,
        DateTime2
    }

    /// <summary>
    /// A SQL Server type with its length, precision and scale; ToString gives the T-SQL type text.
    /// </summary>
    public class DataType
    {
        public DataType()
        {
        }

        public DataType(SqlDataType sqlDataType)
        {
            SqlDataType = sqlDataType;
        }

        public SqlDataType SqlDataType { get; set; }

        public int MaximumLength { get; set; }

        public int NumericPrecision { get; set; }

        public int NumericScale { get; set; }

        public string Name
        {
            get { return SqlDataType.ToString().ToLowerInvariant(); }
        }

        /// <summary>
        /// T-SQL text of the type, e.g. bigint, numeric(38, 10), nvarchar(max).
        /// </summary>
        public override string ToString()
        {
            switch (SqlDataType)
            {
                case SqlDataType.Decimal:
                case SqlDataType.Numeric:
                    return string.Format("{0}({1}, {2})", Name, NumericPrecision, NumericScale);
                case SqlDataType.Char:
                case SqlDataType.NChar:
                case SqlDataType.VarChar:
                case SqlDataType.NVarChar:
                case SqlDataType.Binary:
                case SqlDataType.VarBinary:
                    return string.Format("{0}({1})", Name, MaximumLength <= 0 ? "max" : MaximumLength.ToString());
                case SqlDataType.NVarCharMax:
                    return "nvarchar(max)";
                case SqlDataType.VarCharMax:
                    return "varchar(max)";
                case SqlDataType.VarBinaryMax:
                    return "varbinary(max)";
                case SqlDataType.Variant:
                    return "sql_variant";
                default:
                    return Name;
            }
        }

        /// <summary>
        /// The type of a catalog column (sys.types name, sys.columns max_length in bytes, precision,
        /// scale); n-types count characters, and -1 means max.
        /// </summary>
        internal static DataType FromCatalog(string typeName, int maxLength, int precision, int scale)
        {
            SqlDataType sqlDataType;
            if (!Enum.TryParse(typeName, true, out sqlDataType))
            {
                sqlDataType = SqlDataType.None;
            }
            DataType dataType = new DataType(sqlDataType);
            switch (sqlDataType)
            {
                case SqlDataType.NChar:
                case SqlDataType.NVarChar:
                    dataType.MaximumLength = maxLength < 0 ? -1 : maxLength / 2;
                    break;
                case SqlDataType.Char:
                case SqlDataType.VarChar:
                case SqlDataType.Binary:
                case SqlDataType.VarBinary:
                    dataType.MaximumLength = maxLength;
                    break;
                case SqlDataType.Decimal:
                case SqlDataType.Numeric:
                    dataType.NumericPrecision = precision;
                    dataType.NumericScale = scale;
                    break;
            }
            return dataType;
        }

        public static DataType BigInt { get { return new DataType(SqlDataType.BigInt); } }
        public static DataType DateTime { get { return new DataType(SqlDataType.DateTime); } }
    }
}
