/*
 * Exposes the matching service operations. Most methods copy fields from their request into one
 * MatchingManager call and put the result, along with any out values, into a new response. The
 * last two operations query adm.match_no_hash directly with ADO.NET, reading row ids for a bucket
 * or bucket ids for a source row. No state is kept between calls, and each direct query opens and
 * disposes its own connection on the default connection string.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Matching
{
    public class MatchingService : IMatchingService
    {
        /// <summary>
        /// Uses MatchingReportMaster data type
        /// </summary>
        public GetMatchingReportMasterResponse GetMatchingReportMaster(GetMatchingReportMasterRequest request)
        {
            GetMatchingReportMasterResponse response = new GetMatchingReportMasterResponse();
            MatchingReportMaster report = new MatchingReportMaster();
            // The rule id and both flags are passed through unchanged, and the summary comes back
            // as a DataTable.
            report.Master = MatchingManager.GetMatchingSummary(request.MatchingRuleId, request.OnlyIssues, request.ExpandQualityDetails);        
            // A DataTable without a name cannot be serialized into the response.
            report.Master.TableName = "MatchingSummary";

            response.Report = report;
            return response;
        }

        /// <summary>
        /// Uses MatchingReportDetail data type
        /// </summary>
        public GetMatchingReportDetailResponse GetMatchingReportDetail(GetMatchingReportDetailRequest request)
        {
            GetMatchingReportDetailResponse response = new GetMatchingReportDetailResponse();
            MatchingReportDetail report = new MatchingReportDetail();
            // The manager takes a list of buckets but the request names only one, so it is wrapped
            // in a one-item list. The final argument is fixed to false here.
            List<long> bucketIds = new List<long> { request.BucketId };
            report.Detail = MatchingManager.GetMatchingDetails(request.EntityId, bucketIds, 
                request.MatchRuleId, false);

            response.Report = report;
            return response;
        }        

        public GetMatchDelailsResponse GetMatchDelails(GetMatchDelailsRequest request)
        {
            GetMatchDelailsResponse response = new GetMatchDelailsResponse();
            // The manager reports the frozen column count and the source row values through out
            // parameters. They start at 0 and empty, and are copied into the response after the
            // call.
            int freezedColumnsCount = 0;
            string sourceRowValues = string.Empty;
            response.Data = MatchingManager.GetMatchDetails(request.EntityId, request.BucketId,
                request.MatchingRuleId, request.MatchId, request.SourceEntityId, out freezedColumnsCount, out sourceRowValues);
            response.FreezedColumnsCount = freezedColumnsCount;
            response.SourceRowValues = sourceRowValues;

            return response;
        }
        
        public GetActionsForBucketResponse GetActionsForBucket(GetActionsForBucketRequest request)
        {
            GetActionsForBucketResponse response = new GetActionsForBucketResponse();
            // Rule id and bucket id are forwarded as they are, and the manager's list of actions
            // becomes the response.
            response.Actions = MatchingManager.GetActionsForBucket(request.MatchingRuleId, request.BucketId);
            return response;
        }

        public GetMatchDelailsForOverrideResponse GetMatchDelailsForOverride(GetMatchDelailsForOverrideRequest request)
        {
            GetMatchDelailsForOverrideResponse response = new GetMatchDelailsForOverrideResponse();
            int freezedColumnsCount = 0;
            // As in GetMatchDelails, the frozen column count arrives through an out parameter and
            // is copied into the response.
            response.Data = MatchingManager.GetMatchDelailsForOverride(request.OverrideId, request.Target,
                out freezedColumnsCount);
            response.FreezedColumnsCount = freezedColumnsCount;

            return response;
        }

        public GetSourceEntitiesOfInterestForBucketRowResponse GetSourceEntitiesOfInterestForBucketRow(
            GetSourceEntitiesOfInterestForBucketRowRequest request)
        {
            GetSourceEntitiesOfInterestForBucketRowResponse response = 
                new GetSourceEntitiesOfInterestForBucketRowResponse();
            // The four ids are forwarded in request order, and the manager's result becomes
            // SourceEntities.
            response.SourceEntities = MatchingManager.GetSourceEntitiesOfInterestForBucketRow(request.EntityId,
                request.SchemaId, request.BucketId, request.AcId);

            return response;
        }

        public GetChoiceRowsForSoruceEntityResponse GetChoiceRowsForSoruceEntity(
            GetChoiceRowsForSoruceEntityRequest request)
        {
            GetChoiceRowsForSoruceEntityResponse response = new GetChoiceRowsForSoruceEntityResponse();
            int freezedColumnsCount = 0;
            // IgnoreMatchingScope is passed through unchanged, and the frozen column count is
            // returned through an out parameter.
            response.Data = MatchingManager.GetChoiceRowsForSourceEntity(request.DestinationEntityId,
                request.MatchingRuleId, request.IgnoreMatchingScope, request.SourceEntityId,
                out freezedColumnsCount);
            response.FreezedColumnsCount = freezedColumnsCount;

            return response;
        }

        public ApplyMakeAndBreakResponse ApplyActionToRows(ApplyMakeAndBreakRequest request)
        {
            ApplyMakeAndBreakResponse response = new ApplyMakeAndBreakResponse();
            // Every field of the request is forwarded in this order, and the value the manager
            // returns is reported as the response's OverrideId.
            response.OverrideId = MatchingManager.ApplyMakeAndBreak(request.Action, request.UserName, request.MatchingRuleId,
                request.MatchRuleId, request.SourceEntityId, request.SourceRowId, request.SourceBucketId,
                request.DestinationRowId, request.DestinationBucketId, request.SourceRowValues,
                request.ExpirationDate, request.Description);

            return response;
        }

        public GetSourceEntitiesOfInterestResponse GetSourceEntitiesOfInterest(GetSourceEntitiesOfInterestRequest ofInterestRequest)
        {
            GetSourceEntitiesOfInterestResponse response = new GetSourceEntitiesOfInterestResponse();
            response.SourceEntities = MatchingManager.GetSourceEntitiesOfInterest(ofInterestRequest.EntityId,
                ofInterestRequest.MatchingRuleId, ofInterestRequest.IgnoreMatchingScope);

            return response;
        }

        public GetAllBucketIdsForAmbiguityRowResponse GetAllBucketIdsForAmbiguityRow(GetAllBucketIdsForAmbiguityRowRequest request)
        {
            GetAllBucketIdsForAmbiguityRowResponse response = new GetAllBucketIdsForAmbiguityRowResponse();
            response.BucketIds = MatchingManager.GetAllBucketIdsForAmbiguityRow(request.MatchingRuleId, request.BucketId);

            return response;
        }

        public GetMatchIdsForBucketResponse GetMatchIdsForBucket(GetMatchIdsForBucketRequest request)
        {
            // A zero BucketId is handled like a missing request and raises ArgumentNullException
            // naming the request, so callers must pass a nonzero bucket id.
            if (request == null || request.BucketId == 0)
            {
                throw new ArgumentNullException("request");
            }
            GetMatchIdsForBucketResponse response = new GetMatchIdsForBucketResponse();
            // RowIds starts empty, so a bucket with no rows yields an empty list rather than null.
            response.RowIds = new List<long>();

            string query =
            @"SELECT [ac_id] FROM adm.match_no_hash WHERE bucket_id=@bucket_id";

            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                SqlCommand selectCommand = new SqlCommand(query, connection);
                // A CommandTimeout of 0 lets the query run with no time limit.
                selectCommand.CommandTimeout = 0;
                try
                {
                    // The bucket id is sent as a BigInt parameter, and each ac_id is read with
                    // GetInt64, so the column must hold 64-bit integers or the read throws.
                    selectCommand.Parameters.Add("@bucket_id", System.Data.SqlDbType.BigInt).Value = request.BucketId;
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            response.RowIds.Add(reader.GetInt64(0));
                        }
                    }
                }
                finally
                {
                    // The command is disposed in finally even when the read throws, and the
                    // connection is closed by its own using block.
                    selectCommand.Dispose();
                }
            }
            return response;
        }

        public GetBucketIdsForMatchResponse GetBucketIdsForMatch(GetBucketIdsForMatchRequest request)
        {
            // A zero SourceRowId is rejected like a missing request, with ArgumentNullException
            // naming the request.
            if (request == null || request.SourceRowId == 0)
            {
                throw new ArgumentNullException("request");
            }
            GetBucketIdsForMatchResponse response = new GetBucketIdsForMatchResponse();
            response.BucketIds = new List<long>();

            // This is the reverse of GetMatchIdsForBucket: each table row for the source row gives
            // one bucket id, so a row found in three buckets returns three ids.
            string query =
            @"SELECT bucket_id FROM adm.match_no_hash WHERE ac_id=@sourceRowId";

            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                SqlCommand selectCommand = new SqlCommand(query, connection);
                selectCommand.CommandTimeout = 0;
                try
                {
                    selectCommand.Parameters.Add("@sourceRowId", System.Data.SqlDbType.BigInt).Value = request.SourceRowId;
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            response.BucketIds.Add(reader.GetInt64(0));
                        }
                    }
                }
                finally
                {
                    selectCommand.Dispose();
                }
                // Returning from inside the using block still disposes the connection on the way
                // out.
                return response;
            }
        }
    }
}
