/*
 * Reads an XML file into a DataSet and stages its "Header" and "Data" sections as separate tables
 * through ImportService, using the import definition for schema, source table and staging name.
 * For each section, the child rows of its first row are copied into a new DataTable, its columns
 * become MetaColumns, a staging entity is created, and the rows are reshaped to the source
 * structure and transformed. The header is staged under names ending in "_header", and once it has
 * been handled the data section keeps only the columns after "Header_Id". Only the data staging
 * entity IDs are returned.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportFlatFile;

namespace TALLENEX.GalveVo.Service.Import.RDSS
{
    public class ImportRdssXml
    {
        /// <summary>
        /// Import Definition file with configuration details 
        /// </summary>
        private ImportDataDefinition.ImportDataDefinition _fileImportDefinition;
        /// <summary>
        /// Hasheader indicates header records have been processed earlier in the current import for this file definition.
        /// </summary>
        private bool _hasHeaderTagsInData;
        /// <summary>
        /// Set once the header section has been staged; when true, the data section drops every
        /// column up to and including "Header_Id". It is only read while iterating tables, so it
        /// takes effect only if the "Header" table comes before "Data" in the DataSet.
        /// </summary>
        private bool _hasHeader;
        /// <summary>
        /// The definition is kept by reference and passed to every ImportService built during
        /// ImportXmlFile.
        /// </summary>
        public ImportRdssXml(ImportDataDefinition.ImportDataDefinition FileImportDefinition)
        {
            _fileImportDefinition = FileImportDefinition;
        }

        public List<Int64> ImportXmlFile(string xmlFile)
        {
            string baseTableName = string.Empty;
            // Both flags are reset per call so header state from a previous file does not carry
            // into this one.
            _hasHeader = false;
            _hasHeaderTagsInData = false;
            // The staging name comes from the definition when set, otherwise from the file name
            // without extension, e.g. "C:\in\Sales.xml" gives "Sales" before ToDatabaseObjectName
            // converts it.
            if (string.IsNullOrEmpty(_fileImportDefinition.StagingTableName))
                baseTableName = TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(Path.GetFileNameWithoutExtension(xmlFile));
            else
                baseTableName = TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(_fileImportDefinition.StagingTableName);

            List<Int64> createdEntities = new List<long>();
            // A missing file is not an error; the method then returns an empty list.
            if (File.Exists(xmlFile))
            {
                try
                {
                    var ds = new DataSet();
                    // ReadXml infers tables and relations from the XML; the switch relies on
                    // tables named "Header" and "Data" with relations "Header_Row" and "Data_Row"
                    // to their row tables.
                    ds.ReadXml(xmlFile);

                    foreach (DataTable pTable in ds.Tables)
                    {
                        switch (pTable.TableName)
                        {
                            case "Header":
                                // Only the child rows of the first Header row are read.
                                DataRow[] headerRows = pTable.Rows[0].GetChildRows("Header_Row");
                                if (headerRows.Length > 0)
                                {
                                    string v_StagingTableNameHeader = baseTableName + "_header";
                                    string v_SourceTableNameHeader = _fileImportDefinition.SourceTableName + "_header";
                                    DataTable dtHeader = new DataTable(v_StagingTableNameHeader);
                                    // Columns are copied until "Header_Id" is reached; that column
                                    // and every one after it are left out of the header table.
                                    foreach (DataColumn column in headerRows[0].Table.Columns)
                                    {
                                        if (column.ColumnName == "Header_Id")
                                            break;
                                        dtHeader.Columns.Add(column.ColumnName, column.DataType);
                                    }

                                    foreach (DataRow row in headerRows)
                                    {
                                        // ImportRow copies values by column name, so only the
                                        // copied columns keep their values.
                                        dtHeader.ImportRow(row);
                                    }

                                    List<MetaColumn> mcsHeader = ConvertDataTableColumnsToMetaColumns(dtHeader);
                                    ImportService.ImportService importHeader = new ImportService.ImportService();
                                    TALLENEX.TM.Framework.DDL.Entity stagingHeaderEntity = null;

                                    // Creates the header staging entity, filling
                                    // stagingHeaderEntity through ref; the returned headerEntity
                                    // is passed to the second ImportService.
                                    var headerEntity = importHeader.CreateStagingEntity(_fileImportDefinition.SourceSchema.SchemaName, dtHeader.TableName, v_SourceTableNameHeader, mcsHeader, ref stagingHeaderEntity);
                                    // Clone copies only the structure, taken before
                                    // MatchingStructureToSource reshapes dtHeader, so
                                    // TransformData gets the raw layout alongside the reshaped
                                    // data.
                                    DataTable headerRawInput = dtHeader.Clone();
                                    dtHeader = importHeader.MatchingStructureToSource(dtHeader, _fileImportDefinition.SourceSchema);

                                    // The final argument true marks this service as handling the
                                    // header table; the data section passes false.
                                    importHeader = new ImportService.ImportService(_fileImportDefinition, headerEntity, stagingHeaderEntity, dtHeader, true);
                                    importHeader.TransformData(xmlFile, headerRawInput);
                                    _hasHeader = true;
                                }
                                break;
                            case "Data":
                                DataRow[] dataRows = pTable.Rows[0].GetChildRows("Data_Row");
                                if (dataRows.Length > 0)
                                {
                                    string v_StagingTableName = baseTableName;
                                    string v_SourceTableName = _fileImportDefinition.SourceTableName;
                                    DataTable dt = new DataTable(v_StagingTableName);
                                    bool hasColumns = false;

                                    // Create the data table.
                                    if (_hasHeader)
                                    {
                                        // With a header present, columns before "Header_Id" are
                                        // skipped and "Header_Id" itself is excluded; e.g. columns
                                        // A, Header_Id, B, C give B, C.
                                        foreach (DataColumn column in dataRows[0].Table.Columns)
                                        {
                                            if (column.ColumnName == "Header_Id")
                                                hasColumns = true;

                                            if (hasColumns && column.ColumnName != "Header_Id")
                                                dt.Columns.Add(column.ColumnName, column.DataType);
                                        }
                                    }
                                    else
                                    {
                                        foreach (DataColumn column in dataRows[0].Table.Columns)
                                        {
                                            dt.Columns.Add(column.ColumnName, column.DataType);
                                        }
                                    }

                                    foreach (DataRow row in dataRows)
                                    {
                                        dt.ImportRow(row);
                                    }

                                    // Detects a first data row that repeats the column names,
                                    // treating spaces as underscores: column "Order Id" and cell
                                    // "Order_Id" match.
                                    if (dt.Columns[0].ColumnName.Replace(" ", "_") == dt.Rows[0][0].ToString().Replace(" ", "_"))
                                    {
                                        // The flag is reset at the start of each import, so it
                                        // applies only to the file being imported.
                                        _hasHeaderTagsInData = true;
                                    }

                                    // Metadata is built before the tag row is deleted, and this
                                    // call also removes any "Data_Id" column from dt itself.
                                    List<MetaColumn> mcs = ConvertDataTableColumnsToMetaColumns(dt);

                                    if (_hasHeaderTagsInData)
                                    {
                                        // Drops the repeated column-name row so it is not staged
                                        // as data.
                                        dt.Rows[0].Delete();
                                    }
                                    ImportService.ImportService import = new ImportService.ImportService();
                                    TALLENEX.TM.Framework.DDL.Entity stagingEntity = null;

                                    var entity = import.CreateStagingEntity(_fileImportDefinition.SourceSchema.SchemaName, dt.TableName, v_SourceTableName, mcs, ref stagingEntity);
                                    // Only data staging entity IDs are collected; header entities
                                    // are not returned.
                                    createdEntities.Add(stagingEntity.ID);

                                    DataTable rawInput = dt.Clone();

                                    dt = import.MatchingStructureToSource(dt, _fileImportDefinition.SourceSchema);

                                    import = new ImportService.ImportService(_fileImportDefinition, entity, stagingEntity, dt, false);
                                    import.TransformData(xmlFile, rawInput);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(ex);
                    throw ex;
                }
            }

            return createdEntities;
        }

        /// <summary>
        /// Builds one MetaColumn per remaining column from its ordinal, name, caption and
        /// MaxLength. Removing "Data_Id" changes the caller's table, so the later Clone and
        /// MatchingStructureToSource calls no longer see that column.
        /// </summary>
        private List<MetaColumn> ConvertDataTableColumnsToMetaColumns(DataTable dt)
        {
            List<MetaColumn> mcs = new List<MetaColumn>();
            if (dt.Columns.Contains("Data_Id"))
            {
                dt.Columns.Remove("Data_Id");
            }
            foreach (DataColumn col in dt.Columns)
            {
                mcs.Add(new MetaColumn(col.Ordinal, col.ColumnName, col.ColumnName, col.Caption, col.Ordinal, "A", col.MaxLength, 0, 0, 0));
            }
            return mcs;
        }
    }
}
