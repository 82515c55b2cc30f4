-- The application schema "adm" (app setting ApplicationSchemaName) in the metadata repository GalveVo, as the code looks
-- it up through 037 (DDLService.Schemas["adm"], ApplicationRepository): a schema of the type Physical only (the type
-- the history search, 027 HistoryHelper.GetSchemasForHistory, expects of "adm"), whose entities are its tables in the
-- database schema adm. Of those tables it describes what the site reads through the repository: the entity
-- composition_view_description (014 CompositionService reads a composition view's columns and a column's rule
-- version through it: composition_view_id, composition_attribute_name, column_name, column_order, rule_version_id),
-- with its key composition_view_description_id (is_primary, which a tag rule for distribution on an adm entity tags
-- by); the tag rules for distribution (rule type 37) offer the entities of this schema. Each row is added only when
-- missing.
EXEC mdm.add_schema N'adm', 1
GO
-- The entity composition_view_description of adm (mdm.add_physical_entity, 14_model.sql): the key group
-- pk_composition_view_description and the group composition_view_description_fact with the other columns.
CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'composition_view_id', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'column_name', 1, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (2, N'composition_attribute_name', 1, 0)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (3, N'column_order', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (4, N'rule_version_id', 2, 0)
EXEC mdm.add_physical_entity N'adm', N'composition_view_description', N'composition_view_description_id'
DROP TABLE #attributes
GO
