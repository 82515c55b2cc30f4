/*
 * Records which file record type a file format uses, as rows of adm.File_Format_Record_Type keyed
 * by the format id. Callers set both ids, either through the properties or through the
 * two-argument constructor. They then call Commit with an open connection, which counts the rows
 * for that format and either updates them or inserts a new one.
 */
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using System.Data.SqlClient;


namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    public class FileFormatRecordType
    {
        private long _file_record_type_id;
        private long _file_format_id;

        [DataField("file_record_type_id", true)]
        public long FileRecordTypeId
        {
            get { return _file_record_type_id; }
            set { _file_record_type_id = value; }
        }

        [DataField("file_format_id", true)]
        public long FileFormatId
        {
            get { return _file_format_id; }
            set { _file_format_id = value; }
        }

        public FileFormatRecordType() { }

        /// <summary>
        /// The first argument becomes the file format id and the second becomes the record type id.
        /// </summary>
        public FileFormatRecordType(long fileImportDefinitionId, long fileRecordTypeId)
        {
            _file_format_id = fileImportDefinitionId;
            _file_record_type_id = fileRecordTypeId;
        }

        public void Commit(SqlConnection connection)
        {
            // determine if file format in table
            string strSql = string.Format("SELECT count(*) FROM adm.File_Format_Record_Type WHERE file_format_id = {0}", _file_format_id);
            // The scalar is a row count, not an id. A count of 0 sends Commit to the insert, and 1
            // or more sends it to the update.
            long formatId = DataAccessGenericHelper.GenericModify(strSql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);

            // update record
            if (formatId > 0)
            {
                // Every row for this format gets the new record type, so committing again replaces
                // the link instead of adding another.
                strSql = string.Format("UPDATE adm.File_Format_Record_Type SET file_record_type_id = {0} WHERE file_format_id = {1}", _file_record_type_id, _file_format_id);
                DataAccessGenericHelper.GenericModify(strSql, connection);
            }
            else //insert record
            {
                strSql = string.Format("INSERT INTO adm.File_Format_Record_Type (file_record_type_id, file_format_id) VALUES ({0},{1})", _file_record_type_id, _file_format_id);
                DataAccessGenericHelper.GenericModify(strSql, connection);
            }
        }
    }

}
