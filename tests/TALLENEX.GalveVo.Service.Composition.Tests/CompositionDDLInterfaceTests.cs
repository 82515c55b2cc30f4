using Xunit;

namespace TALLENEX.GalveVo.Service.Composition.Tests
{
    public class CompositionDDLInterfaceTests
    {
        // A matching quality accepts its own status and every better one; none configured sets no restriction.
        [Fact]
        public void MatchingQualityExpandsToItsAndBetterStatuses()
        {
            var ddl = new CompositionDDLInterface();

            Assert.Equal(new[] { "1", "2", "3" }, ddl.ExpandQualities(3));
            Assert.Empty(ddl.ExpandQualities(0));
        }
    }
}
