using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI.App_Classes.UiDataSetTableAdapters
{
    /// <summary>
    /// The queries of the site's UiDataSet (App_Classes/UiDataSet.xsd, which is not in the repository):
    /// each method runs one command over DefaultConnectionString on a connection of its own.
    /// </summary>
    public class QueriesTableAdapter : Component
    {
        /// <summary>
        /// Runs adm.spUI_IsPermissionGrantedForUser; isAllowed is its output parameter @IsAllowed
        /// (false when the procedure leaves it null).
        /// </summary>
        public virtual int IsPermissionGrantedForUser(string userName, string processMnemotecnic, out bool isAllowed)
        {
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (var command = new SqlCommand("adm.spUI_IsPermissionGrantedForUser", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@UserName", SqlDbType.NVarChar, 256).Value = (object)userName ?? DBNull.Value;
                command.Parameters.Add("@ProcessMnemotecnic", SqlDbType.NVarChar, 256).Value = (object)processMnemotecnic ?? DBNull.Value;
                var allowed = command.Parameters.Add("@IsAllowed", SqlDbType.Bit);
                allowed.Direction = ParameterDirection.Output;

                connection.Open();
                int result = command.ExecuteNonQuery();
                isAllowed = allowed.Value != null && allowed.Value != DBNull.Value && Convert.ToBoolean(allowed.Value);
                return result;
            }
        }

        /// <summary>
        /// Grants (isGranted true) or revokes a process for a role in adm.ui_permission.
        /// </summary>
        public virtual int TogglePermission(int roleId, int processId, bool isGranted)
        {
            const string grant = "IF NOT EXISTS (SELECT * FROM adm.ui_permission WHERE roleId = @roleId AND processId = @processId) "
                               + "INSERT INTO adm.ui_permission (roleId, processId) VALUES (@roleId, @processId)";
            const string revoke = "DELETE FROM adm.ui_permission WHERE roleId = @roleId AND processId = @processId";

            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (var command = new SqlCommand(isGranted ? grant : revoke, connection))
            {
                command.Parameters.Add("@roleId", SqlDbType.Int).Value = roleId;
                command.Parameters.Add("@processId", SqlDbType.Int).Value = processId;

                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
