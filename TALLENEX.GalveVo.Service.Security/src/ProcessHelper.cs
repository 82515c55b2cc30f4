/*
 * Loads from the database the roles that hold a permission on a given process, mapping each row of
 * adm.ui_role into a Role; the result can be compared against a user's roles with
 * RolesHelper.HasIntersection.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Security;

namespace TALLENEX.GalveVo.Service.Security
{
    public static class ProcessHelper
    {
        public static List<Role> GetProcessRoles(int processId)
        {
            List<Role> roles=new List<Role>();
            // The IN subquery yields each matching role once, even when that role has several
            // permission rows for the process.
            string command = "SELECT r.roleid, r.rolesdesc "
                           + "FROM adm.ui_role r "
                           + "WHERE r.roleid in (SELECT roleId FROM adm.ui_permission WHERE processId = @processId)";
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(command, connection))
                {
                    cmd.Parameters.Add("@processId", SqlDbType.Int).Value = processId;
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // Column ordinals are resolved once from the result schema, before any row
                        // is read, rather than by name on every row.
                        int ordRoleId = rdr.GetOrdinal("roleid");
                        int ordRoleLabel = rdr.GetOrdinal("rolesdesc");
                        while (rdr.Read())
                        {
                            Role role = new Role();
                            role.RoleId = rdr.GetInt32(ordRoleId);
                            role.RoleLabel=rdr.GetString(ordRoleLabel);
                            roles.Add(role);
                        }
                    }
                }
            }
            // With no matching rows the list comes back empty, never null.
            return roles;
        }
    }
}
