/*
 * Checks the mapping between attribute data types and SQL Server column types, in both directions,
 * on metadata objects built in memory.
 */
using Microsoft.SqlServer.Management.Smo;
using Xunit;

namespace TALLENEX.TM.Framework.Metadata.Repository.Tests
{
    public class DataTypeMappingTests
    {
        /// <summary>
        /// Properties are read as name, value pairs; e.g. ("length", "50") adds one property,
        /// length = 50.
        /// </summary>
        private static _attribute Attribute(string dataTypeName, params string[] properties)
        {
            var metadataObject = new _object();
            for (int i = 0; i < properties.Length; i += 2)
            {
                metadataObject._object_properties.Add(new _object_property
                {
                    _property = new _property { property_name = properties[i] },
                    property_value = properties[i + 1]
                });
            }
            return new _attribute { _object = metadataObject, _data_type = new _data_type { data_type_name = dataTypeName } };
        }

        [Fact]
        public void ColumnTypesFollowTheAttributeDataTypeAndItsProperties()
        {
            DataType text = _attribute.GetSQLDataType(Attribute("Text", "length", "50"));
            Assert.Equal(SqlDataType.NVarChar, text.SqlDataType);
            Assert.Equal(50, text.MaximumLength);
            // With no length property, Text maps to nvarchar(max).
            Assert.Equal("nvarchar(max)", _attribute.GetSQLDataType(Attribute("Text")).ToString());

            DataType number = _attribute.GetSQLDataType(Attribute("Decimal", "precision", "18"));
            // Precision 18 gives numeric(18, 10); no property here supplies the scale.
            Assert.Equal("numeric(18, 10)", number.ToString());

            // Read back, a column type names the attribute data type it came from.
            Assert.Equal("Text", _data_type.GetDataTypeName(text.SqlDataType));
            Assert.Equal("Decimal", _data_type.GetDataTypeName(number.SqlDataType));
            // An Entity attribute maps to a column type that reads back as Number, not Entity.
            Assert.Equal("Number", _data_type.GetDataTypeName(_attribute.GetSQLDataType(Attribute("Entity")).SqlDataType));

            // An unknown data type name throws NotSupportedException.
            Assert.Throws<System.NotSupportedException>(() => _attribute.GetSQLDataType(Attribute("Colour")));
        }
    }
}
