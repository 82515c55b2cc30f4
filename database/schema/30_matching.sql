-- What matching (020, the Matching program 033, the matching review ctlMatchingReview) needs of the metadata repository.
-- A data source made on the Acquisition screen (027 ctlAcquisition.CreateNewSchema) links its source schema to its
-- history schema "<name>_hdm" (Schema.HistorySchema, extended property history_schema_id), which the Extensibility
-- screen keeps the history of a new source entity in; the schema keeps the link only where
-- mdm._schema_type_object_type_property gives the property to its schema type, Source (3), for the object type Schema (1).
DECLARE @property_id bigint, @link_id bigint
SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = N'history_schema_id'
IF @property_id IS NULL
BEGIN
    EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
    INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, N'history_schema_id', 2)
END
IF NOT EXISTS (SELECT * FROM mdm.[_schema_type_object_type_property]
               WHERE schema_type_id = 3 AND object_type_id = 1 AND property_id = @property_id)
BEGIN
    EXEC mdm.get_next_identifier NULL, @link_id OUTPUT
    INSERT INTO mdm.[_schema_type_object_type_property] (schema_type_object_property_id, schema_type_id, object_type_id, property_id)
    VALUES (@link_id, 3, 1, @property_id)
END
GO
-- The entity override_row of the application schema adm, laid out as 24_exceptions.sql lays out override: saving the
-- override of a make/break action (021 OverrideService.SaveOverride -> SaveHistory) looks both up through
-- DDLService.Schemas["adm"].Entities; neither has a history entity, so no history is written for them.
-- Data types: Text 1, Number 2, Date 3, Boolean 4.
DECLARE @schema_id bigint, @entity_id bigint, @pk_id bigint, @fact_id bigint, @key_id bigint, @id bigint, @property_id bigint, @i int
DECLARE @attributes TABLE (n int NOT NULL, attribute_name nvarchar(256) NOT NULL)
INSERT INTO @attributes (n, attribute_name) VALUES (0, N'override_id')
INSERT INTO @attributes (n, attribute_name) VALUES (1, N'row_id')
INSERT INTO @attributes (n, attribute_name) VALUES (2, N'entity_id')
SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'adm'
IF NOT EXISTS (SELECT * FROM mdm.[_entity] WHERE schema_id = @schema_id AND entity_name = N'override_row')
BEGIN
    EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
    INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled)
    VALUES (@entity_id, N'override_row', N'override_row', NULL, @schema_id, 1)

    EXEC mdm.get_next_identifier NULL, @pk_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pk_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@pk_id, N'pk_override_row', N'pk_override_row', @entity_id, 0, NULL, 1)
    EXEC mdm.get_next_identifier NULL, @fact_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@fact_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@fact_id, N'override_row_fact', N'override_row_fact', @entity_id, 1, NULL, 1)

    EXEC mdm.get_next_identifier NULL, @key_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@key_id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@key_id, N'override_row_id', N'override_row_id', 2, @pk_id, 1, 0, 1, NULL)
    SET @i = 0
    WHILE @i <= 2
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
        INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
        SELECT @id, attribute_name, attribute_name, 2, @fact_id, 1, n, 1, NULL FROM @attributes WHERE n = @i
        SET @i = @i + 1
    END

    -- The key's and the groups' flags.
    SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = N'is_primary'
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @key_id, @property_id, N'True')
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @pk_id, @property_id, N'True')
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @fact_id, property_id, N'True' FROM mdm.[_property] WHERE property_name = N'is_fact'
END
GO
