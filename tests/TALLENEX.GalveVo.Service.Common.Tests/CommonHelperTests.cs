/*
 * Checks the SQL IN-list text that CommonHelper.GetListOfIds builds from numbers and from strings.
 */
using System.Collections.Generic;
using Xunit;

namespace TALLENEX.GalveVo.Service.Common.Tests
{
    public class CommonHelperTests
    {
        [Fact]
        public void BuildsQuotedSqlInLists()
        {
            // Numbers are quoted, separated by ", " and preceded by a space.
            Assert.Equal(" '1', '22'", CommonHelper.GetListOfIds(new List<long> { 1, 22 }));
            // Strings have no spaces between them, and an embedded single quote is doubled.
            Assert.Equal("'a','O''Brien'", CommonHelper.GetListOfIds(new List<string> { "a", "O'Brien" }));
        }

        [Fact]
        public void AnEmptyListGivesAnEmptyText()
        {
            Assert.Equal("", CommonHelper.GetListOfIds(new List<long>()));
        }
    }
}
