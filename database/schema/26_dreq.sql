-- The data model of the security data requests (015 DataRequestForm, DataRequestFormRepository), laid out as
-- 14_model.sql lays out ldm (mdm.add_logical_schema): the logical schema "dreq" over its physical schema "dreq_pdm", with
-- the history schema "dreq_hdm", itself logical over "dreq_hdm_pdm" with its history log. Its two entities are made as
-- LogicalDataModelManager makes an entity, with the key [ac id] and [external reference id] the repository reads:
-- security_data_request_form (a form of a request template) and security_data_request_form_request_items (the
-- securities it requests). Each has one field group named after it, so its table in dreq_pdm and the procedures the
-- repository calls are named <entity>_<entity>, and a view of the logical names in dreq; its history entity in dreq_hdm
-- (history_entity_id, master_entity_id) has the save procedure (save_history_command) that copies the rows changed
-- since their latest version to its tables in dreq_hdm_pdm (<entity>_history: key, version and log; <entity>_<entity>:
-- the version's fields). Added only when missing.
EXEC mdm.add_logical_schema N'dreq'
GO
-- The entities, their field groups and fields (data types: Text 1, Number 2, Date 3; flag: is_primary and is_unique for
-- the key, is_external_reference for the reference) and their extended properties.
DECLARE @fields TABLE (n int NOT NULL, schema_name nvarchar(256) NOT NULL, entity_name nvarchar(256) NOT NULL, attribute_name nvarchar(256) NOT NULL,
                       data_type_id bigint NOT NULL, mandatory bit NOT NULL, flag nvarchar(256) NULL)
INSERT INTO @fields VALUES (1, N'dreq', N'security_data_request_form', N'ac id', 2, 1, N'is_primary')
INSERT INTO @fields VALUES (2, N'dreq', N'security_data_request_form', N'external reference id', 1, 0, N'is_external_reference')
INSERT INTO @fields VALUES (3, N'dreq', N'security_data_request_form', N'security_request_form_template_id', 2, 0, NULL)
INSERT INTO @fields VALUES (4, N'dreq', N'security_data_request_form', N'run_datetime', 3, 0, NULL)
INSERT INTO @fields VALUES (5, N'dreq', N'security_data_request_form_request_items', N'ac id', 2, 1, N'is_primary')
INSERT INTO @fields VALUES (6, N'dreq', N'security_data_request_form_request_items', N'external reference id', 1, 0, N'is_external_reference')
INSERT INTO @fields VALUES (7, N'dreq', N'security_data_request_form_request_items', N'security_data_request_form_ac_id', 2, 0, NULL)
INSERT INTO @fields VALUES (8, N'dreq', N'security_data_request_form_request_items', N'security_id', 1, 0, NULL)
INSERT INTO @fields VALUES (9, N'dreq', N'security_data_request_form_request_items', N'security', 1, 0, NULL)
INSERT INTO @fields VALUES (10, N'dreq', N'security_data_request_form_request_items', N'market_sector', 1, 0, NULL)
INSERT INTO @fields VALUES (11, N'dreq', N'security_data_request_form_request_items', N'description', 1, 0, NULL)
INSERT INTO @fields VALUES (12, N'dreq', N'security_data_request_form_request_items', N'user_def_id', 1, 0, NULL)
INSERT INTO @fields VALUES (13, N'dreq', N'security_data_request_form_request_items', N'request_id', 2, 0, NULL)
INSERT INTO @fields VALUES (14, N'dreq_hdm', N'security_data_request_form', N'ac id', 2, 1, N'is_primary')
INSERT INTO @fields VALUES (15, N'dreq_hdm', N'security_data_request_form_request_items', N'ac id', 2, 1, N'is_primary')
DECLARE @schema nvarchar(256), @entity nvarchar(256), @attribute nvarchar(256), @type bigint, @mandatory bit, @flag nvarchar(256),
        @entity_id bigint, @group_id bigint, @attribute_id bigint, @id bigint, @i int, @count int
SELECT @count = COUNT(*) FROM @fields
SET @i = 1
WHILE @i <= @count
BEGIN
    SELECT @schema = schema_name, @entity = entity_name, @attribute = attribute_name, @type = data_type_id, @mandatory = mandatory, @flag = flag
    FROM @fields WHERE n = @i
    SET @entity_id = NULL
    SELECT @entity_id = e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = @schema AND e.entity_name = @entity
    IF @entity_id IS NULL
    BEGIN
        EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
        INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled)
            SELECT @entity_id, @entity, @entity, NULL, schema_id, 1 FROM mdm.[_schema] WHERE schema_name = @schema
        EXEC mdm.get_next_identifier NULL, @group_id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@group_id, 3)
        INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
        VALUES (@group_id, @entity, @entity, @entity_id, 1, NULL, 1)
    END
    SELECT @group_id = attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity_id
    IF NOT EXISTS (SELECT * FROM mdm.[_attribute] WHERE attribute_group_id = @group_id AND attribute_name = @attribute)
    BEGIN
        EXEC mdm.get_next_identifier NULL, @attribute_id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@attribute_id, 4)
        INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
        VALUES (@attribute_id, @attribute, @attribute, @type, @group_id, @mandatory, @i, 1, NULL)
        IF @flag IS NOT NULL
        BEGIN
            EXEC mdm.get_next_identifier NULL, @id OUTPUT
            INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
                SELECT @id, @attribute_id, property_id, N'True' FROM mdm.[_property] WHERE property_name = @flag
        END
        IF @flag = N'is_primary'
        BEGIN
            EXEC mdm.get_next_identifier NULL, @id OUTPUT
            INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
                SELECT @id, @attribute_id, property_id, N'True' FROM mdm.[_property] WHERE property_name = N'is_unique'
        END
    END
    SET @i = @i + 1
