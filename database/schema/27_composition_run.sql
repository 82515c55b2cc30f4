-- What a composition run (CompositionActivity, 036, through 014 CompositionProcess) needs beyond the composition's
-- own entity, tables and history model, which its full save makes.
-- The insert procedure of the history log entity of cdm_hdm (cdm_hdm_pdm.history_log, 24_exceptions.sql), as 25 makes
-- ldm_hdm's, and its extended property insert_command: CompositionEntityWriter opens a run with a history log record.
IF OBJECT_ID('cdm_hdm_pdm.history_log_insert') IS NULL
    EXEC('CREATE PROCEDURE [cdm_hdm_pdm].[history_log_insert]
    @log_id bigint,
    @log_date datetime,
    @user_id nvarchar(max),
    @mapping_process_id bigint
AS
begin
insert [cdm_hdm_pdm].[history_log]([log_id], [log_date], [user_id], [mapping_process_id])
values(@log_id, @log_date, @user_id, @mapping_process_id)
end')
GO
DECLARE @entity_id bigint, @id bigint
SELECT @entity_id = e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id
WHERE s.schema_name = N'cdm_hdm_pdm' AND e.entity_name = N'history_log'
IF @entity_id IS NOT NULL AND NOT EXISTS (SELECT * FROM mdm.[_object_property] o JOIN mdm.[_property] p ON p.property_id = o.property_id
                                          WHERE o.object_id = @entity_id AND p.property_name = N'insert_command')
BEGIN
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @entity_id, property_id, N'history_log_insert' FROM mdm.[_property] WHERE property_name = N'insert_command'
END
GO
-- The entity override_applied of adm (the table of 10_rules_matching.sql), laid out as 19_adm_metadata.sql lays out
-- composition_view_description: CompositionEntityWriter queues the overrides a run applied in a table shaped like it
-- and bulk inserts them. Data types: Text 1, Number 2.
DECLARE @schema_id bigint, @entity_id bigint, @pk_id bigint, @fact_id bigint, @key_id bigint, @id bigint, @property_id bigint, @i int
DECLARE @attributes TABLE (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL)
INSERT INTO @attributes (n, attribute_name, data_type_id) VALUES (0, N'override_id', 2)
INSERT INTO @attributes (n, attribute_name, data_type_id) VALUES (1, N'composition_view_id', 2)
INSERT INTO @attributes (n, attribute_name, data_type_id) VALUES (2, N'composition_column_name', 1)
INSERT INTO @attributes (n, attribute_name, data_type_id) VALUES (3, N'source_row_id', 2)
SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'adm'
IF NOT EXISTS (SELECT * FROM mdm.[_entity] WHERE schema_id = @schema_id AND entity_name = N'override_applied')
BEGIN
    EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
    INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled)
    VALUES (@entity_id, N'override_applied', N'override_applied', NULL, @schema_id, 1)
    EXEC mdm.get_next_identifier NULL, @pk_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pk_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@pk_id, N'pk_override_applied', N'pk_override_applied', @entity_id, 0, NULL, 1)
    EXEC mdm.get_next_identifier NULL, @fact_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@fact_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@fact_id, N'override_applied_fact', N'override_applied_fact', @entity_id, 1, NULL, 1)
    EXEC mdm.get_next_identifier NULL, @key_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@key_id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@key_id, N'override_applied_id', N'override_applied_id', 2, @pk_id, 1, 0, 1, NULL)
    SET @i = 0
    WHILE @i <= 3
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
        INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
        SELECT @id, attribute_name, attribute_name, data_type_id, @fact_id, 1, n, 1, NULL FROM @attributes WHERE n = @i
        SET @i = @i + 1
    END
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
