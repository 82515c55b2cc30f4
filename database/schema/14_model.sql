-- The data model the metadata layer (037, 038) and the site's model screens start from: the repository the app
-- settings LDMRepositoryName/SourceRepositoryName/ApplicationRepositoryName name (the database itself), its logical
-- data model schema "ldm" (LDMSchemaName), still without entities, and the history schema "ldm_hdm" that
-- Schema.HistorySchema (extended property history_schema_id) names for the history of the ldm entities. The
-- entities are added through the Extensibility screen, which creates their tables in the database schemas below.
CREATE SCHEMA ldm
GO
CREATE SCHEMA ldm_hdm
GO
DECLARE @repository_id bigint, @ldm_id bigint, @hdm_id bigint, @link_id bigint, @property_id bigint, @property_value nvarchar(20)

EXEC mdm.get_next_identifier NULL, @repository_id OUTPUT
INSERT INTO mdm.[_repository] (repository_id, repository_name, connection_string)
VALUES (@repository_id, N'GalveVo', N'Data Source=127.0.0.1;Initial Catalog=GalveVo;User ID=galvevo;Password=galvevo')

-- A schema is an object of type Schema (1): its object row carries its extended properties.
EXEC mdm.get_next_identifier NULL, @ldm_id OUTPUT
INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@ldm_id, 1)
INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@ldm_id, N'ldm', N'ldm', @repository_id)
EXEC mdm.get_next_identifier NULL, @link_id OUTPUT
INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@link_id, @ldm_id, 2)

EXEC mdm.get_next_identifier NULL, @hdm_id OUTPUT
INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@hdm_id, 1)
INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@hdm_id, N'ldm_hdm', N'ldm_hdm', @repository_id)
EXEC mdm.get_next_identifier NULL, @link_id OUTPUT
INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@link_id, @hdm_id, 4)

EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, N'history_schema_id', 2)
EXEC mdm.get_next_identifier NULL, @link_id OUTPUT
SET @property_value = CAST(@hdm_id AS nvarchar(20))
INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@link_id, @ldm_id, @property_id, @property_value)
GO
