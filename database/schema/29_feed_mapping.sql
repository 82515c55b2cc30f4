-- What a feed mapping run (036 FeedMappingActivity -> 019 MappingManager) reads besides the rules and the entities.
-- The source rows are read with their tags (037 SelectQueryExpression.AddTaggingInformation): adm.FlattenTagData(row id,
-- entity full name) gives the ids of the tags whose rules tagged the row, separated by commas, which 019 RowProcessor
-- compares with the scope (a tag id) of each mapping rule set; NULL when the row has none.
CREATE FUNCTION adm.FlattenTagData (@ac_id bigint, @entity_name nvarchar(256))
RETURNS nvarchar(max)
AS
BEGIN
    RETURN (SELECT STRING_AGG(CAST(r.tag_id AS nvarchar(20)), ',')
            FROM adm.tag_data d JOIN adm.tag_rule r ON r.tag_rule_id = d.tag_rule_id
            WHERE d.ac_id = @ac_id AND d.entity_name = @entity_name AND d.active = 1)
END
GO
-- The entity mapping_link of adm (the table of 10_rules_matching.sql), laid out as 19_adm_metadata.sql lays out
-- composition_view_description: 019 MappingExecutionManager reads its columns (DDLService.Schemas["adm"]
-- .Entities["mapping_link"]) to take them out of the rows it inserts, and bulk copies the new links into its table.
-- Data types: Text 1, Number 2. Added only when missing.
DECLARE @schema_id bigint, @entity_id bigint, @pk_id bigint, @fact_id bigint, @id bigint, @i int
DECLARE @attributes TABLE (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO @attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'mapping_link_id', 2, 1), (1, N'source_entity_id', 2, 1),
    (2, N'source_row_id', 2, 1), (3, N'source_unique_id', 1, 0), (4, N'destination_entity_id', 2, 1), (5, N'destination_row_id', 2, 1)
SELECT @schema_id = schema_id FROM mdm.[_schema] WHERE schema_name = N'adm'
IF NOT EXISTS (SELECT * FROM mdm.[_entity] WHERE schema_id = @schema_id AND entity_name = N'mapping_link')
BEGIN
    EXEC mdm.get_next_identifier NULL, @entity_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity_id, 2)
    INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled)
    VALUES (@entity_id, N'mapping_link', N'mapping_link', NULL, @schema_id, 1)
    EXEC mdm.get_next_identifier NULL, @pk_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pk_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@pk_id, N'pk_mapping_link', N'pk_mapping_link', @entity_id, 0, NULL, 1)
    EXEC mdm.get_next_identifier NULL, @fact_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@fact_id, 3)
    INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled)
    VALUES (@fact_id, N'mapping_link_fact', N'mapping_link_fact', @entity_id, 1, NULL, 1)
    SET @i = 0
    WHILE @i <= 5
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 4)
        INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId)
        SELECT @id, attribute_name, attribute_name, data_type_id, CASE WHEN n = 0 THEN @pk_id ELSE @fact_id END, mandatory, n, 1, NULL FROM @attributes WHERE n = @i
        SET @i = @i + 1
    END
    -- The key and its group are flagged is_primary, the other group is_fact.
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, a.attribute_id, p.property_id, N'True' FROM mdm.[_attribute] a, mdm.[_property] p WHERE a.attribute_group_id = @pk_id AND p.property_name = N'is_primary'
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @pk_id, property_id, N'True' FROM mdm.[_property] WHERE property_name = N'is_primary'
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @fact_id, property_id, N'True' FROM mdm.[_property] WHERE property_name = N'is_fact'
END
GO
-- The state machine of mapping exceptions (context 4, raised by 019 MappingExecutionManager.CommitExceptions when a
-- mapped value does not fit its ldm attribute): its default transition without a from state raises the exception
-- Active (adm.state 1, 17_visualisation_exceptions.sql), as context 1's does. The state machine applies it for a user
-- with a role of its guard conditions: the activities' user Sys (036 FeedMappingActivity.GetUserName) is given the
-- Administrator role (adm.ui_role 1), which the guard names.
IF NOT EXISTS (SELECT * FROM adm.state_transition WHERE state_transition_id = 401)
BEGIN
    INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id)
        VALUES (401, 'Raise', 'Raise', 4, NULL, 1, 1, NULL, NULL)
    INSERT INTO adm.guard_condition (guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id) VALUES (401, 1, '1', 401)
END
IF NOT EXISTS (SELECT * FROM adm.ui_user_role WHERE username = N'Sys' AND roleid = 1)
    INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, N'Sys')
GO