END
GO
-- The extended properties linking them: each entity's history entity and its master, the history entity's save
-- procedure.
DECLARE @properties TABLE (n int NOT NULL, schema_name nvarchar(256) NOT NULL, object_name nvarchar(256) NOT NULL, property_name nvarchar(256) NOT NULL,
                           target_schema nvarchar(256) NULL, target_name nvarchar(256) NULL)
INSERT INTO @properties VALUES (1, N'dreq', N'security_data_request_form', N'history_entity_id', N'dreq_hdm', N'security_data_request_form')
INSERT INTO @properties VALUES (2, N'dreq_hdm', N'security_data_request_form', N'master_entity_id', N'dreq', N'security_data_request_form')
INSERT INTO @properties VALUES (3, N'dreq_hdm', N'security_data_request_form', N'save_history_command', NULL, N'security_data_request_form_save_history')
INSERT INTO @properties VALUES (4, N'dreq', N'security_data_request_form_request_items', N'history_entity_id', N'dreq_hdm', N'security_data_request_form_request_items')
INSERT INTO @properties VALUES (5, N'dreq_hdm', N'security_data_request_form_request_items', N'master_entity_id', N'dreq', N'security_data_request_form_request_items')
INSERT INTO @properties VALUES (6, N'dreq_hdm', N'security_data_request_form_request_items', N'save_history_command', NULL, N'security_data_request_form_request_items_save_history')
DECLARE @object_id bigint, @property_id bigint, @value nvarchar(256), @id bigint, @i int
SET @i = 1
WHILE @i <= 6
BEGIN
    SELECT @object_id = e.entity_id, @property_id = pr.property_id,
           @value = COALESCE(CAST(t.entity_id AS nvarchar(20)), p.target_name)
    FROM @properties p
    JOIN mdm.[_schema] s ON s.schema_name = p.schema_name
    JOIN mdm.[_entity] e ON e.schema_id = s.schema_id AND e.entity_name = p.object_name
    JOIN mdm.[_property] pr ON pr.property_name = p.property_name
    LEFT JOIN mdm.[_schema] ts ON ts.schema_name = p.target_schema
    LEFT JOIN mdm.[_entity] t ON t.schema_id = ts.schema_id AND t.entity_name = p.target_name
    WHERE p.n = @i
    IF NOT EXISTS (SELECT * FROM mdm.[_object_property] WHERE object_id = @object_id AND property_id = @property_id)
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value) VALUES (@id, @object_id, @property_id, @value)
    END
    SET @i = @i + 1
