-- What the Acquisition screens (027 ctlAcquisition) need of the metadata repository to add a data source: a source
-- schema (SchemaTypeEnum Source, 3) is a logical schema (2) with a physical one beside it, and is linked to its staging
-- schema (5) both ways, and its history schema (4) keeps a history_log entity. 037's Schema reads these from the
-- extended properties physical_schema_id, staging_schema_id, source_schema_id and history_log_entity_id, which a new
-- schema gets only where mdm._schema_type_object_type_property gives them to its schema types for the object type
-- Schema (1). Each property is added once, by name.
DECLARE @property_id bigint, @link_id bigint, @name nvarchar(256), @schema_type_id bigint, @i int
DECLARE @links TABLE (n int NOT NULL, property_name nvarchar(256) NOT NULL, schema_type_id bigint NOT NULL)
INSERT INTO @links (n, property_name, schema_type_id) VALUES (1, N'physical_schema_id', 2)
INSERT INTO @links (n, property_name, schema_type_id) VALUES (2, N'staging_schema_id', 3)
INSERT INTO @links (n, property_name, schema_type_id) VALUES (3, N'source_schema_id', 5)
INSERT INTO @links (n, property_name, schema_type_id) VALUES (4, N'history_log_entity_id', 4)
SET @i = 1
WHILE @i <= 4
BEGIN
    SELECT @name = property_name, @schema_type_id = schema_type_id FROM @links WHERE n = @i
    SET @property_id = NULL
    SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = @name
    IF @property_id IS NULL
    BEGIN
        EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
        INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, @name, 2)
    END
    IF NOT EXISTS (SELECT * FROM mdm.[_schema_type_object_type_property]
                   WHERE schema_type_id = @schema_type_id AND object_type_id = 1 AND property_id = @property_id)
    BEGIN
        EXEC mdm.get_next_identifier NULL, @link_id OUTPUT
        INSERT INTO mdm.[_schema_type_object_type_property] (schema_type_object_property_id, schema_type_id, object_type_id, property_id)
        VALUES (@link_id, @schema_type_id, 1, @property_id)
    END
    SET @i = @i + 1
END
GO
