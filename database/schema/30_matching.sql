-- What matching (020, the Matching program 033, the matching review ctlMatchingReview) needs of the metadata repository.
-- A data source made on the Acquisition screen (027 ctlAcquisition.CreateNewSchema) links its source schema to its
-- history schema "<name>_hdm" (Schema.HistorySchema, extended property history_schema_id), which the Extensibility
-- screen keeps the history of a new source entity in; the schema keeps the link only where
-- mdm._schema_type_object_type_property gives the property to its schema type, Source (3), for the object type Schema (1).
DECLARE @property_id bigint, @link_id bigint
SELECT @property_id = property_id FROM mdm.[_property] WHERE property_name = N'history_schema_id'
IF @property_id IS NULL
BEGIN
    EXEC mdm.get_next_identifier NULL, @property_id OUTPUT
    INSERT INTO mdm.[_property] (property_id, property_name, data_type_id) VALUES (@property_id, N'history_schema_id', 2)
END
IF NOT EXISTS (SELECT * FROM mdm.[_schema_type_object_type_property]
               WHERE schema_type_id = 3 AND object_type_id = 1 AND property_id = @property_id)
BEGIN
    EXEC mdm.get_next_identifier NULL, @link_id OUTPUT
    INSERT INTO mdm.[_schema_type_object_type_property] (schema_type_object_property_id, schema_type_id, object_type_id, property_id)
    VALUES (@link_id, 3, 1, @property_id)
END
GO
-- The entity override_row of the application schema adm, laid out as 24_exceptions.sql lays out override
-- (mdm.add_physical_entity): saving the override of a make/break action (021 OverrideService.SaveOverride ->
-- SaveHistory) looks both up through DDLService.Schemas["adm"].Entities; neither has a history entity, so no history
-- is written for them. Data types: Text 1, Number 2, Date 3, Boolean 4.
CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'override_id', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'row_id', 2, 1)
INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (2, N'entity_id', 2, 1)
EXEC mdm.add_physical_entity N'adm', N'override_row', N'override_row_id'
DROP TABLE #attributes
GO
