/*
 * Reads the highest id in the request log table and appends log rows that record a file name with
 * the current local time. Both operations run on the connection handed to the base class.
 * MapDataRow is the hook that the base class's result helpers call to fill a DataRequestFileData
 * from each column of a row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestFileRepository : DataRequestBaseRepository
    {
        #region Variables

        private const string SCHEMA_NAME = "adm";
        /// <summary>
        /// isnull(max(id),0) makes an empty table return one row with id 0 instead of NULL, so
        /// GetLastId returns 0 and the int cast in MapDataRow never sees DBNull.
        /// </summary>
        private const string CMD_SELECT_MAX_REQUEST_LOG_ID = "select isnull(max(id),0) id from [adm].[security_request_log]";
        private const string CMD_INSERT_REQUEST_LOG = "insert into [adm].[security_request_log] (file_name, timestamp) values (@file_name, @timestamp)";

        #endregion
        
        #region Constructors

        public DataRequestFileRepository(SqlConnection connection) : base(connection) { }

        #endregion

        #region Public Methods

        public int GetLastId()
        {
            // The using block disposes the reader once its single row has been mapped.
            using (var reader = ExecuteReader(CMD_SELECT_MAX_REQUEST_LOG_ID, System.Data.CommandType.Text))
            {
                DataRequestFileData file = UniqueResult<DataRequestFileData>(reader);
                return file.Id;
            }
        }
        
        #endregion

        #region Override   Methods

        protected override T MapDataRow<T>(T rowItem, string col, object value)
         {
            var file = rowItem as DataRequestFileData;

            switch (col)
            {
                case "id":
                    // The direct cast requires id to arrive as a boxed int; a bigint column would
                    // throw InvalidCastException.
                    file.Id = (int)value;
                    break;
                case "file_name":
                    file.FileName = value as string;
                    break;
                case "timestamp":
                    file.TimeStamp = Convert.ToDateTime(value);
                    break;
            }

            return file as T;
         
         }
        #endregion

        #region Internal Methods
        internal void Log(string fileName)
        {
            // The timestamp comes from the service's local clock through DateTime.Now, not from
            // the database server's clock.
            ExecuteScalarQuery(CMD_INSERT_REQUEST_LOG, System.Data.CommandType.Text,
                                        new SqlParameter("@file_name", fileName),
                                            new SqlParameter("@timestamp", DateTime.Now));
        
        }
        #endregion Internal Methods

    }

}
