-- mdm.get_next_identifier: hands out ids from mdm._identifier. @object_type_name NULL uses the one shared counter
-- (the row without an object type); a name uses that object type's counter. @increment ids are reserved and the
-- first of them is returned in @next_identifier.
CREATE PROCEDURE mdm.get_next_identifier
    @object_type_name varchar(256),
    @next_identifier bigint OUTPUT,
    @increment bigint = 1
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @object_type_id bigint

    IF @increment IS NULL OR @increment < 1
        SET @increment = 1

    IF @object_type_name IS NOT NULL
    BEGIN
        SELECT @object_type_id = object_type_id FROM mdm.[_object_type] WHERE object_type_name = @object_type_name
        IF @object_type_id IS NULL
        BEGIN
            RAISERROR('Unknown object type %s.', 16, 1, @object_type_name)
            RETURN 1
        END
    END

    BEGIN TRANSACTION

    UPDATE mdm.[_identifier]
    SET last_identifier = ISNULL(last_identifier, 0) + @increment
    WHERE (object_type_id = @object_type_id OR (object_type_id IS NULL AND @object_type_id IS NULL))

    IF @@ROWCOUNT = 0
    BEGIN
        INSERT INTO mdm.[_identifier] (identifier_id, object_type_id, last_identifier)
        SELECT ISNULL(MAX(identifier_id), 0) + 1, @object_type_id, @increment FROM mdm.[_identifier]
    END

    SELECT @next_identifier = last_identifier - @increment + 1
    FROM mdm.[_identifier]
    WHERE (object_type_id = @object_type_id OR (object_type_id IS NULL AND @object_type_id IS NULL))

    COMMIT TRANSACTION
    RETURN 0
END
GO
