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
-- composition_view_description (mdm.add_physical_entity): 021 OverrideService.GetOverrideDetail reads an override (the
-- override detail of a work item) through DDLService.Schemas["adm"].Entities["override"] by its key override_id.
-- Data types: Text 1, Number 2, Date 3, Boolean 4.
CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'process_id', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'process_name', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (2, N'target_attribute_name', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (3, N'override_rule_id', 2, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (4, N'description', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (5, N'active_date', 3, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (6, N'expire_date', 3, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (7, N'expire_user', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (8, N'source_data_change', 4, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (9, N'original_value', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (10, N'active', 4, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (11, N'source_rule_id', 2, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (12, N'source_rule_name', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (13, N'created_datetime', 3, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (14, N'created_user', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (15, N'last_updated_datetime', 3, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (16, N'last_updated_user', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (17, N'activity_id', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (18, N'exception_id', 2, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (19, N'match_action_id', 2, 0)
EXEC mdm.add_physical_entity N'adm', N'override', N'override_id'
DROP TABLE #attributes
GO
