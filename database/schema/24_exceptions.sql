-- The history schema of the compositions, cdm_hdm (17_visualisation_exceptions.sql), laid out as 14_model.sql lays out
-- ldm_hdm: a logical schema of the type Historical over its physical schema cdm_hdm_pdm (physical_schema_id), whose
-- entity history_log (HistoricDataModelManager.AddHistoryLogEntity: pk_history_log with log_id, the key, and
-- history_log_fact with log_date, user_id, mapping_process_id) cdm_hdm names by history_log_entity_id. Saving a
-- composition with its data model (014 CompositionRuleManager.SaveComposition, CreateHistoryStructure) makes the
-- composition's history entity there: its table in cdm_hdm_pdm, and over it the view and the functions that join the
-- entity's view by its key [TALLENEX ID], which only a logical schema gives. The manual exceptions and the override
-- detail read the composition's table. Added only when missing.
IF SCHEMA_ID('cdm_hdm_pdm') IS NULL EXEC('CREATE SCHEMA cdm_hdm_pdm')
GO
IF OBJECT_ID('cdm_hdm_pdm.history_log') IS NULL
    EXEC('CREATE TABLE cdm_hdm_pdm.history_log (log_id bigint NOT NULL PRIMARY KEY, log_date datetime NOT NULL, user_id nvarchar(max) NOT NULL, mapping_process_id bigint NULL)')
GO
DECLARE @repository_id bigint, @hdm_id bigint, @pdm_id bigint, @id bigint, @value nvarchar(20)
SELECT @hdm_id = schema_id, @repository_id = repository_id FROM mdm.[_schema] WHERE schema_name = N'cdm_hdm'
IF @hdm_id IS NOT NULL AND NOT EXISTS (SELECT * FROM mdm.[_schema] WHERE schema_name = N'cdm_hdm_pdm')
BEGIN
    -- Schema types: Physical 1, Logical 2, Historical 4.
    EXEC mdm.get_next_identifier NULL, @pdm_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pdm_id, 1)
    INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@pdm_id, N'cdm_hdm_pdm', N'cdm_hdm_pdm', @repository_id)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @pdm_id, 1)
    DELETE FROM mdm.[_schema_schema_type] WHERE schema_id = @hdm_id AND schema_type_id = 1
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @hdm_id, 2)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    SET @value = CAST(@pdm_id AS nvarchar(20))
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @hdm_id, property_id, @value FROM mdm.[_property] WHERE property_name = N'physical_schema_id'
END
GO
DECLARE @hdm_id bigint, @pdm_id bigint, @entity_id bigint, @pk_id bigint, @fact_id bigint, @log_id bigint, @id bigint, @property_id bigint, @value nvarchar(20)
SELECT @hdm_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'cdm_hdm'
SELECT @pdm_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'cdm_hdm_pdm'
IF @pdm_id IS NOT NULL AND NOT EXISTS (SELECT * FROM mdm.[_entity] WHERE schema_id = @pdm_id AND entity_name = N'history_log')
BEGIN
    EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
    INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled) VALUES (@entity_id, N'history_log', N'history_log', NULL, @pdm_id, 1)

    EXEC mdm.get_next_identifier NULL, @pk_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pk_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@pk_id, N'pk_history_log', N'pk_history_log', @entity_id, 0, NULL, 1)
    EXEC mdm.get_next_identifier NULL, @fact_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@fact_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@fact_id, N'history_log_fact', N'history_log_fact', @entity_id, 1, NULL, 1)

    -- Data types: Text 1, Number 2, Date 3.
    EXEC mdm.get_next_identifier NULL, @log_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@log_id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@log_id, N'log_id', N'log_id', 2, @pk_id, 1, 0, 1, NULL)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@id, N'log_date', N'log_date', 3, @fact_id, 1, 0, 1, NULL)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@id, N'user_id', N'user_id', 1, @fact_id, 1, 1, 1, NULL)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@id, N'mapping_process_id', N'mapping_process_id', 2, @fact_id, 0, 2, 1, NULL)

    SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = N'is_primary'
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @log_id, @property_id, N'True')
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @pk_id, @property_id, N'True')
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @fact_id, property_id, N'True' FROM mdm.[_property] WHERE property_name = N'is_fact'
    IF NOT EXISTS (SELECT * FROM mdm.[_property] WHERE property_name = N'history_log_entity_id')
    BEGIN
        EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
        INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, N'history_log_entity_id', 2)
    END
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    SET @value = CAST(@entity_id AS nvarchar(20))
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @hdm_id, property_id, @value FROM mdm.[_property] WHERE property_name = N'history_log_entity_id'
END
GO
-- The row of a composition run (014/004 CompositionCore.GetValue: the previous value of a cell the manual exception
-- popup shows): the rows of the view of the composition's history entity (@composition_entity_name, "[cdm_hdm].[name]")
-- for the run @composition_view_id and the source row @row_id.
IF OBJECT_ID('cdm.get_composition_view_row') IS NULL
    EXEC('CREATE PROCEDURE cdm.get_composition_view_row @composition_view_id bigint, @composition_entity_name nvarchar(600), @row_id bigint
AS
BEGIN
    DECLARE @sql nvarchar(max)
    SET @sql = N''SELECT * FROM '' + @composition_entity_name + N'' WHERE composition_view_id = @view AND source_row_id = @row''
    EXEC sp_executesql @sql, N''@view bigint, @row bigint'', @view = @composition_view_id, @row = @row_id
END')
GO
-- The entity override of the application schema adm (19_adm_metadata.sql), laid out as 19 lays out
-- composition_view_description: 021 OverrideService.GetOverrideDetail reads an override (the override detail of a
-- work item) through DDLService.Schemas["adm"].Entities["override"] by its key override_id.
-- Data types: Text 1, Number 2, Date 3, Boolean 4.
DECLARE @schema_id bigint, @entity_id bigint, @pk_id bigint, @fact_id bigint, @key_id bigint, @id bigint, @property_id bigint, @i int
DECLARE @attributes TABLE (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'process_id', 2, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'process_name', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (2, N'target_attribute_name', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (3, N'override_rule_id', 2, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (4, N'description', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (5, N'active_date', 3, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (6, N'expire_date', 3, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (7, N'expire_user', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (8, N'source_data_change', 4, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (9, N'original_value', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (10, N'active', 4, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (11, N'source_rule_id', 2, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (12, N'source_rule_name', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (13, N'created_datetime', 3, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (14, N'created_user', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (15, N'last_updated_datetime', 3, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (16, N'last_updated_user', 1, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (17, N'activity_id', 2, 1)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (18, N'exception_id', 2, 0)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (19, N'match_action_id', 2, 0)
SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'adm'
IF NOT EXISTS (SELECT * FROM mdm.[_entity] WHERE schema_id = @schema_id AND entity_name = N'override')
BEGIN
    EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
    INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled)
    VALUES (@entity_id, N'override', N'override', NULL, @schema_id, 1)

    EXEC mdm.get_next_identifier NULL, @pk_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pk_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@pk_id, N'pk_override', N'pk_override', @entity_id, 0, NULL, 1)
    EXEC mdm.get_next_identifier NULL, @fact_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@fact_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@fact_id, N'override_fact', N'override_fact', @entity_id, 1, NULL, 1)

    EXEC mdm.get_next_identifier NULL, @key_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@key_id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@key_id, N'override_id', N'override_id', 2, @pk_id, 1, 0, 1, NULL)
    SET @i = 0
    WHILE @i <= 19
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
