-- The data model the metadata layer (037, 038) and the site's model screens start from: the repository the app
-- settings LDMRepositoryName/SourceRepositoryName/ApplicationRepositoryName name (the database itself) and its logical
-- data model schema "ldm" (LDMSchemaName), still without entities, with its physical schema "ldm_pdm" and its history
-- schema "ldm_hdm" over "ldm_hdm_pdm" (mdm.add_logical_schema, below).
-- The entities are added through the Extensibility screen, which creates their tables in those database schemas.
-- Each row is added only when missing.
DECLARE @repository_id bigint, @property_id bigint
IF NOT EXISTS (SELECT * FROM mdm.[_repository] WHERE repository_name = N'GalveVo')
BEGIN
    EXEC mdm.get_next_identifier NULL, @repository_id OUTPUT
    INSERT INTO mdm.[_repository] (repository_id, repository_name, connection_string)
    VALUES (@repository_id, N'GalveVo', N'Data Source=127.0.0.1;Initial Catalog=GalveVo;User ID=galvevo;Password=galvevo')
END
IF NOT EXISTS (SELECT * FROM mdm.[_property] WHERE property_name = N'physical_schema_id')
BEGIN
    EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
    INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, N'physical_schema_id', 2)
END
IF NOT EXISTS (SELECT * FROM mdm.[_property] WHERE property_name = N'history_schema_id')
BEGIN
    EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
    INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, N'history_schema_id', 2)
