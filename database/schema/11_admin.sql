-- The application's administration tables: the process log (part 028 LoggingManager, read by 046 DashBoardHelper),
-- version parameters (013 VersionInformation), file locations, FTP locations, file formats and import definitions
-- (018 ImportHelpers), distribution definitions with their exception handling (002, 041), schedule plans (012),
-- visualisations (011 LINQ model), security data requests (015), processing tasks and schedule times (044), dashboard
-- scripts and process permissions (027), with the adm.sp_helper_* procedures that 013's DataAccessGenericHelper calls.
-- The helper fills an object from every column named by its [DataField] properties and passes every writable one as a
-- parameter, so each read returns exactly those columns (long = bigint, int = int, bool = bit, char = nvarchar(1)) and
-- each insert or update takes exactly those parameters; an insert returns the new id as its one result value.

-- One row per process run: inserted as Started, updated with counts, end time and duration when the run ends.
CREATE TABLE adm.process_log (
    log_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    process_name nvarchar(256) NULL,
    data_source_name nvarchar(512) NULL,
    status nvarchar(50) NULL,
    exception_count int NULL,
    insert_count bigint NULL,
    update_count bigint NULL,
    start_time datetime NULL,
    end_time datetime NULL,
    alert_severity int NULL,
    alert_desc nvarchar(max) NULL,
    time_logged datetime NULL,
    duration nvarchar(50) NULL
)
GO
-- Named values; the version shown is made of the rows 'major', 'minor' and 'build'.
CREATE TABLE adm.parameter (
    parameter_name nvarchar(256) NOT NULL PRIMARY KEY,
    parameter_value nvarchar(max) NULL
)
GO
-- The release interval units of an exception distribution, numbered as 013's TimePeriodEnum.
CREATE TABLE adm.distribution_interval_period (
    time_period_id bigint NOT NULL PRIMARY KEY,
    time_period_name nvarchar(50) NOT NULL,
    time_period_label nvarchar(50) NOT NULL
)
GO
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (1, 'Millisecond', 'Milliseconds')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (2, 'Second', 'Seconds')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (3, 'Minute', 'Minutes')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (4, 'Hour', 'Hours')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (5, 'Day', 'Days')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (6, 'Week', 'Weeks')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (7, 'Month', 'Months')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (8, 'Quarter', 'Quarters')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (9, 'Semester', 'Semesters')
INSERT INTO adm.distribution_interval_period (time_period_id, time_period_name, time_period_label) VALUES (10, 'Year', 'Years')
GO
-- The source rows a distribution has already written for a worker (041 CompositionDistributor's delta filter).
CREATE TABLE adm.distributed_row (
    distribution_id bigint NOT NULL,
    worker_id bigint NOT NULL,
    row_id bigint NOT NULL,
    output_file_name nvarchar(255) NULL,
    PRIMARY KEY (distribution_id, worker_id, row_id)
)
GO
-- Stored data definitions (046 DataDefinitionAdmin).
CREATE TABLE adm.data_definition (
    data_definition_id int NOT NULL PRIMARY KEY,
    data_source_group nvarchar(256) NULL,
    data_source nvarchar(256) NULL
)
GO

-- Folders files are read from or written to.
CREATE TABLE adm.File_location (
    location_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    location_name nvarchar(100) NOT NULL,
    enabled bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE adm.Ftp_location (
    location_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(256) NULL,
    host_name nvarchar(256) NULL,
    user_name nvarchar(256) NULL,
    password nvarchar(256) NULL,
    ftp_folder_name nvarchar(512) NULL,
    port nvarchar(10) NULL,
    zip_flag bit NOT NULL DEFAULT (0),
    decryption_key nvarchar(max) NULL,
    encryption_type nvarchar(50) NULL,
    unzip_first_flag bit NOT NULL DEFAULT (0),
    mode nvarchar(50) NULL,
    uuencode bit NOT NULL DEFAULT (0),
    enabled bit NOT NULL DEFAULT (1)
)
GO
-- The file types, numbered as 018's ImportDataFileFormatTypeAdmin.FileFormatType ("keep these in sync"); visibility as
-- its FileFormatVisibility: 0 hidden, 1 acquisition, 2 distribution, 3 both (distribution writes delimited files and
-- database tables).
CREATE TABLE adm.File_Format_Type (
    file_type_id bigint NOT NULL PRIMARY KEY,
    type_name nvarchar(50) NOT NULL,
    type_visibility int NOT NULL DEFAULT (0)
)
GO
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (0, 'XML', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (1, 'FlatTextFile', 3)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (2, 'BPS', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (3, 'RDSS_XML', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (4, 'Excel', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (5, 'CSV', 3)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (6, 'PDF', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (7, 'BloombergBackOffice', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (8, 'BloombergBackOfficeCorax', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (9, 'BloombergBackOfficePriceCorrections', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (10, 'None', 0)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (11, 'BloombergBackOfficeCalendar', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (12, 'FixedLength', 1)
INSERT INTO adm.File_Format_Type (file_type_id, type_name, type_visibility) VALUES (13, 'DatabaseTable', 3)
GO
-- file_sub_type: 018's ImportFlatFile.ImportFileTypes; file_format_visibility as type_visibility above.
CREATE TABLE adm.File_format (
    file_format_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    description nvarchar(256) NULL,
    file_type_Id bigint NOT NULL DEFAULT (0),
    file_sub_type bigint NULL,
    header_row int NULL,
    data_row int NULL,
    ignore_after_row int NULL,
    has_header bit NOT NULL DEFAULT (0),
    file_start_identifier nvarchar(256) NULL,
    file_end_identifier nvarchar(256) NULL,
    row_start_identifier nvarchar(256) NULL,
    row_end_identifier nvarchar(256) NULL,
    header_rows_to_ignore int NULL,
    trailer_rows_to_ignore int NULL,
    xsd_file_path nvarchar(512) NULL,
    xslt_file_path nvarchar(512) NULL,
    header_delimiter nvarchar(1) NULL,
    body_delimiter nvarchar(1) NULL,
    file_format_visibility int NOT NULL DEFAULT (0),
    text_qualifier nvarchar(10) NULL
)
GO
-- Fixed-length layouts: a record type (record_type_code NULL for a single-record-type file) and its fields.
CREATE TABLE adm.File_Record_Types (
    file_record_type_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    record_type_code nvarchar(50) NULL,
    total_length int NULL
)
GO
CREATE TABLE adm.File_Layouts (
    file_layout_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    file_record_type_id bigint NOT NULL,
    field_number int NOT NULL,
    field_name nvarchar(256) NULL,
    field_data_type_id bigint NULL,
    record_type_ind bit NOT NULL DEFAULT (0),
    field_start int NULL,
    field_length int NULL,
    [precision] int NULL,
    scale int NULL
)
GO
CREATE TABLE adm.File_Format_Record_Type (
    file_format_id bigint NOT NULL PRIMARY KEY,
    file_record_type_id bigint NOT NULL
)
GO
-- An import feed: where its files come from, their format, the schema and tables they load and the rules applied.
-- Removing one marks it deleted (and disabled).
CREATE TABLE adm.File_Import_Definition (
    file_import_definition_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    schema_id bigint NULL,
    file_import_definition nvarchar(50) NOT NULL,
    file_name_filter nvarchar(50) NOT NULL,
    file_exclusion_filter nvarchar(50) NULL,
    file_format_id bigint NULL,
    file_location_id bigint NULL,
    ftp_location_id bigint NULL,
    import_type nchar(10) NULL,
    staging_table_name nvarchar(256) NULL,
    source_table_name nvarchar(256) NULL,
    match_rule_id bigint NULL,
    post_processing_rule_id bigint NULL,
    scope_rule_id bigint NULL,
    enabled bit NULL,
    deleted bit NOT NULL DEFAULT (0),
    post_processing_rule nvarchar(max) NULL,
    scope_rule nvarchar(max) NULL,
    external_reference nvarchar(256) NULL,
    ignore_history bit NOT NULL DEFAULT (0),
    import_file_overwrite bit NOT NULL DEFAULT (0),
    database_connection nvarchar(max) NULL
)
GO
-- The definitions tagged for distribution (018 ImportDataFileImportDefinitionAdmin.IsInUse).
CREATE TABLE dbo.Definition_Tag (
    definition_tag_id bigint NOT NULL PRIMARY KEY
)
GO

-- How a distribution holds back records with exceptions of the chosen severities, and when it releases them
-- (release_interval_period: adm.distribution_interval_period).
CREATE TABLE adm.exception_distribution (
    exception_distribution_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    hold_all_records bit NOT NULL DEFAULT (0),
    exception_actioned_status_id bigint NULL,
    release_all_valid_records bit NOT NULL DEFAULT (0),
    release_interval bigint NULL,
    release_interval_period bigint NULL
)
GO
CREATE TABLE adm.exception_distribution_severity (
    exception_distribution_id bigint NOT NULL,
    exception_severity_id bigint NOT NULL,
    PRIMARY KEY (exception_distribution_id, exception_severity_id)
)
GO
-- An outgoing file of a composition: its format, where it goes (folder, FTP or database) and its exception handling.
CREATE TABLE adm.File_distribution_definition (
    file_distribution_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    composition_id bigint NOT NULL,
    file_distribution_name nvarchar(256) NULL,
    file_format_id bigint NOT NULL,
    short_description nvarchar(max) NULL,
    file_location_id bigint NULL,
    ftp_location_id bigint NULL,
    post_processing_rule_id bigint NULL,
    scope_rule_id bigint NULL,
    definition_tag_id bigint NULL,
    subscription_id bigint NULL,
    exception_distribution_id bigint NULL,
    tag_type_id bigint NULL,
    database_connection nvarchar(max) NULL
)
GO

-- Schedule plans (schedule_plan_type 'import' or 'distribution'), their tasks (an import definition or a distribution),
-- the weekdays a task runs on and its start times (task_schedule_type: 0 composition, 1 distribution). Times are kept
-- as the text the site shows, e.g. '2:05 PM'.
CREATE TABLE adm.Schedule_Plan (
    schedule_plan_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    schedule_plan_desc nvarchar(256) NULL,
    schedule_plan_type nvarchar(50) NULL
)
GO
CREATE TABLE adm.Plan_Tasks (
    plan_task_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    schedule_plan_id bigint NOT NULL,
    sequence int NOT NULL DEFAULT (0),
    file_definition_id bigint NULL,
    file_distribution_id bigint NULL,
    interval int NOT NULL DEFAULT (0),
    retries int NOT NULL DEFAULT (0),
    enabled bit NOT NULL DEFAULT (1),
    immediate bit NOT NULL DEFAULT (0),
    deleted bit NOT NULL DEFAULT (0)
)
GO
CREATE TABLE adm.Days (
    day_id bigint NOT NULL PRIMARY KEY,
    day_desc nvarchar(20) NOT NULL
)
GO
INSERT INTO adm.Days (day_id, day_desc) VALUES (1, 'Monday')
INSERT INTO adm.Days (day_id, day_desc) VALUES (2, 'Tuesday')
INSERT INTO adm.Days (day_id, day_desc) VALUES (3, 'Wednesday')
INSERT INTO adm.Days (day_id, day_desc) VALUES (4, 'Thursday')
INSERT INTO adm.Days (day_id, day_desc) VALUES (5, 'Friday')
INSERT INTO adm.Days (day_id, day_desc) VALUES (6, 'Saturday')
INSERT INTO adm.Days (day_id, day_desc) VALUES (7, 'Sunday')
GO
CREATE TABLE adm.Task_Days (
    task_days_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    plan_task_id bigint NOT NULL,
    day_id bigint NOT NULL
)
GO
CREATE TABLE adm.Task_Schedule (
    task_schedule_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    plan_task_id bigint NOT NULL,
    start_time nvarchar(50) NULL,
    load_time nvarchar(50) NULL,
    timezone nvarchar(256) NULL,
    GMT_start_time nvarchar(50) NULL,
    autoadjusted_dl_saving bit NOT NULL DEFAULT (0),
    task_schedule_type int NOT NULL DEFAULT (0)
)
GO

-- Visualisations (011's LINQ model): the entity shown, its columns, the values typed in for data-input views and the
-- import definitions feeding them.
CREATE TABLE adm.visualization (
    visualization_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    visualization_name nvarchar(256) NOT NULL,
    entity_name nvarchar(256) NOT NULL,
    entity_schema_name nvarchar(256) NULL,
    is_source bit NOT NULL,
    is_data_input bit NOT NULL
)
GO
CREATE TABLE adm.visualization_column (
    visualization_column_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    visualization_id int NOT NULL,
    entity_name nvarchar(256) NOT NULL,
    attribute_name nvarchar(256) NOT NULL,
    attribute_group nvarchar(256) NOT NULL,
    column_order int NOT NULL,
    column_sort int NULL,
    column_data_type int NOT NULL,
    column_data_format nvarchar(50) NULL,
    column_search bit NULL
)
GO
CREATE TABLE adm.visualization_value (
    visualization_value_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    visualization_row_id int NOT NULL,
    visualization_column_id int NOT NULL,
    value nvarchar(256) NOT NULL
)
GO
CREATE TABLE adm.visualization_fid (
    visualization_fid_id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    visualization_id int NOT NULL,
    entity_name nvarchar(256) NOT NULL,
    file_import_definition_id bigint NOT NULL
)
GO

-- Security data requests (part 015): request templates (connection = the adm.Ftp_location they are sent through) with
-- their Bloomberg or Reuters settings, shown attributes, header options and reply fields, the lookups those settings
-- pick from, and the log of request files written.
CREATE TABLE adm.security_request_form_template (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    schema_name nvarchar(256) NULL,
    connection bigint NULL,
    form_name nvarchar(256) NULL,
    inactive bit NULL DEFAULT (0)
)
GO
CREATE TABLE adm.security_request_form_program (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_form_replyfile (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_form_template_bloomberg (
    security_request_form_template_id int NOT NULL PRIMARY KEY,
    security_request_form_program_id int NULL,
    reply_file int NULL,
    firm_name nvarchar(256) NULL,
    file_type nvarchar(50) NULL,
    secid_attributeLookupId bigint NULL,
    yellowkey_attributeLookupId bigint NULL,
    default_secid nvarchar(256) NULL,
    default_yellowkey nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_reuters_input_list (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    description nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_reuters_schedule (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    description nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_reuters_report_template (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    description nvarchar(256) NULL
)
GO
-- input_list_action: 1 append, 2 replace (ContractModel InputListActions).
CREATE TABLE adm.security_request_form_template_reuters (
    security_request_form_template_id int NOT NULL PRIMARY KEY,
    security_request_reuters_input_list_id int NULL,
    input_list_action int NULL,
    security_request_reuters_schedule_id int NULL,
    security_request_reuters_report_template_id int NULL,
    identifier_type_attributeLookupId bigint NULL,
    default_identifier_type nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_form_template_attributes (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    security_request_form_template_id int NOT NULL,
    field_name nvarchar(256) NULL,
    field_label nvarchar(256) NULL,
    show bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE adm.security_request_form_template_header_options (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    security_request_form_template_id int NOT NULL,
    [option] nvarchar(256) NULL,
    [value] nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_form_template_fields (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    security_request_form_template_id int NOT NULL,
    reply_field nvarchar(256) NULL
)
GO
CREATE TABLE adm.security_request_log (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    file_name nvarchar(512) NULL,
    [timestamp] datetime NULL
)
GO

-- The logic engine's processing tasks and schedule times (part 044): saving one disables the enabled row of the same
-- name and adds a new one.
CREATE TABLE dbo.cfg_processing_tasks (
    task_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(256) NOT NULL,
    task_name nvarchar(256) NULL,
    decryption_key nvarchar(max) NULL,
    enabled bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE dbo.cfg_schedule_times (
    time_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(256) NOT NULL,
    time_zone nvarchar(256) NULL,
    start_time datetime NOT NULL,
    end_time datetime NULL,
    retry_interval int NULL,
    enabled bit NOT NULL DEFAULT (1)
)
GO

-- The dashboard's charts and gauges (027 ctlChart, ctlGauge): titles and the SQL whose result they plot.
CREATE TABLE adm.dashboard_script (
    DashboardDataID int NOT NULL PRIMARY KEY,
    DashboardTitle nvarchar(256) NULL,
    DashboardSubTitle nvarchar(256) NULL,
    DashboardSQL nvarchar(max) NULL
)
GO
-- The processes whose use is granted per role in adm.ui_permission (processId), named by the mnemotecnics of 027's
-- ProcessPermission.Mnemotecnics; role 1 (Administrator) is granted all of them.
CREATE TABLE adm.ui_process (
    processId int NOT NULL PRIMARY KEY,
    mnemotecnic nvarchar(256) NOT NULL,
    processdesc nvarchar(256) NULL
)
GO
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (1, 'Acquisition.View', 'View Acquisition - Phase in the Transfer Service')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (2, 'AcquisitionRule.Create', 'Create New Acquisition Rule')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (3, 'Administration.RunReport', 'Generate Report')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (4, 'Composition.CreateOrEdit', 'Create A New Composition')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (5, 'Composition.View', 'View Composition')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (6, 'Exception.Overwrite', 'Overwrite')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (7, 'Exception.View', 'View Exceptions Handling')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (8, 'ExtensibilityRule.Create', 'Create New Extensibility Rule')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (9, 'ExtensibilityRule.Run', 'Can Run Extensibility Rules (Via Overwrite)')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (10, 'ExtensibilityRule.View', 'View Extensibility')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (11, 'Import.Create', 'Create New Import')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (12, 'Import.View', 'View Imports')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (13, 'Lookup.Create', 'Edit Reference Data/Create New Value List')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (14, 'MappingRule.CreateOrEdit', 'Create New Mapping Rule')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (15, 'MappingRule.View', 'View Mapping Rules')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (16, 'MatchingRule.CreateOrEdit', 'Create New Matching Rule')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (17, 'MatchingRule.View', 'View Matching Rules')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (18, 'OverrideRules.Create', 'Create New Override Rule')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (19, 'ReferenceData.View', 'View Reference Data')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (20, 'Schedule.Create', 'Create New Schedule')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (21, 'Schedule.View', 'View Schedules')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (22, 'SysAdmin.ApplyPatch', 'Apply Patches')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (23, 'SysAdmin.View', 'Access To System Administration Area')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (24, 'Tag.Create', 'Create New Rules')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (25, 'User.Create', 'Create New User From Administration')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (26, 'User.Delete', 'Delete User From Administration')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (27, 'User.Grant', 'Allow New Process To User Role From Administration')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (28, 'User.View', 'Access Administration - User Management')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (29, 'Visualisation.Edit', 'Edit Visualisation Properties')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (30, 'Visualisation.View', 'View Visualisation')
INSERT INTO adm.ui_process (processId, mnemotecnic, processdesc) VALUES (31, 'Workflow.ViewLog', 'View Log (View Comments Etc)')
GO
INSERT INTO adm.ui_permission (roleId, processId) SELECT 1, processId FROM adm.ui_process
GO
-- @IsAllowed is 1 when one of the user's roles is granted the process named @ProcessMnemotecnic, else 0.
CREATE PROCEDURE adm.spUI_IsPermissionGrantedForUser
    @UserName nvarchar(256),
    @ProcessMnemotecnic nvarchar(256),
    @IsAllowed bit OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT * FROM adm.ui_process p
               INNER JOIN adm.ui_permission pe ON pe.processId = p.processId
               INNER JOIN adm.ui_user_role ur ON ur.roleid = pe.roleId
               WHERE p.mnemotecnic = @ProcessMnemotecnic AND ur.username = @UserName)
        SET @IsAllowed = 1
    ELSE
        SET @IsAllowed = 0
END
GO

-- File locations (018 ImportDataFileLocationAdmin). The list holds the enabled ones.
CREATE PROCEDURE adm.sp_helper_get_FileLocations
AS
BEGIN
    SET NOCOUNT ON
    SELECT location_id, location_name, enabled FROM adm.File_location WHERE enabled = 1 ORDER BY location_name
END
GO
CREATE PROCEDURE adm.sp_helper_get_FileLocation
    @location_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT location_id, location_name, enabled FROM adm.File_location WHERE location_id = @location_id
END
GO
CREATE PROCEDURE adm.sp_helper_insert_FileLocation
    @location_id bigint,
    @location_name nvarchar(100),
    @enabled bit
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.File_location (location_name, enabled) VALUES (@location_name, @enabled)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS location_id
END
GO
CREATE PROCEDURE adm.sp_helper_update_FileLocation
    @location_id bigint,
    @location_name nvarchar(100),
    @enabled bit
AS
BEGIN
    UPDATE adm.File_location SET location_name = @location_name, enabled = @enabled WHERE location_id = @location_id
END
GO
-- File formats (018 ImportDataFileFormatAdmin, ImportDataFileFormatTypeAdmin), with their type's name.
CREATE PROCEDURE adm.sp_helper_get_FileFormats
AS
BEGIN
    SET NOCOUNT ON
    SELECT ff.file_format_id, ff.description, ff.file_type_Id, ff.file_sub_type, ff.header_row, ff.data_row,
        ff.ignore_after_row, ff.has_header, ff.file_start_identifier, ff.file_end_identifier, ff.row_start_identifier,
        ff.row_end_identifier, ff.header_rows_to_ignore, ff.trailer_rows_to_ignore, ff.xsd_file_path, ff.xslt_file_path,
        ff.header_delimiter, ff.body_delimiter, ff.file_format_visibility, ff.text_qualifier, ft.type_name
    FROM adm.File_format ff
    LEFT JOIN adm.File_Format_Type ft ON ft.file_type_id = ff.file_type_Id
    ORDER BY ff.description
END
GO
CREATE PROCEDURE adm.sp_helper_get_FileFormat
    @file_format_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT ff.file_format_id, ff.description, ff.file_type_Id, ff.file_sub_type, ff.header_row, ff.data_row,
        ff.ignore_after_row, ff.has_header, ff.file_start_identifier, ff.file_end_identifier, ff.row_start_identifier,
        ff.row_end_identifier, ff.header_rows_to_ignore, ff.trailer_rows_to_ignore, ff.xsd_file_path, ff.xslt_file_path,
        ff.header_delimiter, ff.body_delimiter, ff.file_format_visibility, ff.text_qualifier, ft.type_name
    FROM adm.File_format ff
    LEFT JOIN adm.File_Format_Type ft ON ft.file_type_id = ff.file_type_Id
    WHERE ff.file_format_id = @file_format_id
END
GO
CREATE PROCEDURE adm.sp_helper_get_FileFormatTypes
AS
BEGIN
    SET NOCOUNT ON
    SELECT file_type_id, type_name, type_visibility FROM adm.File_Format_Type ORDER BY file_type_id
END
GO
CREATE PROCEDURE adm.sp_helper_insert_FileFormat
    @file_format_id bigint,
    @description nvarchar(256),
    @file_type_Id bigint,
    @file_sub_type bigint,
    @header_row int,
    @data_row int,
    @ignore_after_row int,
    @has_header bit,
    @file_start_identifier nvarchar(256),
    @file_end_identifier nvarchar(256),
    @row_start_identifier nvarchar(256),
    @row_end_identifier nvarchar(256),
    @header_rows_to_ignore int,
    @trailer_rows_to_ignore int,
    @xsd_file_path nvarchar(512),
    @xslt_file_path nvarchar(512),
    @header_delimiter nvarchar(1),
    @body_delimiter nvarchar(1),
    @file_format_visibility int,
    @text_qualifier nvarchar(10)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.File_format (description, file_type_Id, file_sub_type, header_row, data_row, ignore_after_row,
        has_header, file_start_identifier, file_end_identifier, row_start_identifier, row_end_identifier,
        header_rows_to_ignore, trailer_rows_to_ignore, xsd_file_path, xslt_file_path, header_delimiter, body_delimiter,
        file_format_visibility, text_qualifier)
    VALUES (@description, @file_type_Id, @file_sub_type, @header_row, @data_row, @ignore_after_row,
        @has_header, @file_start_identifier, @file_end_identifier, @row_start_identifier, @row_end_identifier,
        @header_rows_to_ignore, @trailer_rows_to_ignore, @xsd_file_path, @xslt_file_path, @header_delimiter, @body_delimiter,
        @file_format_visibility, @text_qualifier)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS file_format_id
END
GO
CREATE PROCEDURE adm.sp_helper_update_FileFormat
    @file_format_id bigint,
    @description nvarchar(256),
    @file_type_Id bigint,
    @file_sub_type bigint,
    @header_row int,
    @data_row int,
    @ignore_after_row int,
    @has_header bit,
    @file_start_identifier nvarchar(256),
    @file_end_identifier nvarchar(256),
    @row_start_identifier nvarchar(256),
    @row_end_identifier nvarchar(256),
    @header_rows_to_ignore int,
    @trailer_rows_to_ignore int,
    @xsd_file_path nvarchar(512),
    @xslt_file_path nvarchar(512),
    @header_delimiter nvarchar(1),
    @body_delimiter nvarchar(1),
    @file_format_visibility int,
    @text_qualifier nvarchar(10)
AS
BEGIN
    UPDATE adm.File_format
    SET description = @description,
        file_type_Id = @file_type_Id,
        file_sub_type = @file_sub_type,
        header_row = @header_row,
        data_row = @data_row,
        ignore_after_row = @ignore_after_row,
        has_header = @has_header,
        file_start_identifier = @file_start_identifier,
        file_end_identifier = @file_end_identifier,
        row_start_identifier = @row_start_identifier,
        row_end_identifier = @row_end_identifier,
        header_rows_to_ignore = @header_rows_to_ignore,
        trailer_rows_to_ignore = @trailer_rows_to_ignore,
        xsd_file_path = @xsd_file_path,
        xslt_file_path = @xslt_file_path,
        header_delimiter = @header_delimiter,
        body_delimiter = @body_delimiter,
        file_format_visibility = @file_format_visibility,
        text_qualifier = @text_qualifier
    WHERE file_format_id = @file_format_id
END
GO
-- FTP locations (018 ImportDataFileFtpLocationAdmin): "getall" lists every location, "get" the enabled ones.
CREATE PROCEDURE adm.sp_helper_getall_FileFtpLocations
AS
BEGIN
    SET NOCOUNT ON
    SELECT location_id, name, host_name, user_name, password, ftp_folder_name, port, zip_flag, decryption_key,
        encryption_type, unzip_first_flag, mode, uuencode, enabled
    FROM adm.Ftp_location
    ORDER BY name
END
GO
CREATE PROCEDURE adm.sp_helper_get_FileFtpLocations
AS
BEGIN
    SET NOCOUNT ON
    SELECT location_id, name, host_name, user_name, password, ftp_folder_name, port, zip_flag, decryption_key,
        encryption_type, unzip_first_flag, mode, uuencode, enabled
    FROM adm.Ftp_location
    WHERE enabled = 1
    ORDER BY name
END
GO
CREATE PROCEDURE adm.sp_helper_get_FileFtpLocation
    @location_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT location_id, name, host_name, user_name, password, ftp_folder_name, port, zip_flag, decryption_key,
        encryption_type, unzip_first_flag, mode, uuencode, enabled
    FROM adm.Ftp_location
    WHERE location_id = @location_id
END
GO
CREATE PROCEDURE adm.sp_helper_insert_FileFtpLocation
    @location_id bigint,
    @name nvarchar(256),
    @host_name nvarchar(256),
    @user_name nvarchar(256),
    @password nvarchar(256),
    @ftp_folder_name nvarchar(512),
    @port nvarchar(10),
    @zip_flag bit,
    @decryption_key nvarchar(max),
    @encryption_type nvarchar(50),
    @unzip_first_flag bit,
    @mode nvarchar(50),
    @uuencode bit,
    @enabled bit
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.Ftp_location (name, host_name, user_name, password, ftp_folder_name, port, zip_flag, decryption_key,
        encryption_type, unzip_first_flag, mode, uuencode, enabled)
    VALUES (@name, @host_name, @user_name, @password, @ftp_folder_name, @port, @zip_flag, @decryption_key,
        @encryption_type, @unzip_first_flag, @mode, @uuencode, @enabled)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS location_id
END
GO
CREATE PROCEDURE adm.sp_helper_update_FileFtpLocation
    @location_id bigint,
    @name nvarchar(256),
    @host_name nvarchar(256),
    @user_name nvarchar(256),
    @password nvarchar(256),
    @ftp_folder_name nvarchar(512),
    @port nvarchar(10),
    @zip_flag bit,
    @decryption_key nvarchar(max),
    @encryption_type nvarchar(50),
    @unzip_first_flag bit,
    @mode nvarchar(50),
    @uuencode bit,
    @enabled bit
AS
BEGIN
    UPDATE adm.Ftp_location
    SET name = @name,
        host_name = @host_name,
        user_name = @user_name,
        password = @password,
        ftp_folder_name = @ftp_folder_name,
        port = @port,
        zip_flag = @zip_flag,
        decryption_key = @decryption_key,
        encryption_type = @encryption_type,
        unzip_first_flag = @unzip_first_flag,
        mode = @mode,
        uuencode = @uuencode,
        enabled = @enabled
    WHERE location_id = @location_id
END
GO
-- Import definitions (018 ImportDataFileImportDefinitionAdmin), with the names of their location, FTP location,
-- schema, file format and file type. The list leaves out deleted ones.
CREATE PROCEDURE adm.sp_helper_get_FileImportDefinitions
AS
BEGIN
    SET NOCOUNT ON
    SELECT d.file_import_definition_id, d.schema_id, d.file_import_definition, d.file_name_filter,
        d.file_exclusion_filter, d.file_format_id, d.file_location_id, d.ftp_location_id, d.import_type,
        d.staging_table_name, d.source_table_name, d.match_rule_id, d.post_processing_rule_id, d.scope_rule_id,
        d.enabled, d.post_processing_rule, d.scope_rule, d.external_reference, d.ignore_history,
        l.location_name, f.name AS ftp_location_name, s.schema_name, ff.description AS file_format_description,
        ft.type_name AS file_format_type_name, d.import_file_overwrite, d.database_connection
    FROM adm.File_Import_Definition d
    LEFT JOIN adm.File_location l ON l.location_id = d.file_location_id
    LEFT JOIN adm.Ftp_location f ON f.location_id = d.ftp_location_id
    LEFT JOIN mdm.[_schema] s ON s.schema_id = d.schema_id
    LEFT JOIN adm.File_format ff ON ff.file_format_id = d.file_format_id
    LEFT JOIN adm.File_Format_Type ft ON ft.file_type_id = ff.file_type_Id
    WHERE d.deleted = 0
    ORDER BY d.file_import_definition
END
GO
CREATE PROCEDURE adm.sp_helper_get_FileImportDefinition
    @file_import_definition_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT d.file_import_definition_id, d.schema_id, d.file_import_definition, d.file_name_filter,
        d.file_exclusion_filter, d.file_format_id, d.file_location_id, d.ftp_location_id, d.import_type,
        d.staging_table_name, d.source_table_name, d.match_rule_id, d.post_processing_rule_id, d.scope_rule_id,
        d.enabled, d.post_processing_rule, d.scope_rule, d.external_reference, d.ignore_history,
        l.location_name, f.name AS ftp_location_name, s.schema_name, ff.description AS file_format_description,
        ft.type_name AS file_format_type_name, d.import_file_overwrite, d.database_connection
    FROM adm.File_Import_Definition d
    LEFT JOIN adm.File_location l ON l.location_id = d.file_location_id
    LEFT JOIN adm.Ftp_location f ON f.location_id = d.ftp_location_id
    LEFT JOIN mdm.[_schema] s ON s.schema_id = d.schema_id
    LEFT JOIN adm.File_format ff ON ff.file_format_id = d.file_format_id
    LEFT JOIN adm.File_Format_Type ft ON ft.file_type_id = ff.file_type_Id
    WHERE d.file_import_definition_id = @file_import_definition_id
END
GO
CREATE PROCEDURE adm.sp_helper_insert_FileImportDefinition
    @file_import_definition_id bigint,
    @schema_id bigint,
    @file_import_definition nvarchar(50),
    @file_name_filter nvarchar(50),
    @file_exclusion_filter nvarchar(50),
    @file_format_id bigint,
    @file_location_id bigint,
    @ftp_location_id bigint,
    @import_type nchar(10),
    @staging_table_name nvarchar(256),
    @source_table_name nvarchar(256),
    @match_rule_id bigint,
    @post_processing_rule_id bigint,
    @scope_rule_id bigint,
    @enabled bit,
    @post_processing_rule nvarchar(max),
    @scope_rule nvarchar(max),
    @external_reference nvarchar(256),
    @ignore_history bit,
    @import_file_overwrite bit,
    @database_connection nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.File_Import_Definition (schema_id, file_import_definition, file_name_filter, file_exclusion_filter,
        file_format_id, file_location_id, ftp_location_id, import_type, staging_table_name, source_table_name,
        match_rule_id, post_processing_rule_id, scope_rule_id, enabled, deleted, post_processing_rule, scope_rule,
        external_reference, ignore_history, import_file_overwrite, database_connection)
    VALUES (@schema_id, @file_import_definition, @file_name_filter, @file_exclusion_filter,
        @file_format_id, @file_location_id, @ftp_location_id, @import_type, @staging_table_name, @source_table_name,
        @match_rule_id, @post_processing_rule_id, @scope_rule_id, @enabled, 0, @post_processing_rule, @scope_rule,
        @external_reference, @ignore_history, @import_file_overwrite, @database_connection)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS file_import_definition_id
END
GO
CREATE PROCEDURE adm.sp_helper_update_FileImportDefinition
    @file_import_definition_id bigint,
    @schema_id bigint,
    @file_import_definition nvarchar(50),
    @file_name_filter nvarchar(50),
    @file_exclusion_filter nvarchar(50),
    @file_format_id bigint,
    @file_location_id bigint,
    @ftp_location_id bigint,
    @import_type nchar(10),
    @staging_table_name nvarchar(256),
    @source_table_name nvarchar(256),
    @match_rule_id bigint,
    @post_processing_rule_id bigint,
    @scope_rule_id bigint,
    @enabled bit,
    @post_processing_rule nvarchar(max),
    @scope_rule nvarchar(max),
    @external_reference nvarchar(256),
    @ignore_history bit,
    @import_file_overwrite bit,
    @database_connection nvarchar(max)
AS
BEGIN
    UPDATE adm.File_Import_Definition
    SET schema_id = @schema_id,
        file_import_definition = @file_import_definition,
        file_name_filter = @file_name_filter,
        file_exclusion_filter = @file_exclusion_filter,
        file_format_id = @file_format_id,
        file_location_id = @file_location_id,
        ftp_location_id = @ftp_location_id,
        import_type = @import_type,
        staging_table_name = @staging_table_name,
        source_table_name = @source_table_name,
        match_rule_id = @match_rule_id,
        post_processing_rule_id = @post_processing_rule_id,
        scope_rule_id = @scope_rule_id,
        enabled = @enabled,
        post_processing_rule = @post_processing_rule,
        scope_rule = @scope_rule,
        external_reference = @external_reference,
        ignore_history = @ignore_history,
        import_file_overwrite = @import_file_overwrite,
        database_connection = @database_connection
    WHERE file_import_definition_id = @file_import_definition_id
END
GO

-- Distribution definitions (002 DistributionFileDefinitionHelper), with the names of their location and FTP location.
CREATE PROCEDURE adm.sp_helper_distribution_get_FileDistributionDefinitions
AS
BEGIN
    SET NOCOUNT ON
    SELECT d.tag_type_id, d.file_distribution_id, d.composition_id, d.file_distribution_name, d.file_format_id,
        d.short_description, d.file_location_id, d.ftp_location_id, d.post_processing_rule_id, d.scope_rule_id,
        d.definition_tag_id, d.subscription_id, d.exception_distribution_id, d.database_connection,
        l.location_name AS file_location_name, f.name AS ftp_location_name
    FROM adm.File_distribution_definition d
    LEFT JOIN adm.File_location l ON l.location_id = d.file_location_id
    LEFT JOIN adm.Ftp_location f ON f.location_id = d.ftp_location_id
    ORDER BY d.file_distribution_name
END
GO
CREATE PROCEDURE adm.sp_helper_distribution_get_FileDistributionDefinition
    @file_distribution_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT d.tag_type_id, d.file_distribution_id, d.composition_id, d.file_distribution_name, d.file_format_id,
        d.short_description, d.file_location_id, d.ftp_location_id, d.post_processing_rule_id, d.scope_rule_id,
        d.definition_tag_id, d.subscription_id, d.exception_distribution_id, d.database_connection,
        l.location_name AS file_location_name, f.name AS ftp_location_name
    FROM adm.File_distribution_definition d
    LEFT JOIN adm.File_location l ON l.location_id = d.file_location_id
    LEFT JOIN adm.Ftp_location f ON f.location_id = d.ftp_location_id
    WHERE d.file_distribution_id = @file_distribution_id
END
GO
CREATE PROCEDURE adm.sp_helper_distribution_insert_FileDistributionDefinition
    @tag_type_id bigint,
    @file_distribution_id bigint,
    @composition_id bigint,
    @file_distribution_name nvarchar(256),
    @file_format_id bigint,
    @short_description nvarchar(max),
    @file_location_id bigint,
    @ftp_location_id bigint,
    @post_processing_rule_id bigint,
    @scope_rule_id bigint,
    @definition_tag_id bigint,
    @subscription_id bigint,
    @exception_distribution_id bigint,
    @database_connection nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.File_distribution_definition (tag_type_id, composition_id, file_distribution_name, file_format_id,
        short_description, file_location_id, ftp_location_id, post_processing_rule_id, scope_rule_id, definition_tag_id,
        subscription_id, exception_distribution_id, database_connection)
    VALUES (@tag_type_id, @composition_id, @file_distribution_name, @file_format_id,
        @short_description, @file_location_id, @ftp_location_id, @post_processing_rule_id, @scope_rule_id, @definition_tag_id,
        @subscription_id, @exception_distribution_id, @database_connection)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS file_distribution_id
END
GO
CREATE PROCEDURE adm.sp_helper_distribution_update_FileDistributionDefinition
    @tag_type_id bigint,
    @file_distribution_id bigint,
    @composition_id bigint,
    @file_distribution_name nvarchar(256),
    @file_format_id bigint,
    @short_description nvarchar(max),
    @file_location_id bigint,
    @ftp_location_id bigint,
    @post_processing_rule_id bigint,
    @scope_rule_id bigint,
    @definition_tag_id bigint,
    @subscription_id bigint,
    @exception_distribution_id bigint,
    @database_connection nvarchar(max)
AS
BEGIN
    UPDATE adm.File_distribution_definition
    SET tag_type_id = @tag_type_id,
        composition_id = @composition_id,
        file_distribution_name = @file_distribution_name,
        file_format_id = @file_format_id,
        short_description = @short_description,
        file_location_id = @file_location_id,
        ftp_location_id = @ftp_location_id,
        post_processing_rule_id = @post_processing_rule_id,
        scope_rule_id = @scope_rule_id,
        definition_tag_id = @definition_tag_id,
        subscription_id = @subscription_id,
        exception_distribution_id = @exception_distribution_id,
        database_connection = @database_connection
    WHERE file_distribution_id = @file_distribution_id
END
GO
-- Exception distributions (002 ExceptionDistributionDefinitionHelper) and their severities (names from
-- adm.exception_severity).
CREATE PROCEDURE adm.sp_helper_distribution_get_ExceptionDistributionDefinitions
    @exception_distribution_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT exception_distribution_id, hold_all_records, exception_actioned_status_id, release_all_valid_records,
        release_interval, release_interval_period
    FROM adm.exception_distribution
    WHERE exception_distribution_id = @exception_distribution_id
END
GO
CREATE PROCEDURE adm.sp_helper_distribution_insert_ExceptionDistributionDefinition
    @exception_distribution_id bigint,
    @hold_all_records bit,
    @exception_actioned_status_id bigint,
    @release_all_valid_records bit,
    @release_interval bigint,
    @release_interval_period bigint
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.exception_distribution (hold_all_records, exception_actioned_status_id, release_all_valid_records,
        release_interval, release_interval_period)
    VALUES (@hold_all_records, @exception_actioned_status_id, @release_all_valid_records,
        @release_interval, @release_interval_period)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS exception_distribution_id
END
GO
CREATE PROCEDURE adm.sp_helper_distribution_update_ExceptionDistributionDefinition
    @exception_distribution_id bigint,
    @hold_all_records bit,
    @exception_actioned_status_id bigint,
    @release_all_valid_records bit,
    @release_interval bigint,
    @release_interval_period bigint
AS
BEGIN
    UPDATE adm.exception_distribution
    SET hold_all_records = @hold_all_records,
        exception_actioned_status_id = @exception_actioned_status_id,
        release_all_valid_records = @release_all_valid_records,
        release_interval = @release_interval,
        release_interval_period = @release_interval_period
    WHERE exception_distribution_id = @exception_distribution_id
END
GO
CREATE PROCEDURE adm.sp_helper_distribution_insert_ExceptionDistributionSeverity
    @exception_distribution_id bigint,
    @exception_severity_id bigint
AS
BEGIN
    INSERT INTO adm.exception_distribution_severity (exception_distribution_id, exception_severity_id)
    VALUES (@exception_distribution_id, @exception_severity_id)
END
GO
CREATE PROCEDURE adm.sp_helper_distribution_get_ExceptionDistributionSeverityDefinitions
    @exception_distribution_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT s.exception_severity_id, es.severity_name
    FROM adm.exception_distribution_severity s
    LEFT JOIN adm.exception_severity es ON es.exception_severity_id = s.exception_severity_id
    WHERE s.exception_distribution_id = @exception_distribution_id
    ORDER BY s.exception_severity_id
END
GO

-- Schedule plans (012 SchedulePlanAdmin).
CREATE PROCEDURE adm.sp_helper_schedule_get_SchedulePlansByPlanType
    @schedule_plan_type nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON
    SELECT schedule_plan_id, schedule_plan_desc, schedule_plan_type
    FROM adm.Schedule_Plan
    WHERE schedule_plan_type = @schedule_plan_type
    ORDER BY schedule_plan_desc
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_get_SchedulePlan
    @schedule_plan_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT schedule_plan_id, schedule_plan_desc, schedule_plan_type FROM adm.Schedule_Plan WHERE schedule_plan_id = @schedule_plan_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_insert_SchedulePlan
    @schedule_plan_id bigint,
    @schedule_plan_desc nvarchar(256),
    @schedule_plan_type nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.Schedule_Plan (schedule_plan_desc, schedule_plan_type) VALUES (@schedule_plan_desc, @schedule_plan_type)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS schedule_plan_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_update_SchedulePlan
    @schedule_plan_id bigint,
    @schedule_plan_desc nvarchar(256),
    @schedule_plan_type nvarchar(50)
AS
BEGIN
    UPDATE adm.Schedule_Plan
    SET schedule_plan_desc = @schedule_plan_desc, schedule_plan_type = @schedule_plan_type
    WHERE schedule_plan_id = @schedule_plan_id
END
GO
-- Plan tasks (012 SchedulePlanTaskAdmin), each with its plan's description, the name of its import definition or
-- distribution (import_distribution) and the times of its first schedule row. The lists leave out deleted tasks; by
-- plan, @inactive 1 also lists the disabled ones.
CREATE PROCEDURE adm.sp_helper_schedule_get_PlanTasksNotRank
AS
BEGIN
    SET NOCOUNT ON
    SELECT pt.plan_task_id, pt.schedule_plan_id, pt.sequence, pt.file_definition_id, pt.file_distribution_id,
        pt.interval, pt.retries, pt.enabled, pt.immediate, pt.deleted, ts.autoadjusted_dl_saving,
        fid.file_import_definition, fdd.file_distribution_name, sp.schedule_plan_desc,
        COALESCE(fid.file_import_definition, fdd.file_distribution_name) AS import_distribution,
        ts.start_time, ts.load_time, ts.timezone, ts.GMT_start_time, ts.task_schedule_type
    FROM adm.Plan_Tasks pt
    INNER JOIN adm.Schedule_Plan sp ON sp.schedule_plan_id = pt.schedule_plan_id
    LEFT JOIN adm.File_Import_Definition fid ON fid.file_import_definition_id = pt.file_definition_id
    LEFT JOIN adm.File_distribution_definition fdd ON fdd.file_distribution_id = pt.file_distribution_id
    LEFT JOIN adm.Task_Schedule ts ON ts.task_schedule_id = (SELECT TOP 1 t.task_schedule_id FROM adm.Task_Schedule t
                                                             WHERE t.plan_task_id = pt.plan_task_id
                                                             ORDER BY t.task_schedule_type, t.task_schedule_id)
    WHERE pt.deleted = 0
    ORDER BY pt.schedule_plan_id, pt.sequence, pt.plan_task_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_get_PlanTask
    @plan_task_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT pt.plan_task_id, pt.schedule_plan_id, pt.sequence, pt.file_definition_id, pt.file_distribution_id,
        pt.interval, pt.retries, pt.enabled, pt.immediate, pt.deleted, ts.autoadjusted_dl_saving,
        fid.file_import_definition, fdd.file_distribution_name, sp.schedule_plan_desc,
        COALESCE(fid.file_import_definition, fdd.file_distribution_name) AS import_distribution,
        ts.start_time, ts.load_time, ts.timezone, ts.GMT_start_time, ts.task_schedule_type
    FROM adm.Plan_Tasks pt
    LEFT JOIN adm.Schedule_Plan sp ON sp.schedule_plan_id = pt.schedule_plan_id
    LEFT JOIN adm.File_Import_Definition fid ON fid.file_import_definition_id = pt.file_definition_id
    LEFT JOIN adm.File_distribution_definition fdd ON fdd.file_distribution_id = pt.file_distribution_id
    LEFT JOIN adm.Task_Schedule ts ON ts.task_schedule_id = (SELECT TOP 1 t.task_schedule_id FROM adm.Task_Schedule t
                                                             WHERE t.plan_task_id = pt.plan_task_id
                                                             ORDER BY t.task_schedule_type, t.task_schedule_id)
    WHERE pt.plan_task_id = @plan_task_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_get_PlanTasksBySchedulePlanId
    @schedule_plan_id bigint,
    @inactive bit
AS
BEGIN
    SET NOCOUNT ON
    SELECT pt.plan_task_id, pt.schedule_plan_id, pt.sequence, pt.file_definition_id, pt.file_distribution_id,
        pt.interval, pt.retries, pt.enabled, pt.immediate, pt.deleted, ts.autoadjusted_dl_saving,
        fid.file_import_definition, fdd.file_distribution_name, sp.schedule_plan_desc,
        COALESCE(fid.file_import_definition, fdd.file_distribution_name) AS import_distribution,
        ts.start_time, ts.load_time, ts.timezone, ts.GMT_start_time, ts.task_schedule_type
    FROM adm.Plan_Tasks pt
    INNER JOIN adm.Schedule_Plan sp ON sp.schedule_plan_id = pt.schedule_plan_id
    LEFT JOIN adm.File_Import_Definition fid ON fid.file_import_definition_id = pt.file_definition_id
    LEFT JOIN adm.File_distribution_definition fdd ON fdd.file_distribution_id = pt.file_distribution_id
    LEFT JOIN adm.Task_Schedule ts ON ts.task_schedule_id = (SELECT TOP 1 t.task_schedule_id FROM adm.Task_Schedule t
                                                             WHERE t.plan_task_id = pt.plan_task_id
                                                             ORDER BY t.task_schedule_type, t.task_schedule_id)
    WHERE pt.schedule_plan_id = @schedule_plan_id
        AND pt.deleted = 0
        AND (pt.enabled = 1 OR @inactive = 1)
    ORDER BY pt.sequence, pt.plan_task_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_insert_PlanTask
    @plan_task_id bigint,
    @schedule_plan_id bigint,
    @sequence int,
    @file_definition_id bigint,
    @file_distribution_id bigint,
    @interval int,
    @retries int,
    @enabled bit,
    @immediate bit,
    @deleted bit
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.Plan_Tasks (schedule_plan_id, sequence, file_definition_id, file_distribution_id, interval, retries,
        enabled, immediate, deleted)
    VALUES (@schedule_plan_id, @sequence, @file_definition_id, @file_distribution_id, @interval, @retries,
        @enabled, @immediate, @deleted)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS plan_task_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_update_PlanTask
    @plan_task_id bigint,
    @schedule_plan_id bigint,
    @sequence int,
    @file_definition_id bigint,
    @file_distribution_id bigint,
    @interval int,
    @retries int,
    @enabled bit,
    @immediate bit,
    @deleted bit
AS
BEGIN
    UPDATE adm.Plan_Tasks
    SET schedule_plan_id = @schedule_plan_id,
        sequence = @sequence,
        file_definition_id = @file_definition_id,
        file_distribution_id = @file_distribution_id,
        interval = @interval,
        retries = @retries,
        enabled = @enabled,
        immediate = @immediate,
        deleted = @deleted
    WHERE plan_task_id = @plan_task_id
END
GO
-- A plan task's weekdays (012 ScheduleTaskDayAdmin), with the day's name.
CREATE PROCEDURE adm.sp_helper_schedule_get_TaskDays
    @plan_task_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT td.task_days_id, td.plan_task_id, td.day_id, d.day_desc
    FROM adm.Task_Days td
    LEFT JOIN adm.Days d ON d.day_id = td.day_id
    WHERE td.plan_task_id = @plan_task_id
    ORDER BY td.day_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_get_TaskDay
    @task_days_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT td.task_days_id, td.plan_task_id, td.day_id, d.day_desc
    FROM adm.Task_Days td
    LEFT JOIN adm.Days d ON d.day_id = td.day_id
    WHERE td.task_days_id = @task_days_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_get_DaysByPlan
    @plan_task_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT td.task_days_id, td.plan_task_id, td.day_id, d.day_desc
    FROM adm.Task_Days td
    LEFT JOIN adm.Days d ON d.day_id = td.day_id
    WHERE td.plan_task_id = @plan_task_id
    ORDER BY td.day_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_insert_TaskDay
    @task_days_id bigint,
    @plan_task_id bigint,
    @day_id bigint
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.Task_Days (plan_task_id, day_id) VALUES (@plan_task_id, @day_id)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS task_days_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_update_TaskDay
    @task_days_id bigint,
    @plan_task_id bigint,
    @day_id bigint
AS
BEGIN
    UPDATE adm.Task_Days SET plan_task_id = @plan_task_id, day_id = @day_id WHERE task_days_id = @task_days_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_delete_DaysByPlanId
    @plan_task_id bigint
AS
BEGIN
    DELETE FROM adm.Task_Days WHERE plan_task_id = @plan_task_id
END
GO
-- A plan task's start times (012 ScheduleTaskScheduleAdmin), in task_schedule_type order.
CREATE PROCEDURE adm.sp_helper_schedule_get_TaskScheduleByPlanId
    @plan_task_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT task_schedule_id, plan_task_id, start_time, load_time, timezone, GMT_start_time, autoadjusted_dl_saving,
        task_schedule_type
    FROM adm.Task_Schedule
    WHERE plan_task_id = @plan_task_id
    ORDER BY task_schedule_type, task_schedule_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_get_TaskScheduleByPlanTaskId
    @plan_task_id bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT task_schedule_id, plan_task_id, start_time, load_time, timezone, GMT_start_time, autoadjusted_dl_saving,
        task_schedule_type
    FROM adm.Task_Schedule
    WHERE plan_task_id = @plan_task_id
    ORDER BY task_schedule_type, task_schedule_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_insert_TaskSchedule
    @task_schedule_id bigint,
    @plan_task_id bigint,
    @start_time nvarchar(50),
    @load_time nvarchar(50),
    @timezone nvarchar(256),
    @GMT_start_time nvarchar(50),
    @autoadjusted_dl_saving bit,
    @task_schedule_type int
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.Task_Schedule (plan_task_id, start_time, load_time, timezone, GMT_start_time, autoadjusted_dl_saving,
        task_schedule_type)
    VALUES (@plan_task_id, @start_time, @load_time, @timezone, @GMT_start_time, @autoadjusted_dl_saving,
        @task_schedule_type)
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS task_schedule_id
END
GO
CREATE PROCEDURE adm.sp_helper_schedule_update_TaskSchedule
    @task_schedule_id bigint,
    @plan_task_id bigint,
    @start_time nvarchar(50),
    @load_time nvarchar(50),
    @timezone nvarchar(256),
    @GMT_start_time nvarchar(50),
    @autoadjusted_dl_saving bit,
    @task_schedule_type int
AS
BEGIN
    UPDATE adm.Task_Schedule
    SET plan_task_id = @plan_task_id,
        start_time = @start_time,
        load_time = @load_time,
        timezone = @timezone,
        GMT_start_time = @GMT_start_time,
        autoadjusted_dl_saving = @autoadjusted_dl_saving,
        task_schedule_type = @task_schedule_type
    WHERE task_schedule_id = @task_schedule_id
END
GO

-- Security data request templates (015 DataRequestTemplateRepository and its Bloomberg and Reuters subclasses); an
-- insert returns the new id.
CREATE PROCEDURE adm.sp_InsertDataRequestTemplate
    @schema_name nvarchar(256),
    @connection bigint,
    @form_name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.security_request_form_template (schema_name, connection, form_name, inactive)
    VALUES (@schema_name, @connection, @form_name, 0)
    SELECT CAST(SCOPE_IDENTITY() AS int) AS id
END
GO
CREATE PROCEDURE adm.sp_UpdateDataRequestTemplate
    @schema_name nvarchar(256),
    @connection bigint,
    @form_name nvarchar(256),
    @id int
AS
BEGIN
    UPDATE adm.security_request_form_template
    SET schema_name = @schema_name, connection = @connection, form_name = @form_name
    WHERE id = @id
END
GO
CREATE PROCEDURE adm.sp_InsertDataRequestTemplate_Bloomberg
    @security_request_form_template_id int,
    @security_request_form_program_id int,
    @reply_file int,
    @firm_name nvarchar(256),
    @file_type nvarchar(50),
    @secid_attributeLookupId bigint,
    @yellowkey_attributeLookupId bigint,
    @default_secid nvarchar(256),
    @default_yellowkey nvarchar(256)
AS
BEGIN
    INSERT INTO adm.security_request_form_template_bloomberg (security_request_form_template_id,
        security_request_form_program_id, reply_file, firm_name, file_type, secid_attributeLookupId,
        yellowkey_attributeLookupId, default_secid, default_yellowkey)
    VALUES (@security_request_form_template_id, @security_request_form_program_id, @reply_file, @firm_name, @file_type,
        @secid_attributeLookupId, @yellowkey_attributeLookupId, @default_secid, @default_yellowkey)
END
GO
CREATE PROCEDURE adm.sp_UpdateDataRequestTemplate_Bloomberg
    @security_request_form_template_id int,
    @security_request_form_program_id int,
    @reply_file int,
    @firm_name nvarchar(256),
    @file_type nvarchar(50),
    @secid_attributeLookupId bigint,
    @yellowkey_attributeLookupId bigint,
    @default_secid nvarchar(256),
    @default_yellowkey nvarchar(256)
AS
BEGIN
    UPDATE adm.security_request_form_template_bloomberg
    SET security_request_form_program_id = @security_request_form_program_id,
        reply_file = @reply_file,
        firm_name = @firm_name,
        file_type = @file_type,
        secid_attributeLookupId = @secid_attributeLookupId,
        yellowkey_attributeLookupId = @yellowkey_attributeLookupId,
        default_secid = @default_secid,
        default_yellowkey = @default_yellowkey
    WHERE security_request_form_template_id = @security_request_form_template_id
END
GO
CREATE PROCEDURE adm.sp_InsertDataRequestTemplate_Reuters
    @security_request_form_template_id int,
    @security_request_reuters_input_list_id int,
    @input_list_action int,
    @security_request_reuters_schedule_id int,
    @security_request_reuters_report_template_id int,
    @identifier_type_attributeLookupId bigint,
    @default_identifier_type nvarchar(256)
AS
BEGIN
    INSERT INTO adm.security_request_form_template_reuters (security_request_form_template_id,
        security_request_reuters_input_list_id, input_list_action, security_request_reuters_schedule_id,
        security_request_reuters_report_template_id, identifier_type_attributeLookupId, default_identifier_type)
    VALUES (@security_request_form_template_id, @security_request_reuters_input_list_id, @input_list_action,
        @security_request_reuters_schedule_id, @security_request_reuters_report_template_id,
        @identifier_type_attributeLookupId, @default_identifier_type)
END
GO
CREATE PROCEDURE adm.sp_UpdateDataRequestTemplate_Reuters
    @security_request_form_template_id int,
    @security_request_reuters_input_list_id int,
    @input_list_action int,
    @security_request_reuters_schedule_id int,
    @security_request_reuters_report_template_id int,
    @identifier_type_attributeLookupId bigint,
    @default_identifier_type nvarchar(256)
AS
BEGIN
    UPDATE adm.security_request_form_template_reuters
    SET security_request_reuters_input_list_id = @security_request_reuters_input_list_id,
        input_list_action = @input_list_action,
        security_request_reuters_schedule_id = @security_request_reuters_schedule_id,
        security_request_reuters_report_template_id = @security_request_reuters_report_template_id,
        identifier_type_attributeLookupId = @identifier_type_attributeLookupId,
        default_identifier_type = @default_identifier_type
    WHERE security_request_form_template_id = @security_request_form_template_id
END
GO
CREATE PROCEDURE adm.sp_InsertSecurityRequestProgram
    @name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.security_request_form_program (name) VALUES (@name)
    SELECT CAST(SCOPE_IDENTITY() AS int) AS id
END
GO
CREATE PROCEDURE adm.sp_InsertSecurityRequestReplyFile
    @name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO adm.security_request_form_replyfile (name) VALUES (@name)
    SELECT CAST(SCOPE_IDENTITY() AS int) AS id
END
GO
