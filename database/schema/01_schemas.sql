-- Schemas of the GalveVo database: mdm holds the metadata repository, adm the application's own tables.
CREATE SCHEMA mdm
GO
CREATE SCHEMA adm
GO
