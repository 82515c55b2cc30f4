-- Rules screens (027 ctlRulesManagement, popRuleSelection): the keywords a rule can carry and be searched by are the
-- tags of the tag type 'Rule Keywords' (022 RulesManagerService reads them by that name); the tag types screen adds
-- the keywords themselves. Added only when missing.
IF NOT EXISTS (SELECT * FROM adm.tag_type WHERE tag_type_name = N'Rule Keywords')
    INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (N'Rule Keywords', 0)
GO
