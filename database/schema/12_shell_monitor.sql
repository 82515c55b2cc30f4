-- Shell and monitoring screens (027): the states of the dashboard's chart of pending exceptions by process and
-- status. ctlDashboard names its series after the states of contexts 6 (FinalForProceess) and 7 (Releasing) that a
-- transition of those contexts leaves (046 DashBoardHelper.GetLegendTitles, 025 GetStatesForContexts with terminal
-- states left out); the exceptions are counted by the state of their work items (017 ListExceptionsCountByProcess).
-- The plainest configuration: an exception is raised Active and is then closed (context 6) or released (context 7).
-- The states may already be there from another screen's configuration; they are added only when missing.
IF NOT EXISTS (SELECT * FROM adm.state WHERE state_id = 1)
    INSERT INTO adm.state (state_id, state_name, prevent_object_update) VALUES (1, 'Active', 0)
GO
IF NOT EXISTS (SELECT * FROM adm.state WHERE state_id = 3)
    INSERT INTO adm.state (state_id, state_name, prevent_object_update) VALUES (3, 'Closed', 1)
GO
IF NOT EXISTS (SELECT * FROM adm.state WHERE state_id = 4)
    INSERT INTO adm.state (state_id, state_name, prevent_object_update) VALUES (4, 'Released', 1)
GO
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition)
    VALUES (601, 'Raise', 'Raise', 6, NULL, 1, 1)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition)
    VALUES (602, 'Close', 'Close', 6, 1, 3, 1)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition)
    VALUES (701, 'Raise', 'Raise', 7, NULL, 1, 1)
INSERT INTO adm.state_transition (state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition)
    VALUES (702, 'Release', 'Release', 7, 1, 4, 1)
GO

-- The version the About tab shows (013 VersionInformation: the rows 'major', 'minor' and 'build' of adm.parameter).
IF NOT EXISTS (SELECT * FROM adm.parameter WHERE parameter_name = 'major')
    INSERT INTO adm.parameter (parameter_name, parameter_value) VALUES ('major', '1')
GO
IF NOT EXISTS (SELECT * FROM adm.parameter WHERE parameter_name = 'minor')
    INSERT INTO adm.parameter (parameter_name, parameter_value) VALUES ('minor', '0')
GO
IF NOT EXISTS (SELECT * FROM adm.parameter WHERE parameter_name = 'build')
    INSERT INTO adm.parameter (parameter_name, parameter_value) VALUES ('build', '1')
GO