END
GO
-- The tables, views and procedures, as PhysicalDataModelManager and HistoricDataModelManager make them.
IF OBJECT_ID('dreq_pdm.security_data_request_form_security_data_request_form') IS NULL
    EXEC('CREATE TABLE dreq_pdm.security_data_request_form_security_data_request_form (ac_id bigint NOT NULL PRIMARY KEY,
    external_reference_id nvarchar(max) NULL, security_request_form_template_id bigint NULL, run_datetime datetime NULL,
    row_versioning_flag bit NULL DEFAULT (1))')
GO
IF OBJECT_ID('dreq_pdm.security_data_request_form_request_items_security_data_request_form_request_items') IS NULL
    EXEC('CREATE TABLE dreq_pdm.security_data_request_form_request_items_security_data_request_form_request_items (ac_id bigint NOT NULL PRIMARY KEY,
    external_reference_id nvarchar(max) NULL, security_data_request_form_ac_id bigint NULL, security_id nvarchar(max) NULL,
    security nvarchar(max) NULL, market_sector nvarchar(max) NULL, description nvarchar(max) NULL, user_def_id nvarchar(max) NULL,
    request_id bigint NULL, row_versioning_flag bit NULL DEFAULT (1))')
GO
IF OBJECT_ID('dreq.security_data_request_form') IS NULL
    EXEC('CREATE VIEW dreq.security_data_request_form AS SELECT ac_id AS [ac id], external_reference_id AS [external reference id],
    security_request_form_template_id, run_datetime FROM dreq_pdm.security_data_request_form_security_data_request_form')
GO
IF OBJECT_ID('dreq.security_data_request_form_request_items') IS NULL
    EXEC('CREATE VIEW dreq.security_data_request_form_request_items AS SELECT ac_id AS [ac id], external_reference_id AS [external reference id],
    security_data_request_form_ac_id, security_id, security, market_sector, description, user_def_id, request_id
    FROM dreq_pdm.security_data_request_form_request_items_security_data_request_form_request_items')
GO
IF OBJECT_ID('dreq_pdm.security_data_request_form_security_data_request_form_insert') IS NULL
    EXEC('CREATE PROCEDURE [dreq_pdm].[security_data_request_form_security_data_request_form_insert]
    @ac_id bigint, @external_reference_id nvarchar(max), @security_request_form_template_id bigint, @run_datetime datetime
AS
insert [dreq_pdm].[security_data_request_form_security_data_request_form]([ac_id], [external_reference_id], [security_request_form_template_id], [run_datetime])
values(@ac_id, @external_reference_id, @security_request_form_template_id, @run_datetime)')
GO
IF OBJECT_ID('dreq_pdm.security_data_request_form_security_data_request_form_update') IS NULL
    EXEC('CREATE PROCEDURE [dreq_pdm].[security_data_request_form_security_data_request_form_update]
    @ac_id bigint, @external_reference_id nvarchar(max), @security_request_form_template_id bigint, @run_datetime datetime
AS
update [dreq_pdm].[security_data_request_form_security_data_request_form]
set [external_reference_id] = @external_reference_id, [security_request_form_template_id] = @security_request_form_template_id, [run_datetime] = @run_datetime
where [ac_id] = @ac_id')
GO
IF OBJECT_ID('dreq_pdm.security_data_request_form_security_data_request_form_delete') IS NULL
    EXEC('CREATE PROCEDURE [dreq_pdm].[security_data_request_form_security_data_request_form_delete]
    @ac_id bigint
AS
delete [dreq_pdm].[security_data_request_form_security_data_request_form] where [ac_id] = @ac_id')
GO
IF OBJECT_ID('dreq_pdm.security_data_request_form_request_items_security_data_request_form_request_items_insert') IS NULL
    EXEC('CREATE PROCEDURE [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items_insert]
    @ac_id bigint, @external_reference_id nvarchar(max), @security_data_request_form_ac_id bigint, @security_id nvarchar(max), @security nvarchar(max),
    @market_sector nvarchar(max), @description nvarchar(max), @user_def_id nvarchar(max), @request_id bigint
AS
insert [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items]([ac_id], [external_reference_id],
    [security_data_request_form_ac_id], [security_id], [security], [market_sector], [description], [user_def_id], [request_id])
values(@ac_id, @external_reference_id, @security_data_request_form_ac_id, @security_id, @security, @market_sector, @description, @user_def_id, @request_id)')
GO
IF OBJECT_ID('dreq_pdm.security_data_request_form_request_items_security_data_request_form_request_items_update') IS NULL
    EXEC('CREATE PROCEDURE [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items_update]
    @ac_id bigint, @external_reference_id nvarchar(max), @security_data_request_form_ac_id bigint, @security_id nvarchar(max), @security nvarchar(max),
    @market_sector nvarchar(max), @description nvarchar(max), @user_def_id nvarchar(max), @request_id bigint
AS
update [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items]
set [external_reference_id] = @external_reference_id, [security_data_request_form_ac_id] = @security_data_request_form_ac_id, [security_id] = @security_id,
    [security] = @security, [market_sector] = @market_sector, [description] = @description, [user_def_id] = @user_def_id, [request_id] = @request_id
where [ac_id] = @ac_id')
GO
IF OBJECT_ID('dreq_pdm.security_data_request_form_request_items_security_data_request_form_request_items_delete') IS NULL
    EXEC('CREATE PROCEDURE [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items_delete]
    @ac_id bigint
AS
delete [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items] where [ac_id] = @ac_id')
GO
-- The history: each version's link to its row and log, and its fields.
IF OBJECT_ID('dreq_hdm_pdm.security_data_request_form_history') IS NULL
    EXEC('CREATE TABLE dreq_hdm_pdm.security_data_request_form_history (ac_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    master_ac_id bigint NOT NULL, hash_key bigint NOT NULL, history_log_id bigint NOT NULL, version_ac_id bigint NOT NULL)')
GO
IF OBJECT_ID('dreq_hdm_pdm.security_data_request_form_security_data_request_form') IS NULL
    EXEC('CREATE TABLE dreq_hdm_pdm.security_data_request_form_security_data_request_form (ac_id bigint NOT NULL PRIMARY KEY,
    external_reference_id nvarchar(max) NULL, security_request_form_template_id bigint NULL, run_datetime datetime NULL)')
GO
IF OBJECT_ID('dreq_hdm_pdm.security_data_request_form_request_items_history') IS NULL
    EXEC('CREATE TABLE dreq_hdm_pdm.security_data_request_form_request_items_history (ac_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    master_ac_id bigint NOT NULL, hash_key bigint NOT NULL, history_log_id bigint NOT NULL, version_ac_id bigint NOT NULL)')
GO
IF OBJECT_ID('dreq_hdm_pdm.security_data_request_form_request_items_security_data_request_form_request_items') IS NULL
    EXEC('CREATE TABLE dreq_hdm_pdm.security_data_request_form_request_items_security_data_request_form_request_items (ac_id bigint NOT NULL PRIMARY KEY,
    external_reference_id nvarchar(max) NULL, security_data_request_form_ac_id bigint NULL, security_id nvarchar(max) NULL,
    security nvarchar(max) NULL, market_sector nvarchar(max) NULL, description nvarchar(max) NULL, user_def_id nvarchar(max) NULL, request_id bigint NULL)')
GO
IF OBJECT_ID('dreq_hdm.security_data_request_form_save_history') IS NULL
    EXEC('CREATE PROCEDURE [dreq_hdm].[security_data_request_form_save_history]
    @history_log_id bigint
AS
BEGIN
    DECLARE @next_id bigint, @count bigint
    DECLARE @delta_IDs TABLE (master_ac_id bigint NOT NULL, version_ac_id bigint NOT NULL IDENTITY PRIMARY KEY (master_ac_id))
    INSERT @delta_IDs
    SELECT d.[ac id] FROM (
        SELECT [ac id], [external reference id], security_request_form_template_id, run_datetime FROM [dreq].[security_data_request_form]
        EXCEPT
        SELECT h.master_ac_id, v.external_reference_id, v.security_request_form_template_id, v.run_datetime
        FROM [dreq_hdm_pdm].[security_data_request_form_history] h
        JOIN [dreq_hdm_pdm].[security_data_request_form_security_data_request_form] v ON v.ac_id = h.version_ac_id
        WHERE h.history_log_id = (SELECT MAX(l.history_log_id) FROM [dreq_hdm_pdm].[security_data_request_form_history] l WHERE l.master_ac_id = h.master_ac_id)) d
    SELECT @count = COUNT(*) FROM @delta_IDs
    EXEC mdm.get_next_identifier NULL, @next_id OUTPUT, @count
    INSERT [dreq_hdm_pdm].[security_data_request_form_history] (master_ac_id, hash_key, history_log_id, version_ac_id)
    SELECT master_ac_id, -1, @history_log_id, version_ac_id + @next_id FROM @delta_IDs
    INSERT [dreq_hdm_pdm].[security_data_request_form_security_data_request_form] (ac_id, external_reference_id, security_request_form_template_id, run_datetime)
    SELECT d.version_ac_id + @next_id, e.external_reference_id, e.security_request_form_template_id, e.run_datetime
    FROM @delta_IDs d JOIN [dreq_pdm].[security_data_request_form_security_data_request_form] e ON e.ac_id = d.master_ac_id
END')
GO
IF OBJECT_ID('dreq_hdm.security_data_request_form_request_items_save_history') IS NULL
    EXEC('CREATE PROCEDURE [dreq_hdm].[security_data_request_form_request_items_save_history]
    @history_log_id bigint
AS
BEGIN
    DECLARE @next_id bigint, @count bigint
    DECLARE @delta_IDs TABLE (master_ac_id bigint NOT NULL, version_ac_id bigint NOT NULL IDENTITY PRIMARY KEY (master_ac_id))
    INSERT @delta_IDs
    SELECT d.[ac id] FROM (
        SELECT [ac id], [external reference id], security_data_request_form_ac_id, security_id, security, market_sector, description, user_def_id, request_id
        FROM [dreq].[security_data_request_form_request_items]
        EXCEPT
        SELECT h.master_ac_id, v.external_reference_id, v.security_data_request_form_ac_id, v.security_id, v.security, v.market_sector, v.description,
               v.user_def_id, v.request_id
        FROM [dreq_hdm_pdm].[security_data_request_form_request_items_history] h
        JOIN [dreq_hdm_pdm].[security_data_request_form_request_items_security_data_request_form_request_items] v ON v.ac_id = h.version_ac_id
        WHERE h.history_log_id = (SELECT MAX(l.history_log_id) FROM [dreq_hdm_pdm].[security_data_request_form_request_items_history] l WHERE l.master_ac_id = h.master_ac_id)) d
    SELECT @count = COUNT(*) FROM @delta_IDs
    EXEC mdm.get_next_identifier NULL, @next_id OUTPUT, @count
    INSERT [dreq_hdm_pdm].[security_data_request_form_request_items_history] (master_ac_id, hash_key, history_log_id, version_ac_id)
    SELECT master_ac_id, -1, @history_log_id, version_ac_id + @next_id FROM @delta_IDs
    INSERT [dreq_hdm_pdm].[security_data_request_form_request_items_security_data_request_form_request_items] (ac_id, external_reference_id,
        security_data_request_form_ac_id, security_id, security, market_sector, description, user_def_id, request_id)
    SELECT d.version_ac_id + @next_id, e.external_reference_id, e.security_data_request_form_ac_id, e.security_id, e.security, e.market_sector,
           e.description, e.user_def_id, e.request_id
    FROM @delta_IDs d JOIN [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items] e ON e.ac_id = d.master_ac_id
END')
GO
