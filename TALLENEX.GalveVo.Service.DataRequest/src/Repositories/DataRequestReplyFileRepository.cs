/*
 * Reads, inserts and renames reply file records in the adm schema. GetAll and GetById map rows
 * through MapDataRow using the base class's ToList and UniqueResult. Save passes only the name to
 * a stored procedure, and Update rewrites the name of the row whose id matches.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestReplyFileRepository : DataRequestBaseRepository
    {
        #region Variables

        private const string SCHEMA = "[adm]";
        private const string TABLE = "[security_request_form_replyfile]";
        private const string CMD_SELECT_REPLY_FILES = "select * from [adm].[security_request_form_replyfile]";
        /// <summary>
        /// string.Format puts the integer id into {0}; for example, GetById(7) runs "where id = 7".
        /// </summary>
        private const string CMD_SELECT_REPLY_FILE_BY_ID = "select * from [adm].[security_request_form_replyfile] where id = {0}";
        private const string CMD_INSERT_REPLY_FILE = "exec [adm].sp_InsertSecurityRequestReplyFile @name";
        private const string CMD_UPDATE_REPLY_FILE_NAME = "update [adm].[security_request_form_replyfile] set [name] = @name where id = @id";

        #endregion

        #region Constructors

        public DataRequestReplyFileRepository(SqlConnection connection) : base(connection) { }

        #endregion

        #region Public Methods

        public IList<DataRequestTemplateReplyFileData> GetAll()
        {
            return ToList<DataRequestTemplateReplyFileData>(ExecuteReader(CMD_SELECT_REPLY_FILES, CommandType.Text));
        }

        public DataRequestTemplateReplyFileData GetById(int id)
        {
            // UniqueResult maps the single matching row, so the id is expected to be unique in
            // this table.
            return UniqueResult<DataRequestTemplateReplyFileData>(ExecuteReader(string.Format(CMD_SELECT_REPLY_FILE_BY_ID, id), CommandType.Text));
        }

        public object Save(DataRequestTemplateReplyFileData replyFile)
        {
            // The procedure's result goes back as an untyped object, so callers must cast it to
            // whatever the procedure yields.
            return ExecuteScalarQuery(CMD_INSERT_REPLY_FILE, CommandType.Text, new SqlParameter("@name", replyFile.Name));
        }
        
        public object Update(DataRequestTemplateReplyFileData replyFile)
        {
            var id = ExecuteScalarQuery(CMD_UPDATE_REPLY_FILE_NAME, CommandType.Text, new SqlParameter("@name", replyFile.Name),
                                        new SqlParameter("@id", replyFile.Id));

            return id;
        }

        #endregion

        #region Override Methods

        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var replyFile = rowItem as DataRequestTemplateReplyFileData;

            // Unlike the form item mapper, this one matches column names case-sensitively.
            switch(col)
            {
                case "id":
                    // The cast requires id to be an int column.
                    replyFile.Id = (int)value;
                    break;
                case "name":
                    replyFile.Name = value as string;
                    break;
            }

            return replyFile as T;

        }

        #endregion
    }
}
