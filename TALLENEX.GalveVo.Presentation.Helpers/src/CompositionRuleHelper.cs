/*
 * Loads a logic rule by its versioned id and wraps it in a CompositionRule. It uses a
 * LogicEngineAdmin that each helper instance builds once from the default connection string.
 */
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Composition.LogicRules;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class CompositionRuleHelper
    {
        private LogicEngineAdmin lea;

        public CompositionRuleHelper()
        {
            string connectionString = DDLService.GetDefaultConnectionString();

            lea = new LogicEngineAdmin(connectionString);
        }

        public CompositionRule GetCompositionRuleByVersionedRuleId(int versionedRuleId)
        {
            LogicRule rule = lea.GetRuleByVersionId(versionedRuleId);

            return new CompositionRule(rule);
        }
    }
}
