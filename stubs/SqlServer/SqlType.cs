// Stands in for SQL Server: a T-SQL data type (as declared for variables, parameters and columns), its PostgreSQL counterpart and value conversion.
using System;
using System.Collections.Generic;
using System.Globalization;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    public class SqlType
    {
        /// <summary>Lower-case T-SQL base name: int, nvarchar, datetime, ...</summary>
        public string Name;
        /// <summary>Declared length in characters or bytes; -1 for (max); 0 when none was given.</summary>
        public int Length;
        public int Precision;
        public int Scale;

        public SqlType(string name, int length, int precision, int scale)
        {
            this.Name = name;
            this.Length = length;
            this.Precision = precision;
            this.Scale = scale;
        }

        public static SqlType Of(string name)
        {
            return new SqlType(name, 0, 0, 0);
        }

        public override string ToString()
        {
            if (this.Length == -1)
                return this.Name + "(max)";
            if (this.Length > 0)
                return this.Name + "(" + this.Length + ")";
            if (this.Name == "decimal" || this.Name == "numeric")
                return this.Name + "(" + this.Precision + "," + this.Scale + ")";
            return this.Name;
        }

        public bool IsString
        {
            get
            {
                switch (this.Name)
                {
                    case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "xml": case "sysname":
                        return true;
                }
                return false;
            }
        }

        private static readonly HashSet<string> Known = new HashSet<string>
        {
            "bigint", "int", "integer", "smallint", "tinyint", "bit", "decimal", "numeric", "dec", "money", "smallmoney", "float", "real",
            "datetime", "smalldatetime", "datetime2", "date", "time", "datetimeoffset", "char", "varchar", "nchar", "nvarchar", "text",
            "ntext", "xml", "sysname", "uniqueidentifier", "binary", "varbinary", "image", "sql_variant", "timestamp", "rowversion"
        };

        public static bool IsTypeName(string word)
        {
            return Known.Contains(word.ToLowerInvariant());
        }

        /// <summary>Reads a type at tokens[i] (a name, optionally followed by (n), (max) or (p, s)) and moves i past it.</summary>
        public static SqlType Parse(List<Token> tokens, ref int i, int defaultLength)
        {
            Token t = At(tokens, i);
            if (!t.IsName)
                throw new SqlError(102, "Incorrect syntax near '" + t.Text + "'.", 15, 1);
            string name = t.Value.ToLowerInvariant();
            if (name.StartsWith("sys.", StringComparison.Ordinal))
                name = name.Substring(4);
            i++;
            if (At(tokens, i).IsOp(".") && At(tokens, i + 1).IsName)
            {
                name = At(tokens, i + 1).Value.ToLowerInvariant();
                i += 2;
            }
            if (name == "integer")
                name = "int";
            if (name == "dec")
                name = "decimal";
            if (name == "rowversion")
                name = "timestamp";
            if (name == "double" && At(tokens, i).Is("precision"))
            {
                name = "float";
                i++;
            }
            if (!Known.Contains(name))
                throw new SqlError(2715, "Column, parameter, or variable: Cannot find data type " + t.Value + ".");
            SqlType type = new SqlType(name, 0, 0, 0);
            if (At(tokens, i).IsOp("("))
            {
                i++;
                if (At(tokens, i).Is("max"))
                {
                    type.Length = -1;
                    i++;
                }
                else
                {
                    int first = int.Parse(At(tokens, i).Text, CultureInfo.InvariantCulture);
                    i++;
                    if (name == "decimal" || name == "numeric")
                        type.Precision = first;
                    else if (name == "float" || name == "time" || name == "datetime2" || name == "datetimeoffset")
                        type.Precision = first;
                    else
                        type.Length = first;
                    if (At(tokens, i).IsOp(","))
                    {
                        type.Scale = int.Parse(At(tokens, i + 1).Text, CultureInfo.InvariantCulture);
                        i += 2;
                    }
                }
                if (!At(tokens, i).IsOp(")"))
                    throw new SqlError(102, "Incorrect syntax near '" + At(tokens, i).Text + "'.", 15, 1);
                i++;
            }
            else if (type.IsFixedLengthDefault)
            {
                type.Length = defaultLength;
            }
            if ((name == "decimal" || name == "numeric") && type.Precision == 0)
                type.Precision = 18;
            return type;
        }

        private static readonly Token EndToken = new Token(TokenKind.End, string.Empty, string.Empty);

        private static Token At(List<Token> tokens, int i)
        {
            return i < tokens.Count ? tokens[i] : EndToken;
        }

        private bool IsFixedLengthDefault
        {
            get { return this.Name == "char" || this.Name == "varchar" || this.Name == "nchar" || this.Name == "nvarchar" || this.Name == "binary" || this.Name == "varbinary"; }
        }

        /// <summary>The PostgreSQL type that holds this type's values.</summary>
        public string PgType
        {
            get
            {
                switch (this.Name)
                {
                    case "bigint": return "bigint";
                    case "int": return "integer";
                    case "smallint": case "tinyint": return "smallint";
                    case "bit": return "boolean";
                    case "decimal": case "numeric": return "numeric(" + this.Precision + "," + this.Scale + ")";
                    case "money": return "numeric(19,4)";
                    case "smallmoney": return "numeric(10,4)";
                    case "float": return this.Precision > 0 && this.Precision <= 24 ? "real" : "double precision";
                    case "real": return "real";
                    case "datetime": return "timestamp(3)";
                    case "smalldatetime": return "timestamp(0)";
                    case "datetime2": return "timestamp";
                    case "date": return "date";
                    case "time": return "time";
                    case "datetimeoffset": return "timestamptz";
                    case "char": case "nchar": return this.Length > 0 ? "char(" + this.Length + ")" : "text";
                    case "varchar": case "nvarchar": return this.Length > 0 ? "varchar(" + this.Length + ")" : "text";
                    case "sysname": return "varchar(128)";
                    case "uniqueidentifier": return "uuid";
                    case "binary": case "varbinary": case "image": case "timestamp": return "bytea";
                    case "sql_variant": return "sql_variant";
                    default: return "text";
                }
            }
        }

        public NpgsqlDbType NpgsqlType
        {
            get
            {
                switch (this.Name)
                {
                    case "bigint": return NpgsqlDbType.Bigint;
                    case "int": return NpgsqlDbType.Integer;
                    case "smallint": case "tinyint": return NpgsqlDbType.Smallint;
                    case "bit": return NpgsqlDbType.Boolean;
                    case "decimal": case "numeric": case "money": case "smallmoney": return NpgsqlDbType.Numeric;
                    case "float": return NpgsqlDbType.Double;
                    case "real": return NpgsqlDbType.Real;
                    case "datetime": case "smalldatetime": case "datetime2": return NpgsqlDbType.Timestamp;
                    case "date": return NpgsqlDbType.Date;
                    case "time": return NpgsqlDbType.Time;
                    case "datetimeoffset": return NpgsqlDbType.TimestampTz;
                    case "uniqueidentifier": return NpgsqlDbType.Uuid;
                    case "binary": case "varbinary": case "image": case "timestamp": return NpgsqlDbType.Bytea;
                    default: return NpgsqlDbType.Unknown;
                }
            }
        }

        /// <summary>Converts a value to this type the way an assignment to a T-SQL variable does; null stays DBNull.</summary>
        public object Coerce(object value)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            try
            {
                switch (this.Name)
                {
                    // For bigint, int, smallint and tinyint, a value with a fraction is rounded to
                    // the nearest whole number here (Convert rounds ties to even), and a string
                    // such as '2.7' gets through via decimal. SQL Server truncates 2.7 to 2 and
                    // rejects the string '2.7' for an integer type with a conversion error.
                    case "bigint": return Convert.ToInt64(Numeric(value), CultureInfo.InvariantCulture);
                    case "int": return Convert.ToInt32(Numeric(value), CultureInfo.InvariantCulture);
                    case "smallint": return Convert.ToInt16(Numeric(value), CultureInfo.InvariantCulture);
                    case "tinyint": return Convert.ToByte(Numeric(value), CultureInfo.InvariantCulture);
                    case "bit":
                        if (value is string)
                        {
                            string s = ((string)value).Trim();
                            // Only '1' and 'true' give true, and any other string, such as '2' or
                            // 'abc', gives false. SQL Server turns any nonzero numeric string into
                            // 1 and rejects text that is neither a number nor true or false.
                            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                        }
                        return Convert.ToDecimal(value is bool ? ((bool)value ? 1 : 0) : value, CultureInfo.InvariantCulture) != 0;
                    case "decimal": case "numeric": case "money": case "smallmoney":
                        // The value is rounded to the scale, but its precision is never checked.
                        // So 12345 assigned to decimal(5,2) comes back as 12345 here, where SQL
                        // Server raises arithmetic overflow 8115.
                        return Math.Round(Convert.ToDecimal(Numeric(value), CultureInfo.InvariantCulture), this.Name == "decimal" || this.Name == "numeric" ? this.Scale : 4, MidpointRounding.AwayFromZero);
                    case "float": return Convert.ToDouble(Numeric(value), CultureInfo.InvariantCulture);
                    case "real": return Convert.ToSingle(Numeric(value), CultureInfo.InvariantCulture);
                    case "datetime": case "smalldatetime": case "datetime2": case "date":
                        if (value is DateTimeOffset)
                            return ((DateTimeOffset)value).DateTime;
                        DateTime d = value is string ? ParseDate((string)value) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                        // The value keeps its full .NET precision. SQL Server rounds datetime to
                        // steps of 1/300 second and smalldatetime to the minute on assignment.
                        return this.Name == "date" ? d.Date : d;
                    case "time": return value is TimeSpan ? value : (object)(value is DateTime ? ((DateTime)value).TimeOfDay : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture));
                    // A DateTime of unspecified or local kind, which includes every converted
                    // string, gets the machine's local offset. SQL Server gives +00:00 when it
                    // converts a datetime or string without an offset to datetimeoffset.
                    case "datetimeoffset": return value is DateTimeOffset ? value : (object)new DateTimeOffset(Convert.ToDateTime(value, CultureInfo.InvariantCulture));
                    case "uniqueidentifier": return value is Guid ? value : (object)new Guid(value.ToString());
                    case "binary": case "varbinary": case "image": case "timestamp":
                        if (value is byte[])
                            return value;
                        if (value is string)
                            return System.Text.Encoding.Unicode.GetBytes((string)value);
                        return value;
                    case "sql_variant": return value;
                    default:
                        string text = value is bool ? ((bool)value ? "1" : "0")
                            : value is DateTime ? ((DateTime)value).ToString("MMM d yyyy h:mmtt", CultureInfo.InvariantCulture)
                            : Convert.ToString(value, CultureInfo.InvariantCulture);
                        // Text longer than the declared length is cut, but char(n) and nchar(n)
                        // values shorter than n are not padded with trailing spaces as SQL Server
                        // pads them.
                        if (this.Length > 0 && text.Length > this.Length)
                            text = text.Substring(0, this.Length);
                        return text;
                }
            }
            catch (FormatException)
            {
                throw new SqlError(245, "Conversion failed when converting the value '" + value + "' to data type " + this.Name + ".");
            }
            catch (InvalidCastException)
            {
                throw new SqlError(245, "Conversion failed when converting the value '" + value + "' to data type " + this.Name + ".");
            }
            catch (OverflowException)
            {
                throw new SqlError(8115, "Arithmetic overflow error converting expression to data type " + this.Name + ".");
            }
        }

        private static object Numeric(object value)
        {
            if (value is bool)
                return (bool)value ? 1 : 0;
            if (value is string)
                return decimal.Parse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            return value;
        }

        private static DateTime ParseDate(string s)
        {
            s = s.Trim();
            string[] formats = { "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyyMMdd HH:mm:ss:fff", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd" };
            DateTime d;
            if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>A sql_variant value as PostgreSQL keeps it (PgSetup): a string's text, or chr(1) base type chr(1) text.</summary>
        public static object FromVariant(string stored)
        {
            if (stored.Length == 0 || stored[0] != '\u0001')
                return stored;
            int mark = stored.IndexOf('\u0001', 1);
            string name = stored.Substring(1, mark - 1);
            string text = stored.Substring(mark + 1);
            if (name == "decimal")
                return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Of(name).Coerce(text);
        }

        /// <summary>The T-SQL type a .NET value read from PostgreSQL stands for, used when such a value fills an undeclared slot.</summary>
        public static SqlType ForValue(object value)
        {
            if (value is long) return Of("bigint");
            if (value is int) return Of("int");
            if (value is short || value is byte) return Of("smallint");
            if (value is bool) return Of("bit");
            if (value is decimal) return new SqlType("decimal", 0, 38, Math.Min(38, (decimal.GetBits((decimal)value)[3] >> 16) & 0xFF));
            if (value is double) return Of("float");
            if (value is float) return Of("real");
            if (value is DateTime) return Of("datetime");
            if (value is TimeSpan) return Of("time");
            if (value is Guid) return Of("uniqueidentifier");
            if (value is byte[]) return new SqlType("varbinary", -1, 0, 0);
            return new SqlType("nvarchar", -1, 0, 0);
        }
    }
}
