-- The logic engine's rules and parameters (part 043 LogicEngineAdmin, 019 mapping rule sets and groups), matching
-- and its overrides (020, 021), composition runs (004, 014), the state machine with its work items and exceptions
-- (025, 017) and tagging (026). Columns and types as the code reads and writes them; ids the code takes back with
-- SCOPE_IDENTITY() or leaves out of its inserts are identities, ids it passes in itself (mdm.get_next_identifier,
-- max + 1) are not.
IF SCHEMA_ID('adm_hdm') IS NULL EXEC('CREATE SCHEMA adm_hdm')
GO

-- Rules. A master rule is the lasting id (`insert ... default values`); every saved version is a row of adm.rules
-- under it, the enabled one being current. rule_type, result_type: ContractModel RuleType, ResultType.
-- Master ids start at 10: the logic engine's RulesCache holds its built-in rules under ids 1 to 9.
CREATE TABLE adm.master_rules (
    master_rule_id int IDENTITY(10,1) NOT NULL PRIMARY KEY
)
GO
CREATE TABLE adm.rules (
    rule_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    master_rule_id int NOT NULL,
    rule_name nvarchar(1000) NOT NULL,
    rule_type int NOT NULL,
    result_type int NOT NULL,
    not_result bit NOT NULL DEFAULT (0),
    data nvarchar(max) NULL,
    process nvarchar(256) NOT NULL DEFAULT (''),
    sub_process nvarchar(256) NOT NULL DEFAULT (''),
    priority int NOT NULL DEFAULT (0),
    sources nvarchar(max) NULL,
    expected_parameter_string nvarchar(max) NULL,
    label nvarchar(256) NULL,
    enabled bit NOT NULL DEFAULT (1),
    user_id nvarchar(256) NULL,
    version_create_date datetime NOT NULL DEFAULT (getdate())
)
GO
-- Children and parameters are read back in insert order (child_rule_id, rule_parameter_id).
-- parameter_type_id: ContractModel ParameterType (read back by an unboxing cast, so int).
CREATE TABLE adm.child_rules (
    child_rule_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    parent_rule_id int NOT NULL,
    child_rule nvarchar(max) NOT NULL,
    parameter_type_id int NOT NULL
)
GO
-- data holds values of any type (a rule name, a ResultType number, a flag, ...).
CREATE TABLE adm.rule_parameters (
    rule_parameter_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    rule_id int NOT NULL,
    result_type_id int NOT NULL,
    data sql_variant NULL,
    parameter_type_id int NOT NULL
)
GO
-- internal = 1: a system keyword (e.g. "ignore"), 0: a user keyword.
CREATE TABLE adm.rule_keywords (
    rule_keyword_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    rule_id int NOT NULL,
    keyword nvarchar(256) NOT NULL,
    internal bit NOT NULL DEFAULT (0)
)
GO
CREATE TABLE adm.rule_notes (
    rule_id int NOT NULL PRIMARY KEY,
    note nvarchar(max) NULL
)
GO
-- A rule's scopes: the tags (adm.tag) whose rows it applies to.
CREATE TABLE adm.rule_scopes (
    rule_id int NOT NULL,
    tag_id bigint NOT NULL,
    CONSTRAINT PK_rule_scopes PRIMARY KEY (rule_id, tag_id)
)
GO
-- Mapping rule sets (set_type 1) and the master rules assigned to them; rule groups of mapping rules.
CREATE TABLE adm.rule_set (
    ruleset_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ruleset_name nvarchar(256) NOT NULL,
    scope_id bigint NULL,
    source_entity_id bigint NULL,
    [sequence] int NOT NULL DEFAULT (0),
    set_type int NOT NULL DEFAULT (1),
    enabled bit NOT NULL DEFAULT (1),
    impersonate_entity_id bigint NULL
)
GO
CREATE TABLE adm.rule_set_assigment (
    ruleset_id bigint NOT NULL,
    rule_id bigint NOT NULL,
    CONSTRAINT PK_rule_set_assigment PRIMARY KEY (ruleset_id, rule_id)
)
GO
CREATE TABLE adm.rule_group (
    rule_group_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    rule_group_name nvarchar(256) NOT NULL
)
GO
CREATE TABLE adm.rule_group_assigment (
    rule_group_id bigint NOT NULL,
    rule_id bigint NOT NULL,
    CONSTRAINT PK_rule_group_assigment PRIMARY KEY (rule_group_id, rule_id)
)
GO
-- The rule versions a mapping process (the history log's mapping_process_id) ran.
CREATE TABLE adm.mapping_process_rule_link (
    mapping_process_rule_link_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    mapping_process_id bigint NOT NULL,
    rule_id bigint NOT NULL,
    conditional_rule_version_id bigint NULL
)
GO
-- Engine parameters: a new row per change (the old one disabled); the value is the serialized object with its
-- type's assembly-qualified name, no value row for a null value. result_type: ContractModel ResultType.
CREATE TABLE adm.engine_parameters (
    parameter_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(256) NOT NULL,
    result_type int NOT NULL,
    process nvarchar(256) NOT NULL DEFAULT (''),
    sub_process nvarchar(256) NOT NULL DEFAULT (''),
    machine_name nvarchar(256) NOT NULL DEFAULT (''),
    enabled bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE adm.engine_parameter_values (
    parameter_id int NOT NULL PRIMARY KEY,
    type_name nvarchar(max) NULL,
    value xml NULL
)
GO

-- Matching. A bucket groups the rows (ac_id) of one entity that a matching rule (master rule id) found equal;
-- bucket ids are max + 1, set by the code. garbage_bucket = 1: rows no rule could match.
CREATE TABLE adm.bucket_no_hash (
    bucket_id bigint NOT NULL PRIMARY KEY,
    entity_id bigint NOT NULL,
    matching_rule_id int NOT NULL,
    garbage_bucket bit NOT NULL DEFAULT (0)
)
GO
-- The attribute values a bucket was made from. The code inserts into it without a column list, in this order.
CREATE TABLE adm.bucket_attribute_value (
    bucket_id bigint NOT NULL,
    attribute_id bigint NOT NULL,
    attribute_value nvarchar(max) NULL,
    parent_rule_id int NULL,
    rule_id int NULL,
    CONSTRAINT PK_bucket_attribute_value PRIMARY KEY (bucket_id, attribute_id)
)
GO
-- One row per row in a bucket: the parent (matching) and child rule versions that put it there and the quality
-- (status_id, adm.matching_status); actioned = 1 when a make/break/confirm/disregard override put it there.
CREATE TABLE adm.match_no_hash (
    match_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    bucket_id bigint NOT NULL,
    ac_id bigint NOT NULL,
    parent_rule_id int NOT NULL,
    rule_id int NOT NULL,
    status_id int NOT NULL,
    actioned bit NOT NULL DEFAULT (0),
    bucket_is_active bit NOT NULL DEFAULT (1)
)
GO
-- The match qualities, numbered as 020 MatchRule.QualityType.
CREATE TABLE adm.matching_status (
    status_id int NOT NULL PRIMARY KEY,
    status nvarchar(50) NOT NULL,
    sort_order int NOT NULL
)
GO
INSERT INTO adm.matching_status (status_id, status, sort_order) VALUES (1, 'Good Match', 1)
INSERT INTO adm.matching_status (status_id, status, sort_order) VALUES (2, 'Fair Match', 2)
INSERT INTO adm.matching_status (status_id, status, sort_order) VALUES (3, 'Poor Match', 3)
INSERT INTO adm.matching_status (status_id, status, sort_order) VALUES (4, 'Fail Match', 4)
INSERT INTO adm.matching_status (status_id, status, sort_order) VALUES (999, 'Garbage Match', 5)
GO
-- A matching override's action. match_action_type_id: ContractModel MatchActionType; ids passed in by the code.
CREATE TABLE adm.match_action (
    match_action_id bigint NOT NULL PRIMARY KEY,
    match_action_type_id int NOT NULL,
    match_to_row_id bigint NULL,
    push_to_quality_status int NULL,
    source_bucket_id bigint NULL,
    destination_bucket_id bigint NULL
)
GO
-- The data source each LDM row came from (partial matching compares sources).
CREATE TABLE adm.row_source (
    ac_id bigint NOT NULL,
    source_id bigint NOT NULL,
    CONSTRAINT PK_row_source PRIMARY KEY (ac_id, source_id)
)
GO
-- Which source row (of which source entity) each destination row was mapped from.
CREATE TABLE adm.mapping_link (
    mapping_link_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    source_entity_id bigint NOT NULL,
    source_row_id bigint NOT NULL,
    source_unique_id nvarchar(max) NULL,
    destination_entity_id bigint NOT NULL,
    destination_row_id bigint NOT NULL
)
GO
-- Overrides (021 OverrideService): ids passed in by the code. process_id: the process (e.g. the matching rule)
-- the override belongs to; activity_id: ContractModel ActivityType (adm.activities); source_rule_id: a master
-- rule id.
CREATE TABLE adm.override (
    override_id bigint NOT NULL PRIMARY KEY,
    process_id bigint NOT NULL,
    process_name nvarchar(256) NULL,
    target_attribute_name nvarchar(256) NULL,
    override_rule_id int NULL,
    description nvarchar(max) NULL,
    active_date datetime NOT NULL,
    expire_date datetime NULL,
    expire_user nvarchar(256) NULL,
    source_data_change bit NOT NULL DEFAULT (0),
    original_value nvarchar(max) NULL,
    active bit NOT NULL DEFAULT (1),
    source_rule_id int NULL,
    source_rule_name nvarchar(1000) NULL,
    created_datetime datetime NOT NULL DEFAULT (getdate()),
    created_user nvarchar(256) NULL,
    last_updated_datetime datetime NULL,
    last_updated_user nvarchar(256) NULL,
    activity_id int NOT NULL,
    exception_id bigint NULL,
    match_action_id bigint NULL,
    row_versioning_flag bit NULL DEFAULT (0)
)
GO
CREATE TABLE adm.override_row (
    override_row_id bigint NOT NULL PRIMARY KEY,
    override_id bigint NOT NULL,
    row_id bigint NOT NULL,
    entity_id bigint NOT NULL
)
GO
-- The overrides a composition run applied, per view, source row and column; adm_hdm holds the history copy.
CREATE TABLE adm.override_applied (
    override_applied_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    override_id bigint NOT NULL,
    composition_view_id bigint NOT NULL,
    composition_column_name nvarchar(256) NOT NULL,
    source_row_id bigint NOT NULL
)
GO
CREATE TABLE adm_hdm.override_applied (
    override_applied_id bigint NOT NULL PRIMARY KEY,
    override_id bigint NOT NULL,
    composition_view_id bigint NOT NULL,
    composition_column_name nvarchar(256) NOT NULL,
    source_row_id bigint NOT NULL
)
GO

-- Composition runs: one view per run of a composition (its master rule id); the newest is active.
-- composition_version_id: the rule version that ran. Ids passed in by the code.
CREATE TABLE adm.composition_view (
    composition_view_id bigint NOT NULL PRIMARY KEY,
    composition_id bigint NOT NULL,
    create_date datetime NOT NULL,
    active bit NOT NULL DEFAULT (0),
    note nvarchar(max) NULL,
    composition_version_id bigint NOT NULL,
    label nvarchar(256) NULL,
    history_log_id bigint NULL
)
GO
CREATE TABLE adm.composition_view_description (
    composition_view_description_id bigint NOT NULL PRIMARY KEY,
    composition_view_id bigint NOT NULL,
    column_name nvarchar(256) NOT NULL,
    composition_attribute_name nvarchar(256) NULL,
    column_order int NOT NULL,
    rule_version_id int NULL
)
GO
CREATE TABLE adm.composition_view_value (
    composition_view_value_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    composition_view_id bigint NOT NULL,
    bucket_id bigint NOT NULL,
    column_name nvarchar(256) NOT NULL,
    column_order int NOT NULL,
    column_value nvarchar(max) NULL
)
GO
-- The composition view a scheduled plan task produced (-1 until its composition has run).
CREATE TABLE adm.scheduler_link (
    scheduler_link_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    plan_task_id bigint NOT NULL,
    composition_view_id bigint NOT NULL DEFAULT (-1),
    create_date datetime NOT NULL DEFAULT (getdate()),
    last_update_date datetime NULL
)
GO

-- The state machine (025): contexts (ContractModel ContextType), states and the transitions between them (a
-- NULL from_state_id starts a work item), guard conditions (guard_condition_type_id: GuardConditionType; the value
-- is e.g. a ui_role id), and the work items that move through them (object_id: the exception or override).
CREATE TABLE adm.context (
    context_id bigint NOT NULL PRIMARY KEY,
    context_name nvarchar(256) NOT NULL,
    use_for_eyes bit NULL
)
GO
INSERT INTO adm.context (context_id, context_name) VALUES (1, 'CompositionExceptionRaised')
INSERT INTO adm.context (context_id, context_name) VALUES (2, 'CompositionOverrideCreated')
INSERT INTO adm.context (context_id, context_name) VALUES (3, 'Matching')
INSERT INTO adm.context (context_id, context_name) VALUES (4, 'MappingExceptionRaised')
INSERT INTO adm.context (context_id, context_name) VALUES (5, 'States')
INSERT INTO adm.context (context_id, context_name) VALUES (6, 'FinalForProceess')
INSERT INTO adm.context (context_id, context_name) VALUES (7, 'Releasing')
GO
-- Column order matters: the code reads `s.*` by position (id, name, flag).
CREATE TABLE adm.state (
    state_id int NOT NULL PRIMARY KEY,
    state_name nvarchar(256) NOT NULL,
    prevent_object_update bit NOT NULL DEFAULT (0)
)
GO
CREATE TABLE adm.state_transition_bulk_operation (
    bulk_operation_id int NOT NULL PRIMARY KEY,
    bulk_operation_name nvarchar(50) NOT NULL,
    bulk_operation_label nvarchar(256) NOT NULL
)
GO
INSERT INTO adm.state_transition_bulk_operation (bulk_operation_id, bulk_operation_name, bulk_operation_label) VALUES (1, 'Approve', 'Approve')
INSERT INTO adm.state_transition_bulk_operation (bulk_operation_id, bulk_operation_name, bulk_operation_label) VALUES (2, 'Dismiss', 'Dismiss')
INSERT INTO adm.state_transition_bulk_operation (bulk_operation_id, bulk_operation_name, bulk_operation_label) VALUES (3, 'Reject', 'Reject')
INSERT INTO adm.state_transition_bulk_operation (bulk_operation_id, bulk_operation_name, bulk_operation_label) VALUES (4, 'Cancel', 'Cancel')
GO
CREATE TABLE adm.state_transition (
    state_transition_id bigint NOT NULL PRIMARY KEY,
    transition_name nvarchar(256) NOT NULL,
    transition_label nvarchar(256) NOT NULL,
    context_id bigint NOT NULL,
    from_state_id int NULL,
    to_state_id int NULL,
    default_transition bit NOT NULL DEFAULT (0),
    transition_command nvarchar(256) NULL,
    bulk_operation_id int NULL,
    ui_hidden bit NOT NULL DEFAULT (0)
)
GO
CREATE TABLE adm.guard_condition (
    guard_condition_id bigint NOT NULL PRIMARY KEY,
    guard_condition_type_id int NOT NULL,
    guard_condition_value nvarchar(256) NOT NULL,
    state_transition_id bigint NOT NULL
)
GO
CREATE TABLE adm.workitem (
    workitem_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    context_id bigint NOT NULL,
    object_id bigint NOT NULL,
    current_state_id int NOT NULL,
    note nvarchar(max) NULL,
    activity_id int NOT NULL,
    date_created datetime NOT NULL,
    message nvarchar(max) NULL,
    last_updated_date datetime NOT NULL,
    last_updated_user nvarchar(256) NULL,
    identifier nvarchar(256) NULL,
    error_message nvarchar(max) NULL,
    row_versioning_flag bit NULL DEFAULT (0)
)
GO

-- Exceptions (017 ExceptionManagerService). exception_type_id: ContractModel ExceptionType; severity:
-- adm.exception_severity, numbered as ContractModel ExceptionSeverity; activity_id: ActivityType.
CREATE TABLE adm.exception_severity (
    exception_severity_id bigint NOT NULL PRIMARY KEY,
    severity_name nvarchar(50) NOT NULL
)
GO
INSERT INTO adm.exception_severity (exception_severity_id, severity_name) VALUES (0, 'None')
INSERT INTO adm.exception_severity (exception_severity_id, severity_name) VALUES (1, 'Info_Only')
INSERT INTO adm.exception_severity (exception_severity_id, severity_name) VALUES (2, 'Warning')
INSERT INTO adm.exception_severity (exception_severity_id, severity_name) VALUES (3, 'Action Required')
INSERT INTO adm.exception_severity (exception_severity_id, severity_name) VALUES (4, 'Critical')
INSERT INTO adm.exception_severity (exception_severity_id, severity_name) VALUES (5, 'Error')
GO
-- A severity (context_id) whose exceptions need action (action = 1).
CREATE TABLE adm.require_action (
    context_id bigint NOT NULL PRIMARY KEY,
    action bit NOT NULL DEFAULT (0)
)
GO
CREATE TABLE adm.exception_entry (
    exception_entry_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    activity_id int NOT NULL,
    exception_type_id bigint NOT NULL,
    exception_severity_id bigint NOT NULL,
    target_entity_id bigint NULL,
    target_attribute_id bigint NULL,
    source_entity_id bigint NULL,
    source_attribute_id bigint NULL,
    source_row_id bigint NULL,
    source_row_primary_key nvarchar(max) NULL,
    rule_id int NULL,
    exception_message nvarchar(max) NULL,
    exception_info nvarchar(max) NULL,
    composition_name nvarchar(256) NULL,
    composition_column_name nvarchar(256) NULL,
    additional_attributes nvarchar(max) NULL,
    composition_id bigint NULL,
    composition_view_id bigint NULL,
    output_value nvarchar(max) NULL,
    date_raised datetime NULL,
    assigned_to nvarchar(256) NULL,
    comment nvarchar(max) NULL,
    overwrite_value nvarchar(max) NULL,
    overwrite_user nvarchar(256) NULL,
    overwrite_date datetime NULL,
    last_updated_date datetime NULL,
    last_updated_user nvarchar(256) NULL
)
GO

-- Tagging (026): tag types with their lookup values, tags, the tag rules that pick an entity's rows by a where
-- clause (rule_type_id: the kind of rule), and the rows each rule tagged.
CREATE TABLE adm.tag_type (
    tag_type_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tag_type_name nvarchar(256) NOT NULL,
    locked bit NOT NULL DEFAULT (0)
)
GO
CREATE TABLE adm.tag_lookup (
    tag_lookup_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tag_type_id bigint NOT NULL,
    tag_lookup_value nvarchar(256) NOT NULL
)
GO
CREATE TABLE adm.tag (
    tag_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tag_type_id bigint NOT NULL,
    tag_label nvarchar(256) NOT NULL,
    tag_data nvarchar(max) NOT NULL
)
GO
CREATE TABLE adm.tag_rule (
    tag_rule_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    entity_name nvarchar(256) NOT NULL,
    where_clause nvarchar(max) NOT NULL,
    tag_id bigint NOT NULL,
    active bit NOT NULL DEFAULT (1),
    rule_type_id int NOT NULL DEFAULT (0),
    tag_rule_name nvarchar(256) NOT NULL
)
GO
-- TaggerService inserts (entity_name, ac_id, tag_rule_id, '1') without a column list: those four come first,
-- the key last (left to the identity).
CREATE TABLE adm.tag_data (
    entity_name nvarchar(256) NOT NULL,
    ac_id bigint NOT NULL,
    tag_rule_id bigint NOT NULL,
    active bit NOT NULL DEFAULT (1),
    tag_data_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY
)
GO
