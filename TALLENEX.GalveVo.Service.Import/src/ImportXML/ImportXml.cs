/*
 * Loads an XML file into staging entities for import. ImportXmlFile can first run the file through
 * an XSLT named in the definition, then reads the result into a DataSet whose tables are inferred
 * from the XML structure. For every inferred table it creates a staging entity from that table's
 * columns, builds an ImportService for it and calls TransformData to load the data. The ids of the
 * created entities are returned in table order, and ConvertDataTableColumnsToMetaColumns supplies
 * the column list each entity is built from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TALLENEX.TM.Framework.DDL;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Xsl;

using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportFlatFile;
using TALLENEX.GalveVo.Utilities;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Service.Import.ImportService;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportXML
{
    public class ImportXml
    {
        public static ImportXml Instance = new ImportXml();

        private string modifiedTableName = string.Empty;
        private string entityName = string.Empty;

        public List<long> ImportXmlFile(ImportDataDefinition.ImportDataDefinition importDataDefinition, string sourceDoc)
        {
            string tableName = string.Empty;
            if (string.IsNullOrEmpty(importDataDefinition.StagingTableName))
                tableName = DBUtils.ToDatabaseObjectName(Path.GetFileNameWithoutExtension(sourceDoc));
            else
                tableName = DBUtils.ToDatabaseObjectName(importDataDefinition.StagingTableName);

            List<long> entityIds = new List<long>();
            try
            {
                XmlReader reader = null;
                // An empty XsltFilePath skips the transform, and the source file is read directly.
                if (importDataDefinition.FileFormatInfo.XsltFilePath.Length > 0)
                {
                    XslCompiledTransform xsl = new XslCompiledTransform();
                    xsl.Load(importDataDefinition.FileFormatInfo.XsltFilePath);
                    XmlReader xmlReader = XmlReader.Create(sourceDoc);
                    xmlReader.MoveToContent();
                    // The transform output is buffered in memory; ConformanceLevel.Auto lets the
                    // writer accept either a full document or a fragment.
                    MemoryStream ms = new MemoryStream();
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.ConformanceLevel = ConformanceLevel.Auto;
                    XmlWriter writer = XmlWriter.Create(ms, settings);
                    xsl.Transform(xmlReader, writer);
                    // Rewinding is required because after writing the stream sits at its end, and
                    // the reader would otherwise see no content.
                    ms.Position = 0;
                    reader = XmlReader.Create(ms);
                }
                else
                {
                    reader = XmlReader.Create(sourceDoc);
                }

                DataSet ds = new DataSet();
                // With no schema given, ReadXml infers one, so nested repeating elements become
                // separate tables in ds.Tables.
                ds.ReadXml(reader);

                foreach (System.Data.DataTable dt in ds.Tables)
                {
                    string tableNameInFile = importDataDefinition.SourceTableName;
                    List<MetaColumn> mcColumns = ConvertDataTableColumnsToMetaColumns(dt);

                    // Create auxiliary table with format of xml file
                    ImportService.ImportService imp = new ImportService.ImportService();
                    Entity newEntity = null;
                    // newEntity is filled through the ref argument, and its ID is what the caller
                    // gets back; stagingEntity goes to the ImportService built below.
                    Entity stagingEntity = imp.CreateStagingEntity(
                        importDataDefinition.SourceSchema.SchemaName
                        , dt.TableName, dt.TableName, mcColumns, ref newEntity);

                    entityIds.Add(newEntity.ID);

                    // Create equal structure of table created with new entity
                    DataTable dtDestination = dt.Clone();
                    DataTable dtSchemaWithAdditivesColumns = imp.MatchingStructureToSource(dt, importDataDefinition.SourceSchema);

                    imp = new ImportService.ImportService(importDataDefinition, stagingEntity, newEntity, dtSchemaWithAdditivesColumns, false);

                    // Load file data to auxiliary table.
                    ImportRowError err = imp.TransformData(sourceDoc, dtDestination);


                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }

            return entityIds;
        }

        private List<MetaColumn> ConvertDataTableColumnsToMetaColumns(DataTable dt)
        {
            List<MetaColumn> cols = new List<MetaColumn>();

            foreach (DataColumn c in dt.Columns)
            {
                // Ordinal fills both position arguments and the column name fills both name
                // arguments. MaxLength is -1 for columns without a set limit, which is usual for
                // schemas that ReadXml infers.
                cols.Add(new MetaColumn(c.Ordinal, c.ColumnName, c.ColumnName, c.Caption, c.Ordinal, "A", c.MaxLength));
            }

            return cols;
        }
    }
}
