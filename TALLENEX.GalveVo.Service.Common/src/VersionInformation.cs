/*
 * Reads version data from the adm.parameter table over the default connection string. One method
 * joins the major, minor and build values into a dotted string, and the other returns the build
 * value alone. Each call opens its own data-access object and disposes it through a using block.
 * Both return an empty string when the query yields no rows.
 */
using System;
using System.Linq;
using System.Data;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.Service.Common
{
    public static class VersionInformation
    {
        public static string GetVersionInformation()
        {
            var sql = string.Format(@"select parameter_name, parameter_value
                                           from adm.parameter
                                           where parameter_name in ('major', 'minor', 'build')");

            using (var dataAccess = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                var dt = dataAccess.ExecuteQuery(sql);

                if (dt.Rows.Count > 0)
                {
                    // Parts start as "0" so that a table holding only some of the three names
                    // still yields three dot-separated parts; for example, only major=2 gives
                    // "2.0.0".
                    var version = new string[] { "0", "0", "0" };

                    foreach (DataRow dr in dt.Rows)
                    {
                        var value = DBUtils.GetDBNullableValueString(dr["parameter_value"]);

                        // If a name appears in more than one row, the last row read overwrites the
                        // earlier value.
                        switch (Convert.ToString(dr["parameter_name"]))
                        {
                            case "major":
                                version[0] = value;
                                break;
                            case "minor":
                                version[1] = value;
                                break;
                            case "build":
                                version[2] = value;
                                break;
                        }
                    }

                    return string.Join(".", version);
                }
                else
                    return string.Empty;
            }
        }

        public static string GetBuildInformation()
        {
            var sql = string.Format(@"select parameter_value
                                           from adm.parameter
                                           where parameter_name = 'build'");

            using (var dataAccess = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                var dt = dataAccess.ExecuteQuery(sql);

                if (dt.Rows.Count > 0)
                {
                    // Only the first row is read, and the query sets no order, so which row wins
                    // for a repeated name is not fixed.
                    return DBUtils.GetDBNullableValueString(dt.Rows[0]["parameter_value"]);
                }
                else
                    return string.Empty;
            }
        }
    }
}
