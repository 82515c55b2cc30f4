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
-- in cdm_hdm (HistoricDataModelManager): its table in cdm_hdm_pdm, and over it the view and the functions that join the
-- entity's view by its key [TALLENEX ID], which only a logical schema gives (014 CompositionRuleManager.SaveComposition,
-- CreateHistoryStructure); the visualisation screens, the cell history, the manual exceptions and the override detail
-- read them. Laid out as 14_model.sql lays out ldm (mdm.add_logical_schema), cdm also of the type Composition (6).
EXEC mdm.add_logical_schema N'cdm'
GO
EXEC mdm.add_schema N'cdm', 6
GO
