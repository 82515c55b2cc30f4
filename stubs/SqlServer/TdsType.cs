// Stands in for SQL Server: the TDS data types (TYPE_INFO and values) that SqlClient sends as RPC parameters and reads
// back in result sets and output parameters.
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    public class TdsType
    {
        public const byte NullType = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, Int8 = 0x7F, Flt4 = 0x3B, Flt8 = 0x3E;
        public const byte Money = 0x3C, SmallMoney = 0x7A, DateTime = 0x3D, SmallDateTime = 0x3A;
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, Guid = 0x24, DecimalN = 0x6A, NumericN = 0x6C;
        public const byte DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B;
        public const byte BigVarBinary = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF;
        public const byte Text = 0x23, NText = 0x63, Image = 0x22, Xml = 0xF1, SsVariant = 0x62;

        /// <summary>SQL_Latin1_General_CP1_CI_AS</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static readonly System.DateTime Base1900 = new System.DateTime(1900, 1, 1);
        private static readonly Encoding Ansi = GetAnsi();

        public byte Type;
        public int MaxLength;
        public byte Precision;
        public byte Scale;

        public TdsType(byte type, int maxLength, byte precision, byte scale)
        {
            this.Type = type;
            this.MaxLength = maxLength;
            this.Precision = precision;
            this.Scale = scale;
        }

        private static Encoding GetAnsi()
        {
            try
            {
                return Encoding.GetEncoding(1252);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591);
            }
        }

        public bool IsPlp
        {
            get { return this.Type == Xml || (this.MaxLength == 0xFFFF && (this.Type == NVarChar || this.Type == BigVarChar || this.Type == BigVarBinary)); }
        }

        /// <summary>The T-SQL type this TDS type carries.</summary>
        public SqlType SqlType
        {
            get
            {
                switch (this.Type)
                {
                    case Int1: return SqlType.Of("tinyint");
                    case Int2: return SqlType.Of("smallint");
                    case Int4: return SqlType.Of("int");
                    case Int8: return SqlType.Of("bigint");
                    case IntN: return SqlType.Of(this.MaxLength == 8 ? "bigint" : this.MaxLength == 4 ? "int" : this.MaxLength == 2 ? "smallint" : "tinyint");
                    case Bit: case BitN: return SqlType.Of("bit");
                    case Flt4: return SqlType.Of("real");
                    case Flt8: return SqlType.Of("float");
                    case FltN: return SqlType.Of(this.MaxLength == 4 ? "real" : "float");
                    case Money: case SmallMoney: case MoneyN: return SqlType.Of("money");
                    case DateTime: case SmallDateTime: case DateTimeN: return SqlType.Of("datetime");
                    case DateN: return SqlType.Of("date");
                    case TimeN: return SqlType.Of("time");
                    case DateTime2N: return SqlType.Of("datetime2");
                    case DateTimeOffsetN: return SqlType.Of("datetimeoffset");
                    case Guid: return SqlType.Of("uniqueidentifier");
                    case DecimalN: case NumericN: return new SqlType("decimal", 0, this.Precision, this.Scale);
                    case NVarChar: case NChar: return new SqlType("nvarchar", this.MaxLength == 0xFFFF ? -1 : this.MaxLength / 2, 0, 0);
                    case BigVarChar: case BigChar: return new SqlType("varchar", this.MaxLength == 0xFFFF ? -1 : this.MaxLength, 0, 0);
                    case Text: return SqlType.Of("text");
                    case NText: return SqlType.Of("ntext");
                    case Xml: return SqlType.Of("xml");
                    case BigVarBinary: case BigBinary: return new SqlType("varbinary", this.MaxLength == 0xFFFF ? -1 : this.MaxLength, 0, 0);
                    case Image: return SqlType.Of("image");
                    default: return new SqlType("nvarchar", -1, 0, 0);
                }
            }
        }

        /// <summary>The nullable form of a fixed-length type (output values may be NULL).</summary>
        public TdsType Nullable()
        {
            switch (this.Type)
            {
                case Int1: return new TdsType(IntN, 1, 0, 0);
                case Int2: return new TdsType(IntN, 2, 0, 0);
                case Int4: return new TdsType(IntN, 4, 0, 0);
                case Int8: return new TdsType(IntN, 8, 0, 0);
                case Bit: return new TdsType(BitN, 1, 0, 0);
                case Flt4: return new TdsType(FltN, 4, 0, 0);
                case Flt8: return new TdsType(FltN, 8, 0, 0);
                case Money: return new TdsType(MoneyN, 8, 0, 0);
                case SmallMoney: return new TdsType(MoneyN, 4, 0, 0);
                case DateTime: return new TdsType(DateTimeN, 8, 0, 0);
                case SmallDateTime: return new TdsType(DateTimeN, 4, 0, 0);
                case Text: case NText: case NullType: return new TdsType(NVarChar, 0xFFFF, 0, 0);
                case Image: return new TdsType(BigVarBinary, 0xFFFF, 0, 0);
                default: return this;
            }
        }

        /// <summary>The TDS type for a declared T-SQL type (output parameters of sp_executesql come back in it).</summary>
        public static TdsType For(SqlType t)
        {
            switch (t.Name)
            {
                case "bigint": return new TdsType(IntN, 8, 0, 0);
                case "int": return new TdsType(IntN, 4, 0, 0);
                case "smallint": case "int2": return new TdsType(IntN, 2, 0, 0);
                case "tinyint": return new TdsType(IntN, 1, 0, 0);
                case "bit": return new TdsType(BitN, 1, 0, 0);
                case "decimal": case "numeric": return new TdsType(DecimalN, 17, (byte)t.Precision, (byte)t.Scale);
                case "money": case "smallmoney": return new TdsType(MoneyN, 8, 0, 0);
                case "float": return new TdsType(FltN, 8, 0, 0);
                case "real": return new TdsType(FltN, 4, 0, 0);
                case "datetime": case "smalldatetime": return new TdsType(DateTimeN, 8, 0, 0);
                case "datetime2": return new TdsType(DateTime2N, 8, 0, 7);
                case "date": return new TdsType(DateN, 3, 0, 0);
                case "time": return new TdsType(TimeN, 5, 0, 7);
                case "datetimeoffset": return new TdsType(DateTimeOffsetN, 10, 0, 7);
                case "uniqueidentifier": return new TdsType(Guid, 16, 0, 0);
                case "binary": case "varbinary": case "image": case "timestamp":
                    return new TdsType(BigVarBinary, t.Length > 0 && t.Length <= 8000 ? t.Length : 0xFFFF, 0, 0);
                default:
                    return new TdsType(NVarChar, t.Length > 0 && t.Length <= 4000 ? t.Length * 2 : 0xFFFF, 0, 0);
            }
        }

        /// <summary>The TDS type for a result column, from the PostgreSQL type name Npgsql reports (e.g. "numeric(10,2)").</summary>
        public static TdsType ForColumn(string pgType, Type clrType, System.Collections.Generic.List<object[]> rows, int ordinal)
        {
            string name = pgType;
            int length = 0, scale = -1;
            int open = pgType.IndexOf('(');
            if (open > 0)
            {
                int closeAt = pgType.IndexOf(')');
                name = (pgType.Substring(0, open) + pgType.Substring(closeAt + 1)).Trim();
                string[] args = pgType.Substring(open + 1, pgType.IndexOf(')') - open - 1).Split(',');
                length = int.Parse(args[0], CultureInfo.InvariantCulture);
                if (args.Length > 1)
                    scale = int.Parse(args[1], CultureInfo.InvariantCulture);
            }
            switch (name)
            {
                case "smallint": case "int2": return new TdsType(IntN, 2, 0, 0);
                case "integer": case "int4": return new TdsType(IntN, 4, 0, 0);
                case "bigint": case "int8": case "oid": return new TdsType(IntN, 8, 0, 0);
                case "boolean": case "bool": return new TdsType(BitN, 1, 0, 0);
                case "real": case "float4": return new TdsType(FltN, 4, 0, 0);
                case "double precision": case "float8": return new TdsType(FltN, 8, 0, 0);
                case "numeric":
                    if (scale < 0)
                    {
                        // Unconstrained numeric: the largest scale among the values.
                        scale = 0;
                        foreach (object[] row in rows)
                        {
                            if (row[ordinal] is decimal)
                                scale = Math.Max(scale, (decimal.GetBits((decimal)row[ordinal])[3] >> 16) & 0xFF);
                        }
                        return new TdsType(DecimalN, 17, 38, (byte)Math.Min(scale, 28));
                    }
                    return new TdsType(DecimalN, 17, (byte)Math.Min(length, 38), (byte)scale);
                case "timestamp": case "timestamp without time zone": return new TdsType(DateTimeN, 8, 0, 0);
                case "timestamptz": case "timestamp with time zone": return new TdsType(DateTimeOffsetN, 10, 0, 7);
                case "date": return new TdsType(DateN, 3, 0, 0);
                case "time": case "time without time zone": return new TdsType(TimeN, 5, 0, 7);
                case "uuid": return new TdsType(Guid, 16, 0, 0);
                case "bytea": return new TdsType(BigVarBinary, 0xFFFF, 0, 0);
                case "sql_variant": case "public.sql_variant": return new TdsType(SsVariant, 8009, 0, 0);
                case "character varying":
                case "varchar":
                case "character":
                case "bpchar":
                    if (length > 0 && length <= 4000)
                        return new TdsType(NVarChar, length * 2, 0, 0);
                    break;
            }
            return new TdsType(NVarChar, 0xFFFF, 0, 0);
        }

        // ------------------------------------------------------------------ reading (RPC parameters)

        public static TdsType ReadInfo(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case NullType: return new TdsType(type, 0, 0, 0);
                case Int1: case Bit: return new TdsType(type, 1, 0, 0);
                case Int2: return new TdsType(type, 2, 0, 0);
                case Int4: case Flt4: case SmallMoney: case SmallDateTime: return new TdsType(type, 4, 0, 0);
                case Int8: case Flt8: case Money: case DateTime: return new TdsType(type, 8, 0, 0);
                case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case Guid:
                    return new TdsType(type, r.ReadByte(), 0, 0);
                case DecimalN: case NumericN:
                {
                    int len = r.ReadByte();
                    byte precision = r.ReadByte();
                    return new TdsType(type, len, precision, r.ReadByte());
                }
                case DateN: return new TdsType(type, 3, 0, 0);
                case TimeN: case DateTime2N: case DateTimeOffsetN: return new TdsType(type, 0, 0, r.ReadByte());
                case BigVarBinary: case BigBinary: return new TdsType(type, r.ReadUInt16(), 0, 0);
                case BigVarChar: case BigChar: case NVarChar: case NChar:
                {
                    int len = r.ReadUInt16();
                    // The collation bytes are skipped, and varchar, char and text values are later
                    // decoded with code page 1252 (or ISO-8859-1 if 1252 cannot be loaded)
                    // whatever collation the client sent. SQL Server instead converts those bytes
                    // by the collation given in the TYPE_INFO.
                    r.ReadBytes(5);
                    return new TdsType(type, len, 0, 0);
                }
                case Text: case NText:
                {
                    int len = r.ReadInt32();
                    r.ReadBytes(5);
                    return new TdsType(type, len, 0, 0);
                }
                case Image: return new TdsType(type, r.ReadInt32(), 0, 0);
                case Xml:
                    if (r.ReadByte() != 0)
                    {
                        r.ReadBytes(r.ReadByte() * 2);
                        r.ReadBytes(r.ReadByte() * 2);
                        r.ReadBytes(r.ReadUInt16() * 2);
                    }
                    return new TdsType(type, 0xFFFF, 0, 0);
            }
            // sql_variant parameters (0x62) and any type not listed above are rejected here with
            // error 8009. SQL Server accepts sql_variant as an RPC parameter type.
            throw new SqlError(8009, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x" + type.ToString("X2") + " is not supported by the SQL Server stand-in.");
        }

        public object ReadValue(BinaryReader r)
        {
            byte[] data;
            switch (this.Type)
            {
                case NullType: return DBNull.Value;
                case Int1: case Bit: case Int2: case Int4: case Int8: case Flt4: case Flt8: case Money: case SmallMoney: case DateTime: case SmallDateTime:
                    return this.Decode(r.ReadBytes(this.MaxLength));
                case BigVarBinary: case BigBinary: case BigVarChar: case BigChar: case NVarChar: case NChar: case Xml:
                    if (this.IsPlp)
                        data = ReadPlp(r);
                    else
                    {
                        int len = r.ReadUInt16();
                        data = len == 0xFFFF ? null : r.ReadBytes(len);
                    }
                    break;
                case Text: case NText: case Image:
                {
                    int len = r.ReadInt32();
                    data = len == -1 ? null : r.ReadBytes(len);
                    break;
                }
                default:
                {
                    int len = r.ReadByte();
                    data = len == 0 ? null : r.ReadBytes(len);
                    break;
                }
            }
            return data == null ? DBNull.Value : this.Decode(data);
        }

        private static byte[] ReadPlp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue)
                return null;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int chunk = r.ReadInt32();
                if (chunk == 0)
                    break;
                byte[] b = r.ReadBytes(chunk);
                ms.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }

        private object Decode(byte[] d)
        {
            switch (this.Type)
            {
                case Int1: case Int2: case Int4: case Int8: case IntN:
                    switch (d.Length)
                    {
                        case 1: return d[0];
                        case 2: return BitConverter.ToInt16(d, 0);
                        case 4: return BitConverter.ToInt32(d, 0);
                        default: return BitConverter.ToInt64(d, 0);
                    }
                case Bit: case BitN: return d[0] != 0;
                case Flt4: case Flt8: case FltN: return d.Length == 4 ? (double)BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
                case Money: case SmallMoney: case MoneyN:
                    if (d.Length == 4)
                        return BitConverter.ToInt32(d, 0) / 10000m;
                    return (((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4)) / 10000m;
                case DateTime: case SmallDateTime: case DateTimeN:
                    if (d.Length == 4)
                        return Base1900.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                    return Base1900.AddDays(BitConverter.ToInt32(d, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * 10000000.0 / 300));
                case Guid: return new System.Guid(d);
                case DecimalN: case NumericN:
                {
                    byte[] magnitude = new byte[d.Length];
                    Array.Copy(d, 1, magnitude, 0, d.Length - 1);
                    BigInteger value = new BigInteger(magnitude);
                    if (d[0] == 0)
                        value = -value;
                    return (decimal)value / (decimal)BigInteger.Pow(10, this.Scale);
                }
                case DateN: return new System.DateTime(1, 1, 1).AddDays(d[0] | d[1] << 8 | d[2] << 16);
                case TimeN: return TimeSpan.FromTicks(TimeUnits(d, 0, d.Length));
                case DateTime2N:
                {
                    int t = d.Length - 3;
                    return new System.DateTime(1, 1, 1).AddDays(d[t] | d[t + 1] << 8 | d[t + 2] << 16).AddTicks(TimeUnits(d, 0, t));
                }
                case DateTimeOffsetN:
                {
                    int t = d.Length - 5;
                    System.DateTime utc = new System.DateTime(1, 1, 1).AddDays(d[t] | d[t + 1] << 8 | d[t + 2] << 16).AddTicks(TimeUnits(d, 0, t));
                    TimeSpan offset = TimeSpan.FromMinutes(BitConverter.ToInt16(d, t + 3));
                    return new DateTimeOffset(utc + offset, offset);
                }
                case NVarChar: case NChar: case NText: case Xml:
                {
                    string s = Encoding.Unicode.GetString(d);
                    // A leading U+FEFF is dropped from nvarchar, nchar and ntext values as well as
                    // xml. SQL Server keeps that character as part of an nvarchar string.
                    return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
                }
                case BigVarChar: case BigChar: case Text: return Ansi.GetString(d);
                default: return d;
            }
        }

        private long TimeUnits(byte[] d, int start, int length)
        {
            long units = 0;
            for (int i = length - 1; i >= 0; i--)
                units = (units << 8) | d[start + i];
            for (int s = this.Scale; s < 7; s++)
                units *= 10;
            return units;
        }

        // ------------------------------------------------------------------ writing

        public void WriteInfo(BinaryWriter w)
        {
            w.Write(this.Type);
            switch (this.Type)
            {
                case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case Guid:
                    w.Write((byte)this.MaxLength);
                    break;
                case DecimalN: case NumericN:
                    w.Write((byte)17);
                    w.Write(this.Precision);
                    w.Write(this.Scale);
                    break;
                case TimeN: case DateTime2N: case DateTimeOffsetN:
                    w.Write(this.Scale);
                    break;
                case BigVarBinary: case BigBinary:
                    w.Write((ushort)this.MaxLength);
                    break;
                case BigVarChar: case BigChar: case NVarChar: case NChar:
                    w.Write((ushort)this.MaxLength);
                    // Every character column and output parameter is described with this one fixed
                    // collation. SQL Server sends the actual collation of the column or parameter.
                    w.Write(Collation);
                    break;
                case Xml:
                    w.Write((byte)0);
                    break;
                case SsVariant:
                    w.Write(this.MaxLength);
                    break;
            }
        }

        public void WriteValue(BinaryWriter w, object value)
        {
            bool isNull = value == null || value is DBNull;
            switch (this.Type)
            {
                case IntN:
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    w.Write((byte)this.MaxLength);
                    switch (this.MaxLength)
                    {
                        case 1: w.Write(Convert.ToByte(value, CultureInfo.InvariantCulture)); break;
                        case 2: w.Write(Convert.ToInt16(value, CultureInfo.InvariantCulture)); break;
                        case 4: w.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture)); break;
                        default: w.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                    }
                    return;
                case BitN:
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    w.Write((byte)1);
                    w.Write((byte)(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0));
                    return;
                case FltN:
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    w.Write((byte)this.MaxLength);
                    if (this.MaxLength == 4)
                        w.Write(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                    else
                        w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    return;
                case MoneyN:
                {
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    long units = (long)Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 10000m);
                    w.Write((byte)this.MaxLength);
                    if (this.MaxLength == 4)
                        w.Write((int)units);
                    else
                    {
                        w.Write((int)(units >> 32));
                        w.Write((uint)units);
                    }
                    return;
                }
                case DecimalN:
                case NumericN:
                {
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    decimal d = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), this.Scale, MidpointRounding.AwayFromZero);
                    BigInteger unscaled = BigInteger.Parse(Math.Abs(d).ToString("F" + this.Scale, CultureInfo.InvariantCulture).Replace(".", string.Empty), CultureInfo.InvariantCulture);
                    byte[] magnitude = unscaled.ToByteArray();
                    w.Write((byte)17);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    byte[] padded = new byte[16];
                    Array.Copy(magnitude, padded, Math.Min(16, magnitude.Length));
                    w.Write(padded);
                    return;
                }
                case DateTimeN:
                {
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    System.DateTime dt = ToDateTime(value);
                    if (this.MaxLength == 4)
                    {
                        w.Write((byte)4);
                        w.Write((ushort)(dt.Date - Base1900).TotalDays);
                        w.Write((ushort)Math.Round(dt.TimeOfDay.TotalMinutes));
                        return;
                    }
                    long ticks300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    int days = (int)(dt.Date - Base1900).TotalDays;
                    if (ticks300 >= 300L * 86400)
                    {
                        ticks300 = 0;
                        days++;
                    }
                    w.Write((byte)8);
                    w.Write(days);
                    w.Write((uint)ticks300);
                    return;
                }
                case DateN:
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    w.Write((byte)3);
                    WriteDays(w, ToDateTime(value));
                    return;
                case TimeN:
                case DateTime2N:
                case DateTimeOffsetN:
                {
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    int timeLength = this.Scale <= 2 ? 3 : this.Scale <= 4 ? 4 : 5;
                    long ticks;
                    System.DateTime date = System.DateTime.MinValue;
                    short offset = 0;
                    if (this.Type == TimeN)
                        ticks = value is TimeSpan ? ((TimeSpan)value).Ticks : ToDateTime(value).TimeOfDay.Ticks;
                    else if (this.Type == DateTimeOffsetN)
                    {
                        DateTimeOffset dto = value is DateTimeOffset ? (DateTimeOffset)value : new DateTimeOffset(ToDateTime(value));
                        date = dto.UtcDateTime;
                        ticks = date.TimeOfDay.Ticks;
                        offset = (short)dto.Offset.TotalMinutes;
                    }
                    else
                    {
                        date = ToDateTime(value);
                        ticks = date.TimeOfDay.Ticks;
                    }
                    for (int s = this.Scale; s < 7; s++)
                        ticks /= 10;
                    w.Write((byte)(timeLength + (this.Type == TimeN ? 0 : 3) + (this.Type == DateTimeOffsetN ? 2 : 0)));
                    for (int i = 0; i < timeLength; i++)
                        w.Write((byte)(ticks >> (8 * i)));
                    if (this.Type != TimeN)
                        WriteDays(w, date);
                    if (this.Type == DateTimeOffsetN)
                        w.Write(offset);
                    return;
                }
                case Guid:
                    if (isNull)
                    {
                        w.Write((byte)0);
                        return;
                    }
                    w.Write((byte)16);
                    w.Write((value is System.Guid ? (System.Guid)value : new System.Guid(value.ToString())).ToByteArray());
                    return;
                case SsVariant:
                    if (isNull)
                        w.Write(0);
                    else
                        WriteVariant(w, value);
                    return;
                case BigVarBinary:
                case BigBinary:
                    this.WriteBytes(w, isNull ? null : value is byte[] ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                    return;
                case BigVarChar:
                case BigChar:
                    this.WriteBytes(w, isNull ? null : Ansi.GetBytes(ToText(value)));
                    return;
                default:
                    this.WriteBytes(w, isNull ? null : Encoding.Unicode.GetBytes(ToText(value)));
                    return;
            }
        }

        /// <summary>A sql_variant value: its length, its base type with that type's properties, and the value as that type writes it.</summary>
        private static void WriteVariant(BinaryWriter w, object value)
        {
            TdsType b = value is string ? new TdsType(NVarChar, 8000, 0, 0) : For(SqlType.ForValue(value));
            MemoryStream ms = new MemoryStream();
            b.WriteValue(new BinaryWriter(ms), value);
            byte[] data = ms.ToArray();
            byte type = b.Type;
            byte[] properties = new byte[0];
            // Only decimal, time and nvarchar values get base-type properties here. SQL Server
            // also sends a scale byte for datetime2 and datetimeoffset values, and a two-byte
            // maximum length for varbinary values, inside a sql_variant.
            switch (b.Type)
            {
                case IntN: type = b.MaxLength == 8 ? Int8 : b.MaxLength == 4 ? Int4 : b.MaxLength == 2 ? Int2 : Int1; break;
                case BitN: type = Bit; break;
                case FltN: type = b.MaxLength == 4 ? Flt4 : Flt8; break;
                case DateTimeN: type = DateTime; break;
                case DecimalN: properties = new[] { b.Precision, b.Scale }; break;
                case TimeN: properties = new[] { b.Scale }; break;
                case NVarChar: properties = new byte[] { Collation[0], Collation[1], Collation[2], Collation[3], Collation[4], 0x40, 0x1F }; break;
            }
            // The value's own length ahead of it (two bytes for nvarchar, one for the others) is not sent.
            int skip = b.Type == NVarChar ? 2 : 1;
            w.Write(2 + properties.Length + data.Length - skip);
            w.Write(type);
            w.Write((byte)properties.Length);
            w.Write(properties);
            w.Write(data, skip, data.Length - skip);
        }

        private void WriteBytes(BinaryWriter w, byte[] data)
        {
            if (this.IsPlp)
            {
                if (data == null)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }
                w.Write((ulong)data.Length);
                if (data.Length > 0)
                {
                    w.Write(data.Length);
                    w.Write(data);
                }
                w.Write(0);
                return;
            }
            if (data == null)
            {
                w.Write((ushort)0xFFFF);
                return;
            }
            if (data.Length > this.MaxLength)
                Array.Resize(ref data, this.MaxLength);
            w.Write((ushort)data.Length);
            w.Write(data);
        }

        private static void WriteDays(BinaryWriter w, System.DateTime date)
        {
            int days = (int)(date.Date - new System.DateTime(1, 1, 1)).TotalDays;
            w.Write((byte)days);
            w.Write((byte)(days >> 8));
            w.Write((byte)(days >> 16));
        }

        private static System.DateTime ToDateTime(object value)
        {
            if (value is DateTimeOffset)
                return ((DateTimeOffset)value).DateTime;
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        private static string ToText(object value)
        {
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is byte[])
                return Encoding.Unicode.GetString((byte[])value);
            if (value is System.DateTime)
                return ((System.DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
