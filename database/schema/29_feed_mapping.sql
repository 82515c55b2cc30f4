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
-- The entity mapping_link of adm (the table of 10_rules_matching.sql; mdm.add_physical_entity, 14_model.sql):
-- 019 MappingExecutionManager reads its columns (DDLService.Schemas["adm"].Entities["mapping_link"]) to take them out
-- of the rows it inserts, and bulk copies the new links into its table.
CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'source_entity_id', 2, 1), (1, N'source_row_id', 2, 1),
    (2, N'source_unique_id', 1, 0), (3, N'destination_entity_id', 2, 1), (4, N'destination_row_id', 2, 1)
EXEC mdm.add_physical_entity N'adm', N'mapping_link', N'mapping_link_id'
DROP TABLE #attributes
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
