/*
 * Checks in memory that DistributionFileDefinition keeps ExceptionDistribution and
 * ExceptionDistributionId in step, and that ExceptionDistributionDefinition stores zero ids and
 * periods as null.
 */
using Xunit;

namespace TALLENEX.GalveVo.Distribution.Helpers.Tests
{
    // No database here: loading a linked exception distribution would fail, so these cases must not load.
    public class DistributionDefinitionTests
    {
        [Fact]
        public void AFileDefinitionKeepsItsExceptionDistributionLinkInStepWithoutLoadingAnUnsetOne()
        {
            var definition = new DistributionFileDefinition();

            // With no id set, reading the link gives an empty definition with id 0 and no
            // severities instead of loading one.
            var none = definition.ExceptionDistribution;
            Assert.Equal(0, none.ExceptionDistributionId);
            Assert.Null(none.ExceptionSeverities);

            // Setting the link copies its id, 12, onto the file definition; setting it to null
            // clears the id to null.
            definition.ExceptionDistribution = new ExceptionDistributionDefinition { ExceptionDistributionId = 12 };
            Assert.Equal(12, definition.ExceptionDistributionId);

            definition.ExceptionDistribution = null;
            Assert.Null(definition.ExceptionDistributionId);
        }

        [Fact]
        public void AZeroActionedStatusOrReleasePeriodIsSavedAsNone()
        {
            // All three are set to 0, but only the actioned status and the release period turn
            // into null. ReleaseInterval keeps its 0.
            var distribution = new ExceptionDistributionDefinition { ExceptionActionedStatusId = 0, ReleaseIntervalPeriod = 0, ReleaseInterval = 0 };

            Assert.Null(distribution.ExceptionActionedStatusId);
            Assert.Null(distribution.ReleaseIntervalPeriod);
            Assert.Equal(0, distribution.ReleaseInterval);
        }
    }
}
