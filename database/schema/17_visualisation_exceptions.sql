-- Exceptions and overrides screens (027 ExceptionDetail, OverrideDetail, StateToolbar, popManualException): the
-- state machine of composition exceptions (context 1, CompositionExceptionRaised) and composition overrides
-- (context 2, CompositionOverrideCreated). The screens send the transition commands of 017
-- ExceptionManagerService and 021 OverrideService (exception_submit_for_aproval, exception_approve,
-- exception_dismiss, override_add, override_reject); a transition without a from state raises the work item.
-- The plainest configuration: an exception is raised Active, then dismissed (Closed) or submitted with an overwrite
-- value and approved; an override is added Active and rejected (expired, Closed). The toolbar offers a transition
-- to the users of the roles of its guard conditions (type 1, Role): here the Administrator role (adm.ui_role 1).
-- The states may already be there from another screen's configuration; they are added only when missing.
IF NOT EXISTS (SELECT * FROM adm.state WHERE state_id = 1)
    INSERT INTO adm.state (state_id, state_name, prevent_object_update) VALUES (1, 'Active', 0)
GO
IF NOT EXISTS (SELECT * FROM adm.state WHERE state_id = 2)
    INSERT INTO adm.state (state_id, state_name, prevent_object_update) VALUES (2, 'Submitted', 0)
GO
IF NOT EXISTS (SELECT * FROM adm.state WHERE state_id = 3)
    INSERT INTO adm.state (state_id, state_name, prevent_object_update) VALUES (3, 'Closed', 1)
GO
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id)
    VALUES (101, 'Raise', 'Raise', 1, NULL, 1, 1, NULL, NULL)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id)
    VALUES (102, 'Submit', 'Submit', 1, 1, 2, 0, 'exception_submit_for_aproval', NULL)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id)
    VALUES (103, 'Dismiss', 'Dismiss', 1, 1, 3, 0, 'exception_dismiss', 2)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id)
    VALUES (104, 'Approve', 'Approve', 1, 2, 3, 1, 'exception_approve', 1)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id)
    VALUES (201, 'Add', 'Add', 2, NULL, 1, 1, 'override_add', NULL)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id)
    VALUES (202, 'Reject', 'Reject', 2, 1, 3, 0, 'override_reject', 3)
GO
INSERT INTO adm.guard_condition (guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id) VALUES (101, 1, '1', 101)
INSERT INTO adm.guard_condition (guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id) VALUES (102, 1, '1', 102)
INSERT INTO adm.guard_condition (guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id) VALUES (103, 1, '1', 103)
INSERT INTO adm.guard_condition (guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id) VALUES (104, 1, '1', 104)
INSERT INTO adm.guard_condition (guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id) VALUES (201, 1, '1', 201)
INSERT INTO adm.guard_condition (guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id) VALUES (202, 1, '1', 202)
GO

-- The composition schemas of the metadata repository (014 CompositionService.CompositionSchemaName "cdm" and its
-- history schema "cdm_hdm"): saving a composition creates its table and latest view through the logical schema cdm
-- (038 CompositionDataModelManager, a LogicalDataModelManager: tables in its physical schema cdm_pdm) and the history
-- in cdm_hdm (HistoricDataModelManager, a physical schema); the visualisation screens and the cell history read
-- them. In the repository of the app settings' ApplicationRepositoryName (GalveVo), laid out as
-- LogicalDataModelManager.AddSchema lays out a schema (logical + physical "<name>_pdm", extended property
-- physical_schema_id) with the extended property history_schema_id that names the history schema. Each row is added
-- only when missing, and the schemas only once the repository is there.
IF SCHEMA_ID('cdm') IS NULL EXEC('CREATE SCHEMA cdm')
GO
IF SCHEMA_ID('cdm_pdm') IS NULL EXEC('CREATE SCHEMA cdm_pdm')
GO
IF SCHEMA_ID('cdm_hdm') IS NULL EXEC('CREATE SCHEMA cdm_hdm')
GO
DECLARE @property_id bigint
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
IF NOT EXISTS (SELECT * FROM mdm.[_schema] WHERE schema_name = N'cdm')
    AND EXISTS (SELECT * FROM mdm.[_repository] WHERE repository_name = N'GalveVo')
BEGIN
    DECLARE @repository_id bigint, @cdm_id bigint, @pdm_id bigint, @hdm_id bigint, @id bigint, @value nvarchar(20)
    SELECT @repository_id = repository_id FROM mdm.[_repository] WHERE repository_name = N'GalveVo'

    -- A schema is an object of type Schema (1); its types are Physical 1, Logical 2, Historical 4, Composition 6.
    EXEC mdm.get_next_identifier NULL, @pdm_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@pdm_id, 1)
    INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@pdm_id, N'cdm_pdm', N'cdm_pdm', @repository_id)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @pdm_id, 1)

    EXEC mdm.get_next_identifier NULL, @hdm_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@hdm_id, 1)
    INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@hdm_id, N'cdm_hdm', N'cdm_hdm', @repository_id)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @hdm_id, 4)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @hdm_id, 1)

    EXEC mdm.get_next_identifier NULL, @cdm_id OUTPUT
    INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@cdm_id, 1)
    INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@cdm_id, N'cdm', N'cdm', @repository_id)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @cdm_id, 2)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@id, @cdm_id, 6)
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    SET @value = CAST(@pdm_id AS nvarchar(20))
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @cdm_id, property_id, @value FROM mdm.[_property] WHERE property_name = N'physical_schema_id'
    EXEC mdm.get_next_identifier NULL, @id OUTPUT
    SET @value = CAST(@hdm_id AS nvarchar(20))
    INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
        SELECT @id, @cdm_id, property_id, @value FROM mdm.[_property] WHERE property_name = N'history_schema_id'
END
GO
