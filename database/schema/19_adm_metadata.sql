-- The application schema "adm" (app setting ApplicationSchemaName) in the metadata repository GalveVo, as the code looks
-- it up through 037 (DDLService.Schemas["adm"], ApplicationRepository): a schema of the type Physical only (the type
-- the history search, 027 HistoryHelper.GetSchemasForHistory, expects of "adm"), whose entities are its tables in the
-- database schema adm. Of those tables it describes what the site reads through the repository: the entity
-- composition_view_description (014 CompositionService reads a composition view's columns and a column's rule
-- version through it: composition_view_id, composition_attribute_name, column_name, column_order, rule_version_id),
-- with its key composition_view_description_id (is_primary, which a tag rule for distribution on an adm entity tags
-- by); the tag rules for distribution (rule type 37) offer the entities of this schema. Each row is added only when
-- missing.
DECLARE @repository_id bigint, @schema_id bigint, @id bigint
SELECT @repository_id = repository_id FROM mdm.[_repository] WHERE repository_name = N'GalveVo'
SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'adm'
IF @schema_id IS NULL
BEGIN
    EXEC mdm.get_next_identifier NULL, @schema_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@schema_id, 1)
    INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@schema_id, N'adm', N'adm', @repository_id)
END
IF NOT EXISTS (SELECT * FROM mdm.[_schema_schema_type] WHERE schema_id = @schema_id AND schema_type_id = 1)
BEGIN
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @schema_id, 1)
END
GO
-- The entity composition_view_description of adm, laid out as 14_model.sql lays out history_log: a key group
-- pk_composition_view_description and a group composition_view_description_fact with the other columns.
-- Data types: Text 1, Number 2.
DECLARE @schema_id bigint, @entity_id bigint, @pk_id bigint, @fact_id bigint, @key_id bigint, @id bigint, @property_id bigint, @i int
DECLARE @attributes TABLE (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'composition_view_id', 2, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'column_name', 1, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (2, N'composition_attribute_name', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (3, N'column_order', 2, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (4, N'rule_version_id', 2, 0)
SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'adm'
IF NOT EXISTS (SELECT * FROM mdm.[_entity] WHERE schema_id = @schema_id AND entity_name = N'composition_view_description')
BEGIN
    EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
    INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled)
    VALUES (@entity_id, N'composition_view_description', N'composition_view_description', NULL, @schema_id, 1)

    EXEC mdm.get_next_identifier NULL, @pk_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pk_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@pk_id, N'pk_composition_view_description', N'pk_composition_view_description', @entity_id, 0, NULL, 1)
    EXEC mdm.get_next_identifier NULL, @fact_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@fact_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@fact_id, N'composition_view_description_fact', N'composition_view_description_fact', @entity_id, 1, NULL, 1)

    EXEC mdm.get_next_identifier NULL, @key_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@key_id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@key_id, N'composition_view_description_id', N'composition_view_description_id', 2, @pk_id, 1, 0, 1, NULL)
    SET @i = 0
    WHILE @i <= 4
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
        INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
        SELECT @id, attribute_name, attribute_name, data_type_id, @fact_id, mandatory, n, 1, NULL FROM @attributes WHERE n = @i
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
