using System.Data;
using System.Linq;
using Xunit;

namespace TALLENEX.GalveVo.Service.Composition.Tests
{
    public class CompositionWriterTests
    {
        // The memory writer (used by previews of several rows) gives nothing before a row is written, then one table
        // row per composed record, with the first record's columns.
        [Fact]
        public void MemoryWriterTurnsComposedRecordsIntoATable()
        {
            var writer = new CompositionMemoryWriter();
            Assert.Null(writer.GetComposedRecords(0));

            writer.AddCompositionRow(Record("XS0001", "AA"), 7, null);
            writer.AddCompositionRow(Record("XS0002", "BB"), 8, null);
            DataTable table = writer.GetComposedRecords(0);

            Assert.Equal(new[] { "Isin", "Rating" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "XS0001", "AA", "XS0002", "BB" }, table.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).Cast<string>());
        }

        // A positive column count gives that many columns, the first ones of the record.
        [Fact]
        public void MemoryWriterGivesTheColumnsAsked()
        {
            var writer = new CompositionMemoryWriter();
            writer.AddCompositionRow(Record("XS0001", "AA"), 7, null);

            DataTable table = writer.GetComposedRecords(1);

            Assert.Equal(new[] { "Isin" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        private static ComposedRecord Record(string isin, string rating)
        {
            var record = new ComposedRecord();
            record.Add("Isin", isin, 1, null);
            record.Add("Rating", rating, 2, 40);
            return record;
        }
    }
}
