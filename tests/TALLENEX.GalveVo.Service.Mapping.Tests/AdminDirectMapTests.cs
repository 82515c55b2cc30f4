using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.Service.Mapping.Tests
{
    public class AdminDirectMapTests
    {
        // A direct map as the mapping admin saves it (027 MappingHelper.CreateMapDirect): its entry references the source
        // attribute by its four-part name. The source read selects that column and the key; the map copies its value.
        [Fact]
        public void DirectMapOfTheMappingAdminReadsItsSourceColumnAndCopiesItsValue()
        {
            var entry = new RuleEntry(ParameterType.ReferenceAttribute, "src.source.export.name");
            var rule = new MappingRule(MappingRule.MapDescription.Direct, "ldm.src.Trade.name", entry, "src.source.export", "Main", "Default", "tester", "rule-1", "Copy name");

            var manager = new MappingRuleManager(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));
            Assert.Equal(new[] { "name", "export_id" }, manager.DetermineRequiredAttributes(rule, new SourceModel().Export, null).Select(a => a.Name));

            var engine = new ExecutionEngine(new RulesCache(), new MemoryModule());
            engine.LocalMemory.SetElement("src.source.export", ResultType.Data, new Dictionary<string, string> { { "export_id", "7" }, { "name", "acme" } });
            Assert.Equal(new KeyValuePair<string, string>("name", "acme"), rule.ExecuteMap(engine));
        }
    }
}
