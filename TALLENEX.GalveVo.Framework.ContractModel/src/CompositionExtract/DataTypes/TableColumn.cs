/*
 * Describes one column of a tabular extract for data contract and XML serialization, and converts
 * between ADO.NET column types and short wire type names such as "int" or "datetime". The static
 * constructor builds two lookups once: toWireMappings keyed by CLR type and fromWireMappings keyed
 * by name, ignoring case. The static Create overloads read a DataColumn or a reader field and
 * store its wire name. The instance Create turns the stored name back into a DataColumn that
 * carries the meta-* values as extended properties. TableRow uses fromWireMappings to parse cell
 * values by each column's Type.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    public class TableColumn
    {
        /// <summary>
        /// Typed delegates let each mapping's lambdas work on T directly; the boxing and unboxing
        /// happen only in the TypeMapping&lt;T&gt; overrides.
        /// </summary>
        internal delegate string ToWireConvertor<T>(T value);

        internal delegate T FromWireConvertor<T>(string value);

        /// <summary>
        /// Non-generic base so that mappings for different T can share one array and one dictionary
        /// value type.
        /// </summary>
        internal abstract class TypeMapping
        {
            /// <summary>
            /// When true, the entry still serves writes but is skipped when fromWireMappings is
            /// built, so its name reads back only through a non-alias entry with that name, or not
            /// at all.
            /// </summary>
            public bool alias;
            /// <summary>
            /// Wire name, compared case-insensitively on read, so "DateTime" finds the "datetime"
            /// entry.
            /// </summary>
            public string name;

            public abstract Type type { get; }
            public abstract string ConvertToWire(object value);
            public abstract object ConvertFromWire(string value);
        }

        internal class TypeMapping<T> : TypeMapping
        {
            public ToWireConvertor<T> toWire;
            public FromWireConvertor<T> fromWire;

            public override Type type
            {
                get { return typeof (T); }
            }

            /// <summary>
            /// Unboxes value to T, so a value of any other runtime type throws
            /// InvalidCastException; for example, a boxed int given to the long mapping fails.
            /// </summary>
            public override string ConvertToWire(object value)
            {
                return toWire((T) value);
            }

            public override object ConvertFromWire(string value)
            {
                return fromWire(value);
            }
        }

        /// <summary>
        /// Keyed by exact CLR type. A type not in the table, such as Guid, has no entry, and
        /// lookups for it throw KeyNotFoundException.
        /// </summary>
        internal static IDictionary<Type, TypeMapping> toWireMappings;
        internal static IDictionary<string, TypeMapping> fromWireMappings;

        static TableColumn()
        {
            // ToDictionary throws on a repeated type, which would fail this static constructor and
            // make every later use of TableColumn throw TypeInitializationException.
            toWireMappings = (new TypeMapping[]
                                  {
                                      new TypeMapping<string>
                                          {
                                              // Each entry pairs a name with a write and a read
                                              // conversion. datetime writes with a fixed pattern
                                              // that drops fractions of a second and any offset,
                                              // so 12:30:45.678 becomes ...T12:30:45. decimal and
                                              // float use the invariant culture, so 1.5 is written
                                              // as "1.5" whatever the thread culture. bool writes
                                              // "True" or "False", which bool.Parse accepts in any
                                              // case.
                                              name = "string",
                                              toWire = o => o.ToString(),
                                              fromWire =
                                                  o => o.ToString()
                                          },
                                      new TypeMapping<bool>
                                          {
                                              name = "bool",
                                              toWire = o => o.ToString(),
                                              fromWire =
                                                  o => bool.Parse(o)
                                          },
                                      new TypeMapping<short>
                                          {
                                              name = "short",
                                              toWire = o => o.ToString(),
                                              fromWire =
                                                  o => short.Parse(o)
                                          },
                                      new TypeMapping<int>
                                          {
                                              name = "int",
                                              toWire = o => o.ToString(),
                                              fromWire =
                                                  o => int.Parse(o)
                                          },
                                      new TypeMapping<long>
                                          {
                                              name = "long",
                                              toWire = o => o.ToString(),
                                              fromWire
                                                  = o => long.Parse(o)
                                          },
                                      new TypeMapping<DateTime>
                                          {
                                              name = "datetime",
                                              toWire = o => o.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                                              fromWire
                                                  = o => DateTime.Parse(o, CultureInfo.InvariantCulture)
                                          },
                                      new TypeMapping<decimal>
                                          {
                                              name = "decimal",
                                              toWire = o => o.ToString(CultureInfo.InvariantCulture),
                                              fromWire
                                                  = o => decimal.Parse(o, CultureInfo.InvariantCulture)
                                          },
                                      new TypeMapping<float>
                                          {
                                              name = "float",
                                              toWire = o => o.ToString(CultureInfo.InvariantCulture),
                                              fromWire
                                                  = o => float.Parse(o, CultureInfo.InvariantCulture)
                                          },
                                  }).ToDictionary<TypeMapping, Type>(o => o.type);
            // Built from the same entries as toWireMappings, so both lookups agree on names. A
            // repeated name among non-alias entries would also throw here.
            fromWireMappings = (toWireMappings.Values.Where(a => !a.alias)).ToDictionary(o => o.name,
                                                                                         StringComparer.
                                                                                             InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Name, Type and Length are required in the data contract. The XML attribute names of the
        /// meta-* properties match the ExtendedProperties keys that Create() writes.
        /// </summary>
        [DataMember(IsRequired = true)]
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "type")]
        [DataMember(IsRequired = true)]
        public string Type { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute(AttributeName = "length")]
        public long Length { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute(AttributeName = "meta-attribute-name")]
        public string MetaAttributeName { get; set; }

        [XmlAttribute(AttributeName = "meta-data-type")]
        [DataMember(IsRequired = false)]
        public string MetaDataType { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute(AttributeName = "meta-length")]
        public long MetaLength { get; set; }

        [XmlAttribute(AttributeName = "meta-scale")]
        [DataMember(IsRequired = false)]
        public long MetaScale { get; set; }


        [XmlAttribute(AttributeName = "meta-precision")]
        [DataMember(IsRequired = false)]
        public long MetaPrecision { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute(AttributeName = "meta-format")]
        public string MetaFormat { get; set; }

        /// <summary>
        /// Maps the column's DataType to its wire name and copies MaxLength, which DataColumn
        /// leaves at -1 when no limit is set. Any failure, such as an unmapped DataType, is
        /// rethrown with the column name and the original as inner exception.
        /// </summary>
        public static TableColumn Create(DataColumn fromColumn)
        {
            try
            {
                return new TableColumn
                           {
                               Name = fromColumn.ColumnName,
                               Type = toWireMappings[fromColumn.DataType].name,
                               Length = fromColumn.MaxLength
                           };
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Cannot construct column {0}", fromColumn.ColumnName),
                                    exception);
            }
        }

        /// <summary>
        /// Works like the DataColumn overload but reads the name and type of one field of a data
        /// record. Length stays 0, and the wrapping message carries the ordinal rather than the
        /// name.
        /// </summary>
        public static TableColumn Create(IDataRecord reader, int ordinal)
        {
            try
            {
                return new TableColumn
                           {
                               Name = reader.GetName(ordinal),
                               Type = toWireMappings[reader.GetFieldType(ordinal)].name
                           };
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Cannot construct column {0}", ordinal),
                                    exception);
            }
        }


        /// <summary>
        /// Reverses the mapping: Type "int" gives an Int32 column. An unknown Type name throws
        /// KeyNotFoundException without wrapping. Length is not applied. The six meta values go
        /// into ExtendedProperties, with unset strings stored as null and unset numbers as 0.
        /// </summary>
        public DataColumn Create()
        {
            return new DataColumn(Name, fromWireMappings[Type].type)
                       {
                           ExtendedProperties =
                               {
                                   {
                                       "meta-attribute-name", MetaAttributeName
                                   },
                                   {
                                       "meta-data-type", MetaDataType
                                   },
                                   {
                                       "meta-length", MetaLength
                                   },
                                   {
                                       "meta-scale", MetaScale
                                   },
                                   {
                                       "meta-precision", MetaPrecision
                                   },
                                   {
                                       "meta-format", MetaFormat
                                   },
                               }
                       };
        }
    }
}
