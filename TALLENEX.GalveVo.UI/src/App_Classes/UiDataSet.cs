/*
 * Hand-written table adapters for the UI's permission administration. Each method opens its own
 * SqlConnection on DDLService's default connection string, runs one parameterised command or fill,
 * and disposes everything before it returns, so no state is shared and calls can come in any
 * order. QueriesTableAdapter checks a user's access through a stored procedure and grants or
 * revokes role/process pairs. ProcessTableAdapter joins processes to their granting roles in
 * memory. RoleTableAdapter exposes DataObject select, insert, update and delete methods over
 * adm.ui_role, and all of its writes go through one private Execute that binds the same four
 * parameters.
 */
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
                // A null userName or processMnemotecnic is sent as SQL NULL rather than left
                // unbound, so the procedure always receives both parameters.
                command.Parameters.Add("@UserName", SqlDbType.NVarChar, 256).Value = (object)userName ?? DBNull.Value;
                command.Parameters.Add("@ProcessMnemotecnic", SqlDbType.NVarChar, 256).Value = (object)processMnemotecnic ?? DBNull.Value;
                // @IsAllowed is output-only and given no input value. Its Value is read only after
                // ExecuteNonQuery returns, because output parameters are filled in when the
                // command completes.
                var allowed = command.Parameters.Add("@IsAllowed", SqlDbType.Bit);
                allowed.Direction = ParameterDirection.Output;

                connection.Open();
                // The returned number is ExecuteNonQuery's rows-affected count, not the permission
                // answer; callers get the answer through isAllowed.
                int result = command.ExecuteNonQuery();
                // The checks short-circuit before Convert runs. A returned bit 1 gives true, while
                // null or DBNull gives false without converting anything.
                isAllowed = allowed.Value != null && allowed.Value != DBNull.Value && Convert.ToBoolean(allowed.Value);
                return result;
            }
        }

        /// <summary>
        /// Grants (isGranted true) or revokes a process for a role in adm.ui_permission.
        /// </summary>
        public virtual int TogglePermission(int roleId, int processId, bool isGranted)
        {
            // The NOT EXISTS guard makes granting idempotent: granting a pair that is already
            // present inserts no second row.
            const string grant = "IF NOT EXISTS (SELECT * FROM adm.ui_permission WHERE roleId = @roleId AND processId = @processId) "
                               + "INSERT INTO adm.ui_permission (roleId, processId) VALUES (@roleId, @processId)";
            // Revoking a pair that is not there deletes nothing and does not fail; the affected
            // count is simply 0.
            const string revoke = "DELETE FROM adm.ui_permission WHERE roleId = @roleId AND processId = @processId";

            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (var command = new SqlCommand(isGranted ? grant : revoke, connection))
            {
                // Both SQL texts use the same two parameters, so one binding serves whichever text
                // was chosen.
                command.Parameters.Add("@roleId", SqlDbType.Int).Value = roleId;
                command.Parameters.Add("@processId", SqlDbType.Int).Value = processId;

                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The processes of adm.ui_process (ctlProcessAdmin's tree), each with GrantedRoles: the ids of the roles
    /// adm.ui_permission grants it, separated by commas.
    /// </summary>
    [DataObject]
    public class ProcessTableAdapter : Component
    {
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public virtual DataTable GetData()
        {
            var processes = new DataTable("ui_process");
            var permissions = new DataTable("ui_permission");
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                // Both fills share one connection that is never opened explicitly.
                // SqlDataAdapter.Fill opens a closed connection and closes it again itself.
                new SqlDataAdapter("SELECT processId, mnemotecnic, processdesc FROM adm.ui_process ORDER BY processdesc", connection).Fill(processes);
                new SqlDataAdapter("SELECT roleId, processId FROM adm.ui_permission", connection).Fill(permissions);
            }
            // GrantedRoles is added after the fill, so it is computed here and never read from the
            // database.
            processes.Columns.Add("GrantedRoles", typeof(string));
            foreach (DataRow process in processes.Rows)
            {
                var roles = new System.Collections.Generic.List<string>();
                foreach (DataRow permission in permissions.Rows)
                {
                    // Every permission row is compared with every process row. Convert.ToInt32
                    // makes the comparison independent of the boxed types the fill produced for
                    // processId.
                    if (Convert.ToInt32(permission["processId"]) == Convert.ToInt32(process["processId"]))
                    {
                        roles.Add(permission["roleId"].ToString());
                    }
                }
                // Example: for process 7 with permission rows (2,7), (5,7) and (3,8), GrantedRoles
                // becomes "2,5". A process with no permissions gets an empty string.
                process["GrantedRoles"] = string.Join(",", roles);
            }
            return processes;
        }
    }

    /// <summary>The roles of adm.ui_role (ctlProcessAdmin's roles grid).</summary>
    [DataObject]
    public class RoleTableAdapter : Component
    {
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public virtual DataTable GetData()
        {
            var roles = new DataTable("ui_role");
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                // Roles are sorted by roleorder, with roleid breaking ties, so roles of equal
                // order keep a fixed sequence.
                new SqlDataAdapter("SELECT roleid, rolesdesc, defaulttab, roleorder FROM adm.ui_role ORDER BY roleorder, roleid", connection).Fill(roles);
            }
            return roles;
        }

        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public virtual int Insert(string rolesdesc, int? defaulttab, int? roleorder)
        {
            // The new roleid is computed inside the INSERT as the current maximum plus one.
            // COALESCE makes it 1 when the table is empty. The 0 passed as roleid is bound but
            // this text never reads it.
            return Execute("INSERT INTO adm.ui_role (roleid, rolesdesc, defaulttab, roleorder) "
                         + "SELECT COALESCE(MAX(roleid), 0) + 1, @rolesdesc, @defaulttab, @roleorder FROM adm.ui_role", 0, rolesdesc, defaulttab, roleorder);
        }

        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public virtual int Update(string rolesdesc, int? defaulttab, int? roleorder, int roleid)
        {
            // Every column is overwritten, so passing a null defaulttab or roleorder clears the
            // stored value. A roleid that matches no row returns 0.
            return Execute("UPDATE adm.ui_role SET rolesdesc = @rolesdesc, defaulttab = @defaulttab, roleorder = @roleorder WHERE roleid = @roleid",
                roleid, rolesdesc, defaulttab, roleorder);
        }

        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public virtual int Delete(int roleid)
        {
            // Only @roleid is used here; the other three parameters are bound as NULL and ignored
            // by the DELETE.
            return Execute("DELETE FROM adm.ui_role WHERE roleid = @roleid", roleid, null, null, null);
        }

        /// <summary>
        /// Binds all four parameters whatever the SQL text names, so the three public methods can
        /// share one binding. It returns the affected row count.
        /// </summary>
        private static int Execute(string sql, int roleid, string rolesdesc, int? defaulttab, int? roleorder)
        {
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@roleid", SqlDbType.Int).Value = roleid;
                command.Parameters.Add("@rolesdesc", SqlDbType.NVarChar, 255).Value = (object)rolesdesc ?? DBNull.Value;
                command.Parameters.Add("@defaulttab", SqlDbType.Int).Value = (object)defaulttab ?? DBNull.Value;
                command.Parameters.Add("@roleorder", SqlDbType.Int).Value = (object)roleorder ?? DBNull.Value;

                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
