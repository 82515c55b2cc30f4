/*
 * Looks up the file distribution definitions that belong to one composition and returns their ids
 * and names. ListDistributionFids checks the request, runs one parameterised SELECT through
 * SimpleDataAccess on the default connection, and maps each row into a summary. Dispose releases
 * nothing.
 */
using System.Linq;

namespace TALLENEX.GalveVo.Service.Distribution
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using TALLENEX.GalveVo.Framework.ContractModel.Distribution;
    using TALLENEX.TM.Framework.DDL;

    public class DistributionService : IDistribution, IDisposable
    {
        #region IDistribution 成员

        public ListDistributionFidsResponse ListDistributionFids(ListDistributionFidsRequest request)
        {
            // A composition id of 0 is rejected just like a null request, and both throw
            // ArgumentNullException for "request".
            if (request == null || request.CompositionId == 0)
                throw new ArgumentNullException("request");

            var response = new ListDistributionFidsResponse
                               {
                                   DistributionFidSummarys = new List<DistributionFidSummary>()
                               };

            const string sqlText = @"SELECT file_distribution_id,file_distribution_name FROM adm.File_distribution_definition WHERE composition_id=@compositionId";
            using (var sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                // ToList reads every row before the using block disposes sda. Column indexes 0 and
                // 1 follow the SELECT order. A composition with no definitions yields an empty
                // list.
                response.DistributionFidSummarys = sda
                    .Statement(sqlText)
                    .WithInParameter("@compositionId", DbType.Int64, 0, request.CompositionId)
                     .UsingStrategy(new SimpleDataAccess.CommandExecutionStrategy<IEnumerable<IDataRecord>>(SimpleDataAccess.EnumerateDataReader))
                    .Execute()
                     .Select(f => new DistributionFidSummary
                                    {
                                        DistributionFidId = f.GetInt64(0),
                                        DistributionFidName = f.GetString(1)
                                    }).ToList();
            }
            return response;
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
        }

        #endregion
    }
}
