-- mdm.add_history_log_insert makes the insert procedure of the history log entity of a history schema's physical
-- schema @physical_schema_name (<physical>.history_log, made by mdm.add_history_schema in 14_model.sql), as
-- PhysicalDataModelManager.CreateCommands makes it for a physical entity, and its extended property insert_command:
-- 037 HistoryManager.CreateHistoryLogRecord writes the log record of a history save through it (InsertStatementExpression).
-- Added only when missing.
CREATE PROCEDURE mdm.add_history_log_insert
    @physical_schema_name nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @entity_id bigint, @id bigint
    IF OBJECT_ID(@physical_schema_name + N'.history_log_insert') IS NULL
        EXEC('CREATE PROCEDURE [' + @physical_schema_name + '].[history_log_insert]
    @log_id bigint,
    @log_date datetime,
    @user_id nvarchar(max),
    @mapping_process_id bigint
AS
begin
insert [' + @physical_schema_name + '].[history_log]([log_id], [log_date], [user_id], [mapping_process_id])
values(@log_id, @log_date, @user_id, @mapping_process_id)
end')
    SELECT @entity_id = e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id
    WHERE s.schema_name = @physical_schema_name AND e.entity_name = N'history_log'
    IF @entity_id IS NOT NULL AND NOT EXISTS (SELECT * FROM mdm.[_object_property] o JOIN mdm.[_property] p ON p.property_id = o.property_id
                                              WHERE o.object_id = @entity_id AND p.property_name = N'insert_command')
    BEGIN
        EXEC mdm.get_next_identifier NULL, @id OUTPUT
        INSERT INTO mdm.[_object_property] (object_property_id, object_id, property_id, property_value)
            SELECT @id, @entity_id, property_id, N'history_log_insert' FROM mdm.[_property] WHERE property_name = N'insert_command'
    END
    RETURN 0
END
GO
-- ldm_hdm's history log (14_model.sql) takes its records through it.
EXEC mdm.add_history_log_insert N'ldm_hdm_pdm'
GO
