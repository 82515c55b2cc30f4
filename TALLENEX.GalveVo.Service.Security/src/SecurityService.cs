/*
 * Decides whether a user may run a process by reading the user's roles from the database and
 * checking them against the process's roles. IsAllowed calls GetAllUserRoles, which joins the role
 * and user-role tables by user name on the default connection. It then passes that list and
 * ProcessHelper's roles for the process to RolesHelper.HasIntersection, whose result becomes
 * Allowed.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.Security;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Security
{
    public class SecurityService : ISecurity
    {

        
        public IsAllowedSecurityResponse IsAllowed(IsAllowedSecurityRequest request)
        {
            IsAllowedSecurityResponse response = new IsAllowedSecurityResponse();

            // The request's UserId is used as the user name for the query, and each call opens a
            // new database connection.
            response.Allowed=RolesHelper.HasIntersection(GetAllUserRoles(new GetAllUserRolesRequest { UserId = request.UserId }).Roles, ProcessHelper.GetProcessRoles(request.ProcessId));

            return response;
        }

        public GetAllUserRolesResponse GetAllUserRoles(GetAllUserRolesRequest request)
        {
            GetAllUserRolesResponse response = new GetAllUserRolesResponse();
            string command = "SELECT r.roleid, r.rolesdesc "
                           + "FROM adm.ui_role r "
                           + "    INNER JOIN adm.ui_user_role ur ON ur.roleid = r.roleid "
                           + "WHERE ur.username = @userName";
            // The list is set before querying, so a user with no matching rows gets an empty list
            // rather than null.
            response.Roles = new List<Role>();
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(command, connection))
                {
                    // UserId is bound as a typed parameter instead of being concatenated into the
                    // SQL text.
                    cmd.Parameters.Add("@userName", SqlDbType.NVarChar, 256).Value = request.UserId;
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // Column ordinals are resolved once before the loop rather than on every
                        // row.
                        int ordRoleId = rdr.GetOrdinal("roleid");
                        int ordRoleLabel = rdr.GetOrdinal("rolesdesc");
                        while (rdr.Read())
                        {
                            Role role = new Role();
                            // GetInt32 and GetString throw on a database NULL, so both columns
                            // must hold non-null values of these types.
                            role.RoleId = rdr.GetInt32(ordRoleId);
                            role.RoleLabel = rdr.GetString(ordRoleLabel);
                            response.Roles.Add(role);
                        }
                    }
                }
            }
            return response;
        }
    }
}
