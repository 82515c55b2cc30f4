/*
 * Supplies the lists and checks used to set up file imports. It provides the import file kinds
 * from the nested enum, the source schema names, and their entities as data definitions. It also
 * checks whether a file import definition name is free within a schema. The file-kind lists walk
 * the enum's names and values side by side, so list order follows the enum's values. The name
 * check runs its own parameterized COUNT query against adm.File_Import_Definition on a new
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

using TALLENEX.GalveVo.Framework.LogicEngine;

using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.Metadata.Service;


namespace TALLENEX.GalveVo.Presentation.Helpers 
{
	/// <summary>
    /// Summary description for AcquisitionHelper
    /// </summary>
    public class AcquisitionHelper
    {
        DataDefinitionAdmin admin = null;
        string connectionString = DDLService.GetDefaultConnectionString();

        public AcquisitionHelper()
        {
        }
        

        public List<FileSubType> GetFileTypes()
        {
            Array myArray = Enum.GetNames(typeof(ImportFileTypes));
            Array myArrayValues = Enum.GetValues(typeof(ImportFileTypes));

            List<FileSubType> fileTypes = new List<FileSubType>();
            // GetNames and GetValues both come back ordered by value, so index i pairs each name
            // with its own value, from 0 through 8 for the nine members.
            for (int i = 0; i < myArray.Length; i++)
            {
                FileSubType fileType = new FileSubType();
                fileType.Name = myArray.GetValue(i).ToString();
                fileType.Value = Convert.ToInt32(myArrayValues.GetValue(i));
                fileTypes.Add(fileType);
            }

            return fileTypes;
        }

        public List<FileSubType> GetFileTypes(string FileFormatType)
        {
            Array myArray = Enum.GetNames(typeof(ImportFileTypes));
            Array myArrayValues = Enum.GetValues(typeof(ImportFileTypes));
            List<FileSubType> fileTypes = new List<FileSubType>();

            // The start index reuses the value of ImportFixedLengthFlatFileSingleRecordType, which
            // is 7 because members number from 0 in order. For "FixedLength" the loop covers
            // indexes 7 and 8, the two fixed-length kinds. Any other string, including null or a
            // different case, returns all nine.
            var iStart = FileFormatType == "FixedLength" ? (int)ImportFileTypes.ImportFixedLengthFlatFileSingleRecordType : 0;

            for (int i = iStart; i < myArray.Length; i++)
            {
                FileSubType fileType = new FileSubType();
                fileType.Name = myArray.GetValue(i).ToString();
                fileType.Value = Convert.ToInt32(myArrayValues.GetValue(i));
                fileTypes.Add(fileType);
            }

            return fileTypes;
        }

        public List<string> GetAcqusitionSchemas()
        {
            List<string> schemas = new List<string>();

            // GET SCHEMAS
            DDLService ddl = new DDLService();
            foreach(Schema schema in ddl.SourceSchemas)
            {
                // Names are upper-cased, so a schema named "src" is returned as "SRC".
                schemas.Add(schema.SchemaName.ToUpper());
            }

            return schemas;
        }

        public List<DataDefinition> GetAcqusitionSourceTables()
        {
            List<DataDefinition> tables = new List<DataDefinition>();

            // GET SCHEMAS
            DDLService ddl = new DDLService();
            foreach (Schema schema in ddl.SourceSchemas)
            {
                // TRY TO QUERY FOR DETAILS FROM ACI.ADM
                foreach (Entity entity in schema.Entities)
                {
                    // A stored definition found by the entity id is used as is. Otherwise a new
                    // one carries only the schema name, entity name and id, so each entity yields
                    // exactly one entry.
                    var dd = new DataDefinition();

                    // see if we can load the dd from the ID
                    admin = new DataDefinitionAdmin(connectionString);
                    DataDefinition ddNew = admin.GetDataDefinitionById(Convert.ToInt32(entity.EntityID));
                    if (ddNew != null)
                    {
                        // re-assign the dd
                        dd = ddNew;
                    }
                    else
                    {
                        // override the dd values
                        dd.DataSourceGroup = schema.SchemaName;
                        dd.DataSource = entity.EntityName;
                        dd.ID = (int)entity.EntityID;
                    }

                    tables.Add(dd);
                }
            }

            return tables;
        }

        public Boolean CheckFidNameExists(string fidName, Int64 schemaId, Int64? fidId)
        {
            Int32 result = 0;
            // Counts enabled definitions with this name in this schema. When fidId is given, that
            // definition's own row is excluded, so re-saving it under its current name does not
            // count against it.
            string sql = "SELECT COUNT(file_import_definition) " +
                "FROM adm.File_Import_Definition " +
                "WHERE file_import_definition = @fidName AND enabled = 1 AND schema_id = @schemaId";

            // if we have a FidId then use it
            if (fidId != null)
                sql += " AND file_import_definition_id != @fidId";

            using (SqlConnection dbConnection = new SqlConnection(DDLService.GetDefaultConnectionString())) 
            {
                dbConnection.Open();
                using (SqlCommand cmd = new SqlCommand(sql, dbConnection))
                {
                    cmd.Parameters.Add("@fidName", SqlDbType.NVarChar).Value = fidName;
                    cmd.Parameters.Add("@schemaId", SqlDbType.BigInt).Value = schemaId;
                    if (fidId != null)
                        cmd.Parameters.Add("@fidId", SqlDbType.BigInt).Value = fidId;

                    result = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }

            // The result is the inverse of the count: true when no other enabled definition uses
            // the name, false when one or more do.
            return (result > 0) ? false : true;
        }

        /// <summary>
        /// Declaration order fixes the values 0 to 8, and GetFileTypes(string) relies on them to
        /// find where the fixed-length kinds start. Reordering or inserting members shifts that
        /// start.
        /// </summary>
        public enum ImportFileTypes
        {
            ImportDelimitedFlatFileWithHeaderRow,
            ImportDelimitedFlatFileWithHorizontalMetadataFile,
            ImportDelimitedFlatFileWithNoMetadata,
            ImportDelimitedFlatFileWithRowDefinitionFromDB,
            ImportDelimitedFlatFileWithVerticalMetadataFile,
            ImportFixedWidthFlatFileWithRowDefinitionFromDB,
            ImportRawText,
            ImportFixedLengthFlatFileSingleRecordType,
            ImportFixedLengthFlatFileMultipleRecordType
        }
    }
}
