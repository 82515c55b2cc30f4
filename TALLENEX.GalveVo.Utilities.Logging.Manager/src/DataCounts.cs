/*
 * Carries four counters for exceptions, inserts, updates and rules; Empty returns an instance
 * whose counts are all zero.
 */
namespace TALLENEX.GalveVo.Utilities.Logging.Manager
{
    public class DataCounts
    {
        public long ExceptionsCount { get; set; }
        public long InsertCount { get; set; }
        public long UpdateCount { get; set; }
        public long RulesCount { get; set; }

        public static DataCounts Empty()
        {
            return new DataCounts() { ExceptionsCount = 0, InsertCount = 0, UpdateCount = 0, RulesCount = 0 };
        }
    }

}