END
GO
-- The extended properties the DDL objects (037 Entity, AttributeGroup, Attribute, Relationship) read and write, given to
-- those object types in the schema types of the ldm schemas (Physical 1, Logical 2, Historical 4): a new object gets a
-- row for each (mdm._object.CreateDefaultProperties), and a flag such as is_primary without its row is not kept, so
-- without them a new entity has no key and its tables cannot be made. Each property is added once, by name.
DECLARE @properties TABLE (n int NOT NULL, property_name nvarchar(256) NOT NULL, object_type_id bigint NOT NULL, data_type_id bigint NOT NULL)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (1, N'clr_format', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (2, N'data_type_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (3, N'delete_command', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (4, N'dim_type_entity_id', 2, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (5, N'fact_entity_id', 2, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (6, N'history_by_date_function_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (7, N'history_by_range_function_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (8, N'history_delta_version_view_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (9, N'history_delta_view_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (10, N'history_entity_id', 2, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (11, N'history_from_date_function_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (12, N'history_latest_view_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (13, N'history_log_latest_view_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (14, N'history_to_date_function_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (15, N'insert_command', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (16, N'is_dimension', 2, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (17, N'is_dimension_type', 2, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (18, N'is_fact', 2, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (19, N'length', 2, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (20, N'master_entity_id', 2, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (21, N'pivot_view_name', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (22, N'precision', 2, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (23, N'save_history_command', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (24, N'save_history_version_command', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (25, N'scale', 2, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (26, N'update_command', 2, 1)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (27, N'is_fact', 3, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (28, N'is_primary', 3, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (29, N'is_reference', 3, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (30, N'physical_entity_id', 3, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (31, N'dim_entity_id', 4, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (32, N'is_clustered', 4, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (33, N'is_excluded_from_difference_checks', 4, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (34, N'is_external_reference', 4, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (35, N'is_identity', 4, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (36, N'is_index', 4, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (37, N'is_primary', 4, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (38, N'is_unique', 4, 4)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (39, N'length', 4, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (40, N'physical_attribute_id', 4, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (41, N'precision', 4, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (42, N'scale', 4, 2)
INSERT INTO @properties (n, property_name, object_type_id, data_type_id) VALUES (43, N'associate_relationship_id', 5, 2)
DECLARE @property_id bigint, @id bigint, @name nvarchar(256), @object_type_id bigint, @data_type_id bigint, @schema_type_id bigint, @i int, @count int
SELECT @count = COUNT(*) FROM @properties
SET @i = 1
WHILE @i <= @count
BEGIN
    SELECT @name = property_name, @object_type_id = object_type_id, @data_type_id = data_type_id FROM @properties WHERE n = @i
    SET @property_id = NULL
    SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = @name
    IF @property_id IS NULL
    BEGIN
        EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
        INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, @name, @data_type_id)
    END
    SET @schema_type_id = 1
    WHILE @schema_type_id <= 4
    BEGIN
        IF @schema_type_id <> 3 AND NOT EXISTS (SELECT * FROM mdm.[_schema_type_object_type_property]
                       WHERE schema_type_id = @schema_type_id AND object_type_id = @object_type_id AND property_id = @property_id)
        BEGIN
            EXEC mdm.get_next_identifier NULL, @id OUTPUT
            INSERT INTO mdm.[_schema_type_object_type_property] (schema_type_object_property_id, schema_type_id, object_type_id, property_id)
            VALUES (@id, @schema_type_id, @object_type_id, @property_id)
        END
        SET @schema_type_id = @schema_type_id + 1
    END
    SET @i = @i + 1
END
GO
-- mdm.add_physical_entity describes a table of the physical schema @schema_name in the metadata repository, laid out as
-- HistoricDataModelManager.CreateHistoryLogEntity lays out a history log: the entity @entity_name with the group
-- pk_<entity> holding its key @key_name (Number, is_primary) and the group <entity>_fact (is_fact) holding the columns
-- the caller lists in a table #attributes (n, the column's ordinal from 0; attribute_name; data_type_id; mandatory).
-- Data types: Text 1, Number 2, Date 3, Boolean 4. Added only when the entity is missing.
CREATE PROCEDURE mdm.add_physical_entity
    @schema_name nvarchar(256),
    @entity_name nvarchar(256),
    @key_name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @schema_id bigint, @entity_id bigint, @pk_id bigint, @fact_id bigint, @key_id bigint, @id bigint, @property_id bigint,
            @group_name nvarchar(256), @i int, @count int
    SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = @schema_name
    IF @schema_id IS NULL OR EXISTS (SELECT * FROM mdm.[_entity] WHERE schema_id = @schema_id AND entity_name = @entity_name)
        RETURN 0

    EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
    INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled)
    VALUES (@entity_id, @entity_name, @entity_name, NULL, @schema_id, 1)

    SET @group_name = N'pk_' + @entity_name
    EXEC mdm.get_next_identifier NULL, @pk_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pk_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@pk_id, @group_name, @group_name, @entity_id, 0, NULL, 1)
    SET @group_name = @entity_name + N'_fact'
    EXEC mdm.get_next_identifier NULL, @fact_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@fact_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@fact_id, @group_name, @group_name, @entity_id, 1, NULL, 1)

    EXEC mdm.get_next_identifier NULL, @key_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@key_id, 4)
    INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
    VALUES (@key_id, @key_name, @key_name, 2, @pk_id, 1, 0, 1, NULL)
    SELECT @count = COUNT(*) FROM #attributes
    SET @i = 0
    WHILE @i < @count
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
        INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
        SELECT @id, attribute_name, attribute_name, data_type_id, @fact_id, mandatory, n, 1, NULL FROM #attributes WHERE n = @i
        SET @i = @i + 1
    END

    -- The key's and the groups' flags (AddAttributeGroup isFact/isPrimary).
    SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = N'is_primary'
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @key_id, @property_id, N'True')
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @pk_id, @property_id, N'True')
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @fact_id, property_id, N'True' FROM mdm.[_property] WHERE property_name = N'is_fact'
    RETURN 0
