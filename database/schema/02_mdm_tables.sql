-- The metadata repository: the tables MetadataRepositoryDataContext (part 039) maps, one per LINQ [Table] class,
-- columns and types as the [Column] attributes give them.
CREATE TABLE mdm.[_repository] (
    repository_id bigint NOT NULL PRIMARY KEY,
    repository_name nvarchar(256) NOT NULL,
    connection_string nvarchar(max) NOT NULL
)
GO
CREATE TABLE mdm.[_schema] (
    schema_id bigint NOT NULL PRIMARY KEY,
    schema_name nvarchar(256) NOT NULL,
    schema_label nvarchar(256) NULL,
    repository_id bigint NOT NULL
)
GO
CREATE TABLE mdm.[_schema_type] (
    schema_type_id bigint NOT NULL PRIMARY KEY,
    schema_type_name nvarchar(256) NOT NULL
)
GO
CREATE TABLE mdm.[_schema_schema_type] (
    schema_schema_type_id bigint NOT NULL PRIMARY KEY,
    schema_id bigint NOT NULL,
    schema_type_id bigint NOT NULL
)
GO
CREATE TABLE mdm.[_object_type] (
    object_type_id bigint NOT NULL PRIMARY KEY,
    object_type_name nvarchar(256) NOT NULL
)
GO
CREATE TABLE mdm.[_data_type] (
    data_type_id bigint NOT NULL PRIMARY KEY,
    data_type_name nvarchar(256) NOT NULL
)
GO
CREATE TABLE mdm.[_property] (
    property_id bigint NOT NULL PRIMARY KEY,
    property_name nvarchar(256) NOT NULL,
    data_type_id bigint NULL
)
GO
CREATE TABLE mdm.[_schema_type_object_type_property] (
    schema_type_object_property_id bigint NOT NULL PRIMARY KEY,
    schema_type_id bigint NOT NULL,
    object_type_id bigint NOT NULL,
    property_id bigint NOT NULL
)
GO
CREATE TABLE mdm.[_object] (
    object_id bigint NOT NULL PRIMARY KEY,
    object_type_id bigint NOT NULL
)
GO
CREATE TABLE mdm.[_object_property] (
    object_property_id bigint NOT NULL PRIMARY KEY,
    object_id bigint NOT NULL,
    property_id bigint NOT NULL,
    property_value nvarchar(max) NULL
)
GO
CREATE TABLE mdm.[_identifier] (
    identifier_id bigint NOT NULL PRIMARY KEY,
    object_type_id bigint NULL,
    last_identifier bigint NULL
)
GO
CREATE TABLE mdm.[_data_class] (
    data_class_id bigint NOT NULL PRIMARY KEY,
    data_class_name nvarchar(256) NOT NULL,
    parent_data_class_id bigint NULL
)
GO
CREATE TABLE mdm.[_entity_class] (
    entity_class_id bigint NOT NULL PRIMARY KEY,
    entity_class_name nvarchar(256) NOT NULL,
    parent_entity_class_id bigint NULL
)
GO
CREATE TABLE mdm.[_entity] (
    entity_id bigint NOT NULL PRIMARY KEY,
    entity_name nvarchar(256) NOT NULL,
    entity_label nvarchar(256) NULL,
    entity_class_id bigint NULL,
    schema_id bigint NOT NULL,
    enabled bit NOT NULL
)
GO
CREATE TABLE mdm.[_attribute_group] (
    attribute_group_id bigint NOT NULL PRIMARY KEY,
    attribute_group_name nvarchar(256) NOT NULL,
    attribute_group_label nvarchar(256) NULL,
    entity_id bigint NOT NULL,
    ordinal int NOT NULL,
    data_class_id bigint NULL,
    enabled bit NOT NULL
)
GO
CREATE TABLE mdm.[_attribute] (
    attribute_id bigint NOT NULL PRIMARY KEY,
    attribute_name nvarchar(256) NOT NULL,
    attribute_label nvarchar(256) NULL,
    data_type_id bigint NOT NULL,
    attribute_group_id bigint NOT NULL,
    mandatory bit NOT NULL,
    ordinal int NOT NULL,
    enabled bit NOT NULL,
    attributeLookupId bigint NULL
)
GO
CREATE TABLE mdm.[_relationship] (
    relationship_id bigint NOT NULL PRIMARY KEY,
    relationship_name nvarchar(256) NOT NULL,
    relationship_label nvarchar(256) NULL,
    parent_entity_id bigint NOT NULL,
    child_attribute_id bigint NOT NULL
)
GO
CREATE TABLE mdm.[_attribute_lookup] (
    attributeLookupId bigint NOT NULL PRIMARY KEY,
    lookupName nvarchar(256) NOT NULL,
    schema_Id bigint NOT NULL
)
GO
CREATE TABLE mdm.[_lookup_value] (
    lookupValueId bigint NOT NULL PRIMARY KEY,
    lookupValue nvarchar(256) NULL,
    lookupCode nvarchar(256) NULL,
    attributeLookupId bigint NOT NULL
)
GO
CREATE TABLE mdm.[_lookup_domain] (
    LookupDomainId bigint NOT NULL PRIMARY KEY,
    VendorLookupValueId bigint NULL,
    SystemLookupValueId bigint NULL
)
GO
