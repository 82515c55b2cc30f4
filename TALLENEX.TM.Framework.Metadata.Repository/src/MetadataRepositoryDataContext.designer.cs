#pragma warning disable 1591

namespace TALLENEX.TM.Framework.Metadata.Repository
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Reflection;
	using System.Linq.Expressions;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="GALVEVO")]
	public class MetadataRepositoryDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    public MetadataRepositoryDataContext() : 
      base(global::TALLENEX.TM.Framework.Metadata.Repository.Properties.Settings.Default.GALVEVOConnectionString2, mappingSource)
    {
    }
    
    public MetadataRepositoryDataContext(string connection) : 
            base(connection, mappingSource)
    {
    }
    
    public MetadataRepositoryDataContext(System.Data.IDbConnection connection) : 
            base(connection, mappingSource)
    {
    }
    
    public MetadataRepositoryDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
            base(connection, mappingSource)
    {
    }
    
    public MetadataRepositoryDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
            base(connection, mappingSource)
    {
    }

    public System.Data.Linq.Table<_schema_type_object_type_property> _schema_type_object_type_properties
    {
      get
      {
        return this.GetTable<_schema_type_object_type_property>();
      }
    }
    
    public System.Data.Linq.Table<_data_class> _data_classes
    {
      get
      {
        return this.GetTable<_data_class>();
      }
    }
    
    public System.Data.Linq.Table<_data_type> _data_types
    {
      get
      {
        return this.GetTable<_data_type>();
      }
    }
    
    public System.Data.Linq.Table<_entity> _entities
    {
      get
      {
        return this.GetTable<_entity>();
      }
    }
    
    public System.Data.Linq.Table<_entity_class> _entity_classes
    {
      get
      {
        return this.GetTable<_entity_class>();
      }
    }
    
    public System.Data.Linq.Table<_identifier> _identifiers
    {
      get
      {
        return this.GetTable<_identifier>();
      }
    }
    
    public System.Data.Linq.Table<_object> _objects
    {
      get
      {
        return this.GetTable<_object>();
      }
    }
    
    public System.Data.Linq.Table<_object_property> _object_properties
    {
      get
      {
        return this.GetTable<_object_property>();
      }
    }
    
    public System.Data.Linq.Table<_object_type> _object_types
    {
      get
      {
        return this.GetTable<_object_type>();
      }
    }
    
    public System.Data.Linq.Table<_property> _properties
    {
      get
      {
        return this.GetTable<_property>();
      }
    }
    
    public System.Data.Linq.Table<_schema> _schemas
    {
      get
      {
        return this.GetTable<_schema>();
      }
    }
    
    public System.Data.Linq.Table<_repository> _repositories
    {
      get
      {
        return this.GetTable<_repository>();
      }
    }
    
    public System.Data.Linq.Table<_schema_type> _schema_types
    {
      get
      {
        return this.GetTable<_schema_type>();
      }
    }
    
    public System.Data.Linq.Table<_schema_schema_type> _schema_schema_types
    {
      get
      {
        return this.GetTable<_schema_schema_type>();
      }
    }
    
    public System.Data.Linq.Table<_attribute> _attributes
    {
      get
      {
        return this.GetTable<_attribute>();
      }
    }
    
    public System.Data.Linq.Table<_relationship> _relationships
    {
      get
      {
        return this.GetTable<_relationship>();
      }
    }
    
    public System.Data.Linq.Table<_lookup_value> _lookup_values
    {
      get
      {
        return this.GetTable<_lookup_value>();
      }
    }
    
    public System.Data.Linq.Table<_lookup_domain> _lookup_domains
    {
      get
      {
        return this.GetTable<_lookup_domain>();
      }
    }

    public System.Data.Linq.Table<_attribute_lookup> _attribute_lookups
    {
      get
      {
        return this.GetTable<_attribute_lookup>();
      }
    }
    
    public System.Data.Linq.Table<_attribute_group> _attribute_groups
    {
      get
      {
        return this.GetTable<_attribute_group>();
      }
    }
    
    [global::System.Data.Linq.Mapping.FunctionAttribute(Name="mdm.get_next_identifier")]
    public int GetNextIdentifier([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="VarChar(256)")] string object_type_name, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="BigInt")] ref System.Nullable<long> next_identifier, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="BigInt")] System.Nullable<long> increment)
    {
      IExecuteResult result = base.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), object_type_name, next_identifier, increment);
      next_identifier = ((System.Nullable<long>)(result.GetParameterValue(1)));
      return ((int)(result.ReturnValue));
    }
  }
}
#pragma warning restore 1591
