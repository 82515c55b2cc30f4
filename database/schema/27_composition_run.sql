-- What a composition run (CompositionActivity, 036, through 014 CompositionProcess) needs beyond the composition's
-- own entity, tables and history model, which its full save makes.
-- The entity override_applied of adm (the table of 10_rules_matching.sql; mdm.add_physical_entity, 14_model.sql):
-- CompositionEntityWriter queues the overrides a run applied in a table shaped like it and bulk inserts them.
CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'override_id', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'composition_view_id', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (2, N'composition_column_name', 1, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (3, N'source_row_id', 2, 1)
EXEC mdm.add_physical_entity N'adm', N'override_applied', N'override_applied_id'
DROP TABLE #attributes
GO
