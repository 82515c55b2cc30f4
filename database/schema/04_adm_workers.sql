-- The work queue the background programs poll (part 047 DBWorkflowQueue, WorkerMetadataAdmin): one row per worker
-- with its activity and state, and per worker named metadata attributes whose values are XML text.
CREATE TABLE adm.workers (
    worker_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    worker_name nvarchar(1000) NOT NULL,
    current_activity nvarchar(256) NULL,
    [state] nvarchar(50) NULL,
    start_time datetime NULL,
    creation_date datetime NOT NULL DEFAULT (getdate())
)
GO
CREATE TABLE adm.worker_metadata (
    metadata_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    worker_id int NOT NULL,
    [group] nvarchar(256) NOT NULL,
    sub_group nvarchar(256) NOT NULL
)
GO
CREATE TABLE adm.worker_metadata_attributes (
    attribute_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    metadata_id int NOT NULL,
    attribute_name nvarchar(256) NOT NULL
)
GO
CREATE TABLE adm.worker_metadata_attribute_values (
    attribute_id int NOT NULL PRIMARY KEY,
    type_name nvarchar(1000) NOT NULL,
    data xml NULL
)
GO
-- Saves a worker's activity, state and start time; the one result value is the number of rows changed.
CREATE PROCEDURE adm.update_worker
    @current_activity nvarchar(256),
    @worker_id bigint,
    @state nvarchar(50),
    @start_time datetime = NULL
AS
BEGIN
    UPDATE adm.workers
    SET current_activity = @current_activity,
        [state] = @state,
        start_time = @start_time
    WHERE worker_id = @worker_id

    SELECT @@ROWCOUNT AS rows_affected
END
GO