END
GO
-- mdm.add_schema adds the schema @schema_name, in the database and in the metadata repository (an object of the type
-- Schema, 1), and gives it the schema type @schema_type_id (Physical 1, Logical 2, Historical 4, Composition 6). Each is
-- added only when missing.
CREATE PROCEDURE mdm.add_schema
    @schema_name nvarchar(256),
    @schema_type_id bigint
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @repository_id bigint, @schema_id bigint, @id bigint
    IF SCHEMA_ID(@schema_name) IS NULL
        EXEC('CREATE SCHEMA ' + @schema_name)
    SELECT @repository_id = repository_id FROM mdm.[_repository] WHERE repository_name = N'GalveVo'
    SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = @schema_name
    IF @schema_id IS NULL
    BEGIN
        EXEC mdm.get_next_identifier NULL, @schema_id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@schema_id, 1)
        INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@schema_id, @schema_name, @schema_name, @repository_id)
    END
    IF NOT EXISTS (SELECT * FROM mdm.[_schema_schema_type] WHERE schema_id = @schema_id AND schema_type_id = @schema_type_id)
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @schema_id, @schema_type_id)
    END
    RETURN 0
END
GO
-- mdm.add_schema_link links the schema @schema_name to the schema @target_schema_name by the extended property
-- @property_name (physical_schema_id, history_schema_id), when it has none.
CREATE PROCEDURE mdm.add_schema_link
    @schema_name nvarchar(256),
    @property_name nvarchar(256),
    @target_schema_name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @schema_id bigint, @property_id bigint, @id bigint, @value nvarchar(20)
    SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = @schema_name
    SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = @property_name
    SELECT @value = CAST(schema_id AS nvarchar(20)) FROM mdm.[_schema] WHERE schema_name = @target_schema_name
    IF NOT EXISTS (SELECT * FROM mdm.[_object_property] WHERE object_id = @schema_id AND property_id = @property_id)
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @schema_id, @property_id, @value)
    END
    RETURN 0
