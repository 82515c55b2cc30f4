using System;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.RulesManager;
using Xunit;

namespace TALLENEX.GalveVo.Service.RulesManagement.Tests
{
    /// <summary>
    /// The rules manager as the web site (027 Rules.cs) calls it in process. Only the context list and the request
    /// check run without the database; keywords, rule search and details read adm.tag and the logic engine's tables.
    /// </summary>
    public class RulesManagerServiceTests
    {
        [Fact]
        public void ContextGroupsAreMappingAndComposition()
        {
            ListRuleGroupsResponse response = new RulesManagerService().ListRuleGroups(new ListRuleGroupsRequest { GroupFilter = Group.Context });

            Assert.Equal(new[] { "Mapping", "Composition" }, response.RuleGroupValues.Select(v => v.GroupValue));
            Assert.All(response.RuleGroupValues, v => Assert.Equal(Group.Context, v.Group));
        }

        [Fact]
        public void RuleDetailsWithoutAMasterRuleIdAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => new RulesManagerService().GetRuleDetails(new GetRuleDetailsRequest { MasterRuleId = 0 }));
        }
    }
}
