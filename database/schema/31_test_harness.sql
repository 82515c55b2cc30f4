-- The test harness (035 with 036 WorkersWatcher): once a euro equity price worker (equity_euro.px.*) has succeeded in
-- Matching, it moves the start times of task schedules 18 and 19 to two and four minutes from then, then compares the
-- test distribution's file with its sample. Here that distribution's plan, its task and the two start-time rows
-- (task_schedule_type 0 composition, 1 distribution), added when missing.
IF NOT EXISTS (SELECT 1 FROM adm.Task_Schedule WHERE task_schedule_id IN (18, 19))
BEGIN
    DECLARE @plan_task_id bigint
    INSERT INTO adm.Schedule_Plan (schedule_plan_desc, schedule_plan_type) VALUES ('Test Distro', 'distribution')
    INSERT INTO adm.Plan_Tasks (schedule_plan_id) VALUES (SCOPE_IDENTITY())
    SET @plan_task_id = SCOPE_IDENTITY()
    SET IDENTITY_INSERT adm.Task_Schedule ON
    INSERT INTO adm.Task_Schedule (task_schedule_id, plan_task_id, start_time, task_schedule_type) VALUES (18, @plan_task_id, '6:00 AM', 0)
    INSERT INTO adm.Task_Schedule (task_schedule_id, plan_task_id, start_time, task_schedule_type) VALUES (19, @plan_task_id, '6:00 AM', 1)
    SET IDENTITY_INSERT adm.Task_Schedule OFF
END
GO
