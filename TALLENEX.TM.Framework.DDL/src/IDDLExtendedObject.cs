/*
 * Extends IDDLObject with a property object, schema types, extended properties, a parent, and a
 * Create overload that also receives the schema type collection.
 */
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    public interface IDDLExtendedObject : IDDLObject
    {
        _object PropertyObject { get; set; }
        SchemaTypeCollection SchemaTypes { get; }
        ExtendedPropertyCollection ExtendedProperties { get; set; }
        void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected);
        IDDLObject Parent { get; }
    }
}
