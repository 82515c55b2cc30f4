-- The workflow around the work queue (part 047): the activities and which activity follows which (ActivityMap),
-- and the activity events with the SQL tasks they run (ActivityEventManager, LookupHelper, ProcessEvent).
CREATE TABLE adm.activities (
    activity_id int NOT NULL PRIMARY KEY,
    activity_name nvarchar(50) NOT NULL,
    activity_order int NULL
)
GO
-- One row per activity; an activity without a row is not in the ActivityMap. A NULL next_activity_id ends the
-- workflow at that activity (the worker stays there in ProcessingSucceeded).
CREATE TABLE adm.activity_relationships (
    activity_id int NOT NULL PRIMARY KEY,
    next_activity_id int NULL
)
GO
CREATE TABLE adm.event_type (
    event_type_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    event_type_name nvarchar(256) NOT NULL
)
GO
CREATE TABLE adm.activity_event (
    activity_event_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    activity_id int NOT NULL,
    event_type_id int NOT NULL
)
GO
CREATE TABLE adm.task_type (
    task_type_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    task_type_name nvarchar(256) NOT NULL
)
GO
-- command: the script text or the procedure name; repository_id: the mdm repository whose connection it runs on.
CREATE TABLE adm.task (
    task_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    task_name nvarchar(256) NOT NULL,
    task_type_id int NOT NULL,
    asynchronous bit NOT NULL,
    command nvarchar(max) NOT NULL,
    repository_id bigint NOT NULL
)
GO
CREATE TABLE adm.activity_event_task (
    event_task_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    activity_event_id int NOT NULL,
    task_id int NOT NULL,
    task_order int NOT NULL
)
GO
CREATE TABLE adm.parameter_type (
    parameter_type_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    parameter_type_name nvarchar(256) NOT NULL
)
GO
CREATE TABLE adm.data_type (
    data_type_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    data_type_name nvarchar(50) NOT NULL
)
GO
CREATE TABLE adm.task_parameter (
    task_parameter_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    task_parameter_name nvarchar(256) NOT NULL,
    task_id int NOT NULL,
    parameter_type_id int NOT NULL,
    parameter_data_type_id int NOT NULL,
    parameter_order int NOT NULL,
    parameter_value nvarchar(4000) NULL
)
GO
-- The lookups' fixed ids (047 HelperClasses.cs: EventTypeFixedId, TaskTypeFixedId, ParameterTypeFixedId,
-- DataTypeFixedId), inserted in id order.
INSERT INTO adm.event_type (event_type_name) VALUES ('OnBegin')
INSERT INTO adm.event_type (event_type_name) VALUES ('OnComplete')
INSERT INTO adm.event_type (event_type_name) VALUES ('OnError')
INSERT INTO adm.task_type (task_type_name) VALUES ('SqlScript')
INSERT INTO adm.task_type (task_type_name) VALUES ('SqlStoredProcedure')
INSERT INTO adm.parameter_type (parameter_type_name) VALUES ('Literal')
INSERT INTO adm.parameter_type (parameter_type_name) VALUES ('Variable')
INSERT INTO adm.data_type (data_type_name) VALUES ('Date')
INSERT INTO adm.data_type (data_type_name) VALUES ('Text')
INSERT INTO adm.data_type (data_type_name) VALUES ('Number')
INSERT INTO adm.data_type (data_type_name) VALUES ('Decimal')
INSERT INTO adm.data_type (data_type_name) VALUES ('Boolean')
GO
-- The activities the programs and the scheduler name, numbered as ContractModel's ActivityType (Import 1,
-- Mapping 2, Matching 3, Composition 5, Distribution 6, Tagging 8, LdmTagging 9). An imported feed moves on to
-- mapping, then LDM tagging; matching is started from LDM tagging on demand (023 SchedulerOnDemand), and
-- Matching, Tagging, Composition and Distribution end where they are (036 WorkersWatcher and 014 read their
-- ProcessingSucceeded rows).
INSERT INTO adm.activities (activity_id, activity_name, activity_order) VALUES (1, 'Acquisition.2DImport', 1)
INSERT INTO adm.activities (activity_id, activity_name, activity_order) VALUES (2, 'Acquisition.Mapping', 2)
INSERT INTO adm.activities (activity_id, activity_name, activity_order) VALUES (9, 'Acquisition.LDMTagging', 3)
INSERT INTO adm.activities (activity_id, activity_name, activity_order) VALUES (3, 'Matching', 4)
INSERT INTO adm.activities (activity_id, activity_name, activity_order) VALUES (8, 'Tagging', 5)
INSERT INTO adm.activities (activity_id, activity_name, activity_order) VALUES (5, 'Composition', 6)
INSERT INTO adm.activities (activity_id, activity_name, activity_order) VALUES (6, 'Distribution', 7)
INSERT INTO adm.activity_relationships (activity_id, next_activity_id) VALUES (1, 2)
INSERT INTO adm.activity_relationships (activity_id, next_activity_id) VALUES (2, 9)
INSERT INTO adm.activity_relationships (activity_id, next_activity_id) VALUES (9, NULL)
INSERT INTO adm.activity_relationships (activity_id, next_activity_id) VALUES (3, NULL)
INSERT INTO adm.activity_relationships (activity_id, next_activity_id) VALUES (8, NULL)
INSERT INTO adm.activity_relationships (activity_id, next_activity_id) VALUES (5, NULL)
INSERT INTO adm.activity_relationships (activity_id, next_activity_id) VALUES (6, NULL)
GO