END
GO
-- mdm.add_history_log_insert makes the insert procedure of the history log entity of a history schema's physical
-- schema @physical_schema_name (<physical>.history_log, made by mdm.add_history_schema), as
-- PhysicalDataModelManager.CreateCommands makes it for a physical entity, and its extended property insert_command:
-- 037 HistoryManager.CreateHistoryLogRecord writes the log record of a history save through it (InsertStatementExpression).
-- Added only when missing.
CREATE PROCEDURE mdm.add_history_log_insert
    @physical_schema_name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @entity_id bigint, @id bigint
    IF OBJECT_ID(@physical_schema_name + N'.history_log_insert') IS NULL
        EXEC('CREATE PROCEDURE [' + @physical_schema_name + '].[history_log_insert]
    @log_id bigint,
    @log_date datetime,
    @user_id nvarchar(max),
    @mapping_process_id bigint
AS
begin
insert [' + @physical_schema_name + '].[history_log]([log_id], [log_date], [user_id], [mapping_process_id])
values(@log_id, @log_date, @user_id, @mapping_process_id)
end')
    SELECT @entity_id = e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id
    WHERE s.schema_name = @physical_schema_name AND e.entity_name = N'history_log'
    IF @entity_id IS NOT NULL AND NOT EXISTS (SELECT * FROM mdm.[_object_property] o JOIN mdm.[_property] p ON p.property_id = o.property_id
                                              WHERE o.object_id = @entity_id AND p.property_name = N'insert_command')
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
            SELECT @id, @entity_id, property_id, N'history_log_insert' FROM mdm.[_property] WHERE property_name = N'insert_command'
    END
    RETURN 0
END
GO
-- mdm.add_history_schema lays out the history schema @schema_name (in the repository, of the type Historical) as
-- DataModelManager.ImportSchema adds one (LogicalDataModelManager.AddSchema with the History type) and
-- HistoricDataModelManager.AddSchema fills it: a logical schema (Logical, not Physical) over its physical schema
-- @physical_schema_name (extended property physical_schema_id), whose entity history_log (AddHistoryLogEntity: the key
-- log_id, and log_date, user_id, mapping_process_id) with its table and insert procedure (mdm.add_history_log_insert) the
-- history schema names by history_log_entity_id; the history entities of the schema's entities refer to it. Each row is
-- added only when missing.
CREATE PROCEDURE mdm.add_history_schema
    @schema_name nvarchar(256),
    @physical_schema_name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @schema_id bigint, @pdm_id bigint, @entity_id bigint, @id bigint, @value nvarchar(20)
    SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = @schema_name
    IF @schema_id IS NULL
        RETURN 0
    -- Schema types: Physical 1, Logical 2, Historical 4.
    EXEC mdm.add_schema @physical_schema_name, 1
    IF OBJECT_ID(@physical_schema_name + N'.history_log') IS NULL
        EXEC('CREATE TABLE ' + @physical_schema_name + '.history_log (log_id bigint NOT NULL PRIMARY KEY, log_date datetime NOT NULL, user_id nvarchar(max) NOT NULL, mapping_process_id bigint NULL)')
    DELETE FROM mdm.[_schema_schema_type] WHERE schema_id = @schema_id AND schema_type_id = 1
    EXEC mdm.add_schema @schema_name, 2
    EXEC mdm.add_schema_link @schema_name, N'physical_schema_id', @physical_schema_name

    CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
    INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'log_date', 3, 1)
    INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'user_id', 1, 1)
    INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (2, N'mapping_process_id', 2, 0)
    EXEC mdm.add_physical_entity @physical_schema_name, N'history_log', N'log_id'
    DROP TABLE #attributes
    IF NOT EXISTS (SELECT * FROM mdm.[_property] WHERE property_name = N'history_log_entity_id')
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@id, N'history_log_entity_id', 2)
    END
    IF NOT EXISTS (SELECT * FROM mdm.[_object_property] op JOIN mdm.[_property] p ON p.property_id = op.property_id
                   WHERE op.object_id = @schema_id AND p.property_name = N'history_log_entity_id')
    BEGIN
        SELECT @pdm_id = schema_id FROM mdm.[_schema] WHERE schema_name = @physical_schema_name
        SELECT @entity_id = entity_id FROM mdm.[_entity] WHERE schema_id = @pdm_id AND entity_name = N'history_log'
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        SET @value = CAST(@entity_id AS nvarchar(20))
        INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
            SELECT @id, @schema_id, property_id, @value FROM mdm.[_property] WHERE property_name = N'history_log_entity_id'
    END
    EXEC mdm.add_history_log_insert @physical_schema_name
    RETURN 0
END
GO
-- mdm.add_logical_schema lays out the logical data model schema @schema_name as LogicalDataModelManager.AddSchema lays
-- out a schema: the logical schema (Logical) over its physical schema <name>_pdm (Physical) that holds its tables
-- (extended property physical_schema_id), and the history schema <name>_hdm (Historical; history_schema_id) that
-- HistoricDataModelManager keeps the history of its entities in, laid out over <name>_hdm_pdm by mdm.add_history_schema.
-- Each row is added only when missing.
CREATE PROCEDURE mdm.add_logical_schema
    @schema_name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @physical_schema_name nvarchar(256), @history_schema_name nvarchar(256), @history_physical_schema_name nvarchar(256)
    SET @physical_schema_name = @schema_name + N'_pdm'
    SET @history_schema_name = @schema_name + N'_hdm'
    SET @history_physical_schema_name = @history_schema_name + N'_pdm'
    EXEC mdm.add_schema @physical_schema_name, 1
    EXEC mdm.add_schema @history_schema_name, 4
    EXEC mdm.add_schema @schema_name, 2
    EXEC mdm.add_schema_link @schema_name, N'physical_schema_id', @physical_schema_name
    EXEC mdm.add_schema_link @schema_name, N'history_schema_id', @history_schema_name
    EXEC mdm.add_history_schema @history_schema_name, @history_physical_schema_name
    RETURN 0
END
GO
EXEC mdm.add_logical_schema N'ldm'
GO
