/*
 * Checks that the tagging service and its managers refuse incomplete input and name the missing
 * field, before any database is touched. One case hosts the service over HTTP on a free loopback
 * port and reads the refusals as SOAP faults. The other cases call the rule and tag-type managers
 * directly and read the parameter name of the ArgumentException each one throws.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using Xunit;

namespace TALLENEX.GalveVo.Service.Tagging.Tests
{
    // No database here: every case below must be refused before a connection is opened.
    public class TaggingTests
    {
        [Fact]
        public void WcfHostCreatesTheInternalTaggerServiceAndItRefusesIncompleteRequests()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the service host can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/TaggerService.svc";
            listener.Stop();

            // The service type is found by its full name in the assembly holding
            // TaggerRulesManager, and GetType gives null if that name doesn't match.
            var serviceType = typeof(TaggerRulesManager).Assembly.GetType("TALLENEX.GalveVo.Service.Tagging.TaggerService");
            var host = new ServiceHost(serviceType, new Uri(address));
            host.AddServiceEndpoint(typeof(ITaggerService), new BasicHttpBinding(), "");
            // Without exception details in faults, the fault message would not carry the field
            // names that the asserts below look for.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            try
            {
                var client = new ChannelFactory<ITaggerService>(new BasicHttpBinding(), address).CreateChannel();

                // ThrowsAny also accepts subclasses, such as the FaultException<ExceptionDetail>
                // that detailed faults arrive as.
                var noClause = Assert.ThrowsAny<FaultException>(() => client.ValidateWhereClause(new ValidateWhereClauseRequest { EntityName = "ldm.Security" }));
                var noEntity = Assert.ThrowsAny<FaultException>(() => client.ValidateWhereClause(new ValidateWhereClauseRequest { WhereClause = "price > 10" }));
                var noRuleType = Assert.ThrowsAny<FaultException>(() => client.ExecuteRulesByRuleType(new ExecuteRulesByRuleTypeRequest()));

                Assert.Contains("where_clause", noClause.Message);
                Assert.Contains("entity_name", noEntity.Message);
                Assert.Contains("ruleTypeId", noRuleType.Message);
            }
            finally
            {
                // Closing in finally frees the port even when an assert fails.
                host.Close();
            }
        }

        [Fact]
        public void TagRulesAreRefusedWithTheMissingFieldNamed()
        {
            var manager = new TaggerRulesManager();
            var rule = new TagRule { EntityName = "ldm.Security", RuleName = "Large", RuleTypeId = 32, TagId = 4 };

            var noClause = Assert.Throws<ArgumentNullException>(() => manager.SaveRule(new SaveRuleRequest { Rule = rule }));
            // The same rule is reused. First it lacks only a where clause; then the clause is set
            // and TagId is zeroed, so the tag is the only missing field.
            rule.WhereClause = "price > 10";
            rule.TagId = 0;
            var noTag = Assert.Throws<ArgumentNullException>(() => manager.SaveRule(new SaveRuleRequest { Rule = rule }));
            // Rule type 0 would read as "every rule", so listing by type refuses it.
            var noRuleType = Assert.Throws<ArgumentNullException>(() => manager.GetRulesByRuleType(new GetRulesByRuleTypeRequest()));

            Assert.Equal("whereclause", noClause.ParamName);
            Assert.Equal("tagid", noTag.ParamName);
            Assert.Equal("request", noRuleType.ParamName);
        }

        [Fact]
        public void TagTypesAndTagsAreRefusedWithoutNameOrType()
        {
            var manager = new TaggerTagTypesManager();

            var noName = Assert.Throws<ArgumentNullException>(() => manager.SaveTagType(new SaveTagTypeRequest { TagTypeItem = new TagType() }));
            // Assert.Throws matches the exact type, so a tag without a type must be refused with a
            // plain ArgumentException, not its null-argument subclass.
            var noType = Assert.Throws<ArgumentException>(() => manager.SaveTag(new SaveTagRequest { Tag = new Tag { Label = "High", TagData = "H" } }));

            Assert.Equal("TagTypeName", noName.ParamName);
            Assert.Equal("tagtypeid", noType.ParamName);
        }
    }
}
