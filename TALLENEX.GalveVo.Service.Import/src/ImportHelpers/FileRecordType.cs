/*
 * Reads and writes a fixed-length record type, which is a header row in adm.File_Record_Types with
 * its code and total length, plus its field layout rows in adm.File_Layouts. Loading, by the id
 * constructor or the static getters, fills the header properties first and then builds the
 * FixedLengthLayoutItem list from a join of both tables. Commit writes the header, then replaces
 * the stored layout rows with the in-memory list, stamping each item with the header id.
 * GetFileRecordTypes splits types by whether the code is null, and AssignRecordTypeToFileFormat
 * links a type to a file format through FileFormatRecordType.
 */
using System;
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;
using System.Data;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    public class FileRecordType
    {
        private string _record_type_code;
        private int _total_length;
        private long _file_record_type_id;
        private List<FixedLengthLayoutItem> _fixedLengthItems;
        /// <summary>
        /// Connection used for every layout insert in InsertLayoutItems. Commit opens a separate
        /// connection for the header and the layout delete, so this one must be open whenever
        /// Commit writes layouts.
        /// </summary>
        private SqlConnection _connection;

        /// <summary>
        /// Selects what GetFileRecordTypes returns. Single means types whose record_type_code is
        /// null, Multi means those with a code, and All (like any other value) means every type.
        /// </summary>
        public enum FileRecordTypeParameter
        {
            All,
            Single,
            Multi
        }

        public FileRecordType(SqlConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Builds an unsaved type whose id is only set by Commit when it takes the insert path. The
        /// list is kept by reference, so changes the caller makes to it later reach the next
        /// Commit.
        /// </summary>
        public FileRecordType(string recordTypeCode, List<FixedLengthLayoutItem> fixedLengthItems, SqlConnection connection)
        {
            _record_type_code = recordTypeCode;
            _fixedLengthItems = fixedLengthItems;
            _connection = connection;
        }

        public FileRecordType(long fileRecordTypeId, SqlConnection connection)
        {
            _connection = connection;

            string strSql = string.Format("SELECT file_record_type_id , record_type_code, total_length FROM adm.File_Record_Types WHERE file_record_type_id = {0} ", fileRecordTypeId);
            // The header query's three columns match the DataField names of FileRecordTypeId,
            // RecordTypeCode and TotalLength, and this instance is what the helper receives to
            // fill.
            DataAccessGenericHelper.GenericRetrieve(this, typeof(FileRecordType), strSql, _connection);

            List<FixedLengthLayoutItem> fixedLengthLayoutItems = new List<FixedLengthLayoutItem>();
            // The INNER JOIN yields no rows for a type without layouts, in which case the list
            // stays empty rather than null. There is no ORDER BY, so items come back in whatever
            // order the database returns, not necessarily by field_number.
            strSql = @" SELECT     
            rt.file_record_type_id 
        , rt.record_type_code
        , rt.total_length        
        , fl.field_number 
        , fl.field_name
        , fl.field_data_type_id
        , fl.record_type_ind
        , fl.field_name
        , fl.field_start
        , fl.field_length
        , fl.precision
        , fl.scale        
    FROM adm.File_Record_Types  rt
    INNER JOIN   adm.File_Layouts fl ON fl.file_record_type_id = rt.file_record_type_id 
    WHERE rt.file_record_type_id = {0}";
            strSql = string.Format(strSql, fileRecordTypeId);
            DataAccessGenericHelper.GenericRetrieve(fixedLengthLayoutItems, typeof(FixedLengthLayoutItem), strSql, _connection);

            _fixedLengthItems = fixedLengthLayoutItems;
        }



        [DataField("file_record_type_id", true)]
        public long FileRecordTypeId
        {
            get { return _file_record_type_id; }
            set { _file_record_type_id = value; }
        }

        [DataField("record_type_code", true)]
        public string RecordTypeCode
        {
            get { return _record_type_code; }
            set { _record_type_code = value; }
        }

        [DataField("total_length", true)]
        public int TotalLength
        {
            get { return _total_length; }
            set { _total_length = value; }
        }

        public List<FixedLengthLayoutItem> FixedLengthItems
        {
            get { return _fixedLengthItems; }
            set { _fixedLengthItems = value; }
        }


        /// <summary>
        /// Saves the header and replaces all of its layout rows. For example, if id 12 is already
        /// in the table, the layouts of 12 are deleted, the code and length are updated, and the
        /// current list is reinserted under 12. For an id not in the table, a new header is
        /// inserted and its identity becomes this object's id before the layouts go in. With a null
        /// list, the update path leaves the type with no layout rows.
        /// </summary>
        public void Commit()
        {

            string strSql = string.Format("SELECT file_record_type_id FROM adm.File_Record_Types WHERE file_record_type_id = {0}", _file_record_type_id);
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                // Any result above zero is taken as the existing row's id and reused for the
                // delete, the update and the reinsert below.
                long recordTypeId = DataAccessGenericHelper.GenericModify(strSql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, conn);
                if (recordTypeId > 0)
                {
                    /// delete laouts
                    strSql = string.Format("DELETE FROM adm.File_Layouts WHERE file_record_type_id = {0}", recordTypeId);
                    // Old layouts are cleared first because InsertLayoutItems only inserts. This
                    // way, items dropped from the list vanish from the table and kept items are
                    // not duplicated.
                    DataAccessGenericHelper.GenericDelete(strSql, false, conn);

                    strSql = "UPDATE adm.File_Record_Types SET record_type_code = @record_type_code, total_length = @total_length WHERE file_record_type_id = @file_record_type_id";
                    var updateNames = new[] { "@record_type_code", "@total_length", "@file_record_type_id" };
                    // A null code is stored as null here, as on the insert path, so an update keeps
                    // a Single layout in Single.
                    var updateValues = new object[] { _record_type_code, _total_length, recordTypeId };
                    DataAccessGenericHelper.GenericModify(strSql, updateNames, updateValues, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, conn);

                    /// reinsert
                    InsertLayoutItems(recordTypeId);
                }
                else
                {
                    // Storing the new id here makes a later Commit on the same object take the
                    // update path.
                    long recordId = InsertRecordTypeSQL(conn);
                    _file_record_type_id = recordId;
                    InsertLayoutItems(recordId);
                }
            }
        }

        /// <summary>
        /// Inserts the header with parameters and reads back SCOPE_IDENTITY in the same batch,
        /// which gives the identity created by this insert rather than one from another session.
        /// </summary>
        private long InsertRecordTypeSQL(SqlConnection connection)
        {
            const string sql = @"INSERT INTO adm.File_Record_Types (record_type_code, total_length) 
                    VALUES (@record_type_code, @total_length); SELECT SCOPE_IDENTITY();";

            var names = new[] { "@record_type_code", "@total_length" };

            var values = new object[]{_record_type_code
                , TotalLength
            };

            long id = DataAccessGenericHelper.GenericModify(sql, names, values, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);

            return id;
        }


        /// <summary>
        /// Resolves a file format to its record type through the link table, then loads that type
        /// with its layouts. The link is read as one scalar, so each call loads a single record
        /// type.
        /// </summary>
        public static FileRecordType GetRecordTypeByFileFormat(long fileFormatId, SqlConnection connection)
        {
            string strSql = string.Format("SELECT file_record_type_id FROM adm.File_Format_Record_Type WHERE file_format_id = {0} ", fileFormatId);
            long recordTypeId = DataAccessGenericHelper.GenericModify(strSql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);

            return GetByRecordTypeStatic(recordTypeId, connection);
        }

        /// <summary>
        /// Commits the given object and returns its id afterwards: the new identity after an
        /// insert, or the unchanged id after an update.
        /// </summary>
        public static long AddFileRecordType(FileRecordType recordType)
        {
            recordType.Commit();
            long _recordTypeId = recordType.FileRecordTypeId;

            return _recordTypeId;
        }

        /// <summary>
        /// Overwrites this object's code and length but leaves its layout list as is, so on the
        /// update path the stored layouts are rewritten from that list.
        /// </summary>
        public long AddFileRecordTypeCode(string recordTypeCode, int length)
        {
            this.RecordTypeCode = recordTypeCode;
            this.TotalLength = length;
            this.Commit();

            return this.FileRecordTypeId;
        }

        public static List<FileRecordType> GetFileRecordTypes(FileRecordTypeParameter getType, SqlConnection connection)
        {
            string strSql;

            switch (getType)
            {
                case FileRecordTypeParameter.Single:
                    strSql = "SELECT file_record_type_id FROM adm.File_Record_Types WHERE record_type_code is null";
                    break;
                case FileRecordTypeParameter.Multi:
                    strSql = "SELECT file_record_type_id FROM adm.File_Record_Types WHERE record_type_code is not null";
                    break;
                default:
                    strSql = "SELECT file_record_type_id FROM adm.File_Record_Types";
                    break;
            }

            // This overload returns the ids as a DataTable. Each row[0] is unboxed straight to
            // long, which requires the column to come back as a 64-bit integer.
            DataTable dt = DataAccessGenericHelper.GenericModify(strSql, connection);

            List<FileRecordType> records = new List<FileRecordType>();
            FileRecordType recordType;

            foreach (DataRow row in dt.Rows)
            {
                // Each id is loaded separately with its own header and layout queries, so N types
                // cost 2N queries after the id list.
                recordType = GetFileRecordType((long)row[0], connection);
                records.Add(recordType);
            }

            return records;
        }

        /// <summary>
        /// Delegates to FileFormatRecordType.Commit, which updates the format's existing link or
        /// inserts a new one.
        /// </summary>
        public static void AssignRecordTypeToFileFormat(long recordTypeId, long fileFormatId, SqlConnection connection)
        {
            FileFormatRecordType fileRecordTypeAssoc = new FileFormatRecordType();
            fileRecordTypeAssoc.FileFormatId = fileFormatId;
            fileRecordTypeAssoc.FileRecordTypeId = recordTypeId;

            fileRecordTypeAssoc.Commit(connection);
        }

        /// <summary>
        /// Runs the same header and layout queries as GetByRecordTypeStatic on a fresh instance
        /// built with the given connection, which that instance also keeps for later layout
        /// inserts.
        /// </summary>
        private static FileRecordType GetFileRecordType(long fileRecordTypeId, SqlConnection connection)
        {

            FileRecordType fileRecordType = new FileRecordType(connection);
            string strSql = string.Format("SELECT file_record_type_id , record_type_code, total_length FROM adm.File_Record_Types WHERE file_record_type_id = {0} ", fileRecordTypeId);
            DataAccessGenericHelper.GenericRetrieve(fileRecordType, typeof(FileRecordType), strSql, connection);

            List<FixedLengthLayoutItem> fixedLengthLayoutItems = new List<FixedLengthLayoutItem>();
            strSql = @" SELECT     
              rt.file_record_type_id 
            , rt.record_type_code
            , rt.total_length        
            , fl.field_number 
            , fl.field_name
            , fl.field_data_type_id
            , fl.record_type_ind
            , fl.field_name
            , fl.field_start
            , fl.field_length
            , fl.precision
            , fl.scale        
        FROM adm.File_Record_Types  rt
        INNER JOIN   adm.File_Layouts fl ON fl.file_record_type_id = rt.file_record_type_id 
        WHERE rt.file_record_type_id = {0}";
            strSql = string.Format(strSql, fileRecordTypeId);
            DataAccessGenericHelper.GenericRetrieve(fixedLengthLayoutItems, typeof(FixedLengthLayoutItem), strSql, connection);
            fileRecordType.FixedLengthItems = fixedLengthLayoutItems;
            return fileRecordType;
        }


        /// <summary>
        /// Public loader returning a new instance bound to the given connection, with its header
        /// properties and layout list filled.
        /// </summary>
        public static FileRecordType GetByRecordTypeStatic(long fileRecordTypeId, SqlConnection connection)
        {

            FileRecordType fileRecordType = new FileRecordType(connection);
            string strSql = string.Format("SELECT file_record_type_id , record_type_code, total_length FROM adm.File_Record_Types WHERE file_record_type_id = {0} ", fileRecordTypeId);
            DataAccessGenericHelper.GenericRetrieve(fileRecordType, typeof(FileRecordType), strSql, connection);

            List<FixedLengthLayoutItem> fixedLengthLayoutItems = new List<FixedLengthLayoutItem>();
            strSql = @" SELECT     
              rt.file_record_type_id 
            , rt.record_type_code
            , rt.total_length        
            , fl.field_number 
            , fl.field_name
            , fl.field_data_type_id
            , fl.record_type_ind
            , fl.field_name
            , fl.field_start
            , fl.field_length
            , fl.precision
            , fl.scale        
        FROM adm.File_Record_Types  rt
        INNER JOIN   adm.File_Layouts fl ON fl.file_record_type_id = rt.file_record_type_id 
        WHERE rt.file_record_type_id = {0}";
            strSql = string.Format(strSql, fileRecordTypeId);
            DataAccessGenericHelper.GenericRetrieve(fixedLengthLayoutItems, typeof(FixedLengthLayoutItem), strSql, connection);
            fileRecordType.FixedLengthItems = fixedLengthLayoutItems;
            return fileRecordType;
        }

        private void InsertLayoutItems(long fielRecordTypeId)
        {
            if (_fixedLengthItems != null)
            {
                string strSql;
                foreach (FixedLengthLayoutItem item in _fixedLengthItems)
                {
                    // Each item is stamped with the header id before the insert, so the in-memory
                    // items agree with the rows written.
                    item.FileRecordTypeId = fielRecordTypeId;
                    strSql = "INSERT INTO adm.File_Layouts (file_record_type_id, field_number, field_data_type_id, record_type_ind, field_name, field_start, field_length, precision, scale) ";
                    strSql += " VALUES (@file_record_type_id, @field_number, @field_data_type_id, @record_type_ind, @field_name, @field_start, @field_length, @precision, @scale);";
                    var names = new[] { "@file_record_type_id", "@field_number", "@field_data_type_id", "@record_type_ind", "@field_name", "@field_start", "@field_length", "@precision", "@scale" };
                    // A null FieldName is written as an empty string, and every other value goes
                    // in as it is.
                    var values = new object[] { item.FileRecordTypeId, item.FieldNumber, item.FieldDataTypeId, item.RecordTypeInd, item.FieldName ?? string.Empty,
                        item.FieldStart, item.FieldLength, item.Precision, item.Scale };
                    DataAccessGenericHelper.GenericModify(strSql, names, values, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, _connection);
                }
            }
        }

    }
}
