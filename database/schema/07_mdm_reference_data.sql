-- Reference rows the metadata layer (parts 037, 039) looks up by name or number: one object type per DDL object
-- class (DDLObject.RepositoryObjectTypeName, the class name), the schema types of SchemaTypeEnum and the data
-- types of DataTypeEnum, each with the enum's number and member name.
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (1, 'Schema')
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (2, 'Entity')
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (3, 'AttributeGroup')
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (4, 'Attribute')
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (5, 'Relationship')
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (6, 'AttributeLookup')
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (7, 'LookupValue')
INSERT INTO mdm.[_object_type] (object_type_id, object_type_name) VALUES (8, 'LookupDomain')
GO
INSERT INTO mdm.[_schema_type] (schema_type_id, schema_type_name) VALUES (1, 'Physical')
INSERT INTO mdm.[_schema_type] (schema_type_id, schema_type_name) VALUES (2, 'Logical')
INSERT INTO mdm.[_schema_type] (schema_type_id, schema_type_name) VALUES (3, 'Source')
INSERT INTO mdm.[_schema_type] (schema_type_id, schema_type_name) VALUES (4, 'Historical')
INSERT INTO mdm.[_schema_type] (schema_type_id, schema_type_name) VALUES (5, 'Staging')
INSERT INTO mdm.[_schema_type] (schema_type_id, schema_type_name) VALUES (6, 'Composition')
GO
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (1, 'Text')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (2, 'Number')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (3, 'Date')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (4, 'Boolean')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (5, 'Stream')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (6, 'Entity')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (7, 'Decimal')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (8, 'GRADE')
INSERT INTO mdm.[_data_type] (data_type_id, data_type_name) VALUES (9, 'RATING')
GO
