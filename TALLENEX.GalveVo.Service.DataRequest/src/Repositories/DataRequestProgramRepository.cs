/*
 * Reads and writes data-request program records in the adm.security_request_form_program table.
 * GetAll and GetById read rows, and MapDataRow fills in each program from its columns. Save calls
 * the insert procedure with the program name, and Update renames a program by id. Both writes
 * return the scalar result of ExecuteScalarQuery.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using System.Data;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestProgramRepository : DataRequestBaseRepository
    {
        #region Private Member Variables

        private const string SCHEMA = "[adm]";
        private const string TABLE = "[security_request_form_program]";
        private const string CMD_SELECT_PROGRAMS = "select * from [adm].[security_request_form_program]";
        /// <summary>
        /// GetById fills the {0} placeholder with string.Format, so only an int value goes into
        /// this text.
        /// </summary>
        private const string CMD_SELECT_PROGRAM_BY_ID = "select * from [adm].[security_request_form_program] where id = {0}";
        private const string CMD_INSERT_PROGRAM = "exec [adm].sp_InsertSecurityRequestProgram @name";
        private const string CMD_UPDATE_PROGRAM_NAME = "update [adm].[security_request_form_program] set [name] = @name where id = @id";
       

        #endregion
        #region Constructor
        public DataRequestProgramRepository(SqlConnection connection)
            : base(connection)
        {
           
        }
        #endregion
        #region Public Methods
        public IList<DataRequestProgramData> GetAll()
        {
            // The query takes no parameters, so an empty array is passed.
            return ToList<DataRequestProgramData>(ExecuteReader(CMD_SELECT_PROGRAMS, CommandType.Text, new SqlParameter[] { }));
        }

        public DataRequestProgramData GetById(int id)
        {
            return UniqueResult<DataRequestProgramData>(ExecuteReader(string.Format(CMD_SELECT_PROGRAM_BY_ID, id), CommandType.Text, new SqlParameter[] { }));
        }

        /// <summary>
        /// Only Name is sent. The caller receives whatever scalar the procedure yields, and
        /// program.Id is not set here.
        /// </summary>
        public object Save(DataRequestProgramData program)
        {
            return ExecuteScalarQuery(CMD_INSERT_PROGRAM, CommandType.Text, new[] { new SqlParameter("@name", program.Name) });
        }

        public object Update(DataRequestProgramData program)
        {
            return ExecuteScalarQuery(CMD_UPDATE_PROGRAM_NAME, CommandType.Text, new[] { new SqlParameter("@name", program.Name), new SqlParameter("@id", program.Id) });
        }
    #endregion
        #region Protected Methods
        /// <summary>
        /// Column names are matched case-sensitively, so only columns named exactly "id" and "name"
        /// are read and others are ignored. The (int) cast needs the id to arrive as a boxed Int32.
        /// A DBNull name becomes null through the as cast.
        /// </summary>
        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            DataRequestProgramData program = rowItem as DataRequestProgramData;

            switch (col)
            {
                case "id":
                    program.Id = (int)value;
                    break;

                case "name":
                    program.Name = value as string;
                    break;              
            }
            return program as T;
        }
        #endregion
    }
}
