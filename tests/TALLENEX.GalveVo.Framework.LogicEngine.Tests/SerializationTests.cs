/*
 * Round-trips values through the logic engine's serializers. DataSerializer writes an object and
 * reads it back from the type's full name. ScheduleCreationHelper converts a
 * SchedulingRuleTemplate into a rule and back.
 */
using System.Collections.Generic;
using Xunit;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void DataSerializerReadsBackWhatItWrote()
        {
            // "a<b" holds a character that must be escaped when written as XML.
            var value = new Dictionary<string, string> { { "px", "12.5" }, { "name", "a<b" } };

            var xml = DataSerializer.SerializeObject(value);
            // DeserializeObject gets the type by its full name, not as a Type.
            var readBack = (Dictionary<string, string>)DataSerializer.DeserializeObject(value.GetType().FullName, xml);

            Assert.Equal(value, readBack);
        }

        [Fact]
        public void SchedulingRuleSurvivesTheTripThroughALogicRule()
        {
            var template = new SchedulingRuleTemplate(3, 4, "Nightly", true, "0 2 * * *", "ftp://127.0.0.1/in", "0 3 * * *",
                new List<string> { "ftp://127.0.0.1/a", "ftp://127.0.0.1/b" }, new List<string>(), new List<string> { "UK" },
                "US", "note", new List<string> { "k" }, new List<string> { "i" }, true, 5);
            var helper = new ScheduleCreationHelper("Data Source=127.0.0.1");

            // The assertions cover the fields that could change place on the round trip, including
            // the two keyword lists, where only the second one ({"i"}) must come back as
            // InternalKeywords.
            var readBack = helper.LogicRuleAsSchedulingRule(helper.SchedulingRuleAsRule(template));

            Assert.True(readBack.Active);
            Assert.Equal(template.Schedule, readBack.Schedule);
            Assert.Equal(template.FtpRetryLocations, readBack.FtpRetryLocations);
            Assert.Empty(readBack.FolderRetryLocations);
            Assert.Equal(template.Calendars, readBack.Calendars);
            Assert.Equal("US", readBack.OverrideCalendar);
            Assert.Equal(new List<string> { "i" }, readBack.InternalKeywords);
        }
    }
}
