/*
 * Reads every row of the matching status table in its sort order through the default connection
 * and returns each row as a MatchingStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Linq.SqlClient;

using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Service.StateMachine;

using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Matching
{
	public class MatchingHelpersManager
	{
        public List<MatchingStatus> GetMatchingStatuses()
        {
            // Created before the query, so an empty table yields an empty list rather than null.
            List<MatchingStatus> statuses = new List<MatchingStatus>();
            
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                using (SqlCommand sqlCommand 
                    = new SqlCommand(@"select [status_id], [status] from [adm].[matching_status] order by [sort_order]", connection))
                {
                    // A timeout of zero lets the query run without a time limit instead of failing
                    // after the default wait.
                    sqlCommand.CommandTimeout = 0;

                    connection.Open();
                    using (SqlDataReader result = sqlCommand.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            // Rows are added in reader order, which keeps the sort order from the
                            // query.
                            statuses.Add(new MatchingStatus(Convert.ToInt32(result["status_id"]),
                                Convert.ToString(result["status"])));
                        }
                    }
                }
            }

            return statuses;
        }

    }
}
