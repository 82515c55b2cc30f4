/*
 * Gives UI code matching reports and lookup lists by building service requests. The two report
 * methods put the session user name on each request and return one table from the service's
 * report. Match statuses are kept in session after the first load, so later calls reuse them.
 * Scopes are fetched again from the tagging rules on every call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.RulesManagement;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.UI
{
    public class MatchingHelper
    {
        /// <summary>
        /// Metodo que trae el reporte master
        /// </summary>
        public DataTable GetReportMaster(long matchingRuleId, bool showOnlyIssues, bool isExpandedQuality)
        {
            // Each request carries the current session's user name alongside the rule and filter
            // flags.
            GetMatchingReportMasterRequest masterReportArgs = new GetMatchingReportMasterRequest()
            {
                MatchingRuleId = matchingRuleId,
                OnlyIssues = showOnlyIssues,
                ExpandQualityDetails = isExpandedQuality,
                UserId = SessionCommon.UserName,
            };

            MatchingService mService = new MatchingService();

            // Only the master table of the returned report is handed back; the rest of the
            // response is dropped.
            return mService.GetMatchingReportMaster(masterReportArgs).Report.Master;
        }

        /// <summary>
        /// Metodo que trae el reporte detail
        /// </summary>
        public DataTable GetReportDetail(int bucketId, int entityId, long matchingRuleId)
        {
            // Same flow as the master report, but for one bucket and entity under the rule,
            // returning the detail table.
            GetMatchingReportDetailRequest detailReportArgs = new GetMatchingReportDetailRequest()
            {
                EntityId = entityId,
                BucketId = bucketId,
                MatchRuleId = matchingRuleId,
                UserId = SessionCommon.UserName,
            };
            MatchingService mService = new MatchingService();

            return mService.GetMatchingReportDetail(detailReportArgs).Report.Detail;
        }

        public int BreakMatch(int MatchId, string Source)
        {
            BreakMatchRequest breakMatchRequest = new BreakMatchRequest();
            breakMatchRequest.MatchToBreakId = MatchId;

            MatchingService mService = new MatchingService();
            return 0;
        }

        public List<MatchingStatus> getCompositionQualities()
        {
            // The null check makes the load happen once per session; an empty list is not null, so
            // it is cached and not reloaded.
            if (SessionCommon.Qualities == null)
            {
                MatchingRuleHelper helper = new MatchingRuleHelper();
                SessionCommon.Qualities = helper.GetMatchingStatuses();
            }
            return SessionCommon.Qualities;
        }

        /// <summary>
        /// Gets the scopes from specific entity
        /// </summary>
        public List<Tag> GetScopes(string entityName)
        {
            // An empty name gives an empty list, without the None entry that other results start
            // with.
            if (entityName == "") return new List<Tag>();

            TaggerRulesManager taggerRulesManager = new TaggerRulesManager();
            List<Tag> listTag = new List<Tag>();
            // The None entry with TagId -1 goes first, ahead of the entity's tags; for example,
            // two tags give three items.
            listTag.Add(new Tag { Label = "None", TagId = -1 });

            GetAllTagsByEntityRequest request = new GetAllTagsByEntityRequest();

            request.EntityName = entityName;

            GetAllTagsByEntityResponse response = taggerRulesManager.GetAllTagsByEntity(request);

            listTag.AddRange(response.Tags);

            return listTag;
        }
    }
}
