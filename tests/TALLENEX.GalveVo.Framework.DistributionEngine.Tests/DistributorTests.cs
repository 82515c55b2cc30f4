using System;
using System.Data;
using System.IO;
using Xunit;

namespace TALLENEX.GalveVo.Framework.DistributionEngine.Tests
{
    public class DistributorTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "distribution-tests-" + Guid.NewGuid().ToString("N"));

        public DistributorTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // A header of column names, then one line per row; the separator goes only between columns and a null
        // value is written empty. The file writer replaces a file already at its path.
        [Fact]
        public void ATableIsWrittenToItsFileAsSeparatedLinesUnderAHeader()
        {
            var table = new DataTable();
            table.Columns.Add("Isin");
            table.Columns.Add("Price", typeof(decimal));
            table.Columns.Add("Rating");
            table.Rows.Add("XS0001", 101.5m, "AA");
            table.Rows.Add("XS0002", 99m, null);
            string path = Path.Combine(folder, "Positions.txt");
            File.WriteAllText(path, "an older run\nwith more lines\nthan this one\nand then some");

            using (var writer = new FlatFileWriter(path))
            {
                new Distributor(table, '|') { ProcessName = "Distribution", ProcessId = "7" }.WriteToOutput(writer);
            }

            Assert.Equal(new[] { "Isin|Price|Rating", "XS0001|101.5|AA", "XS0002|99|" }, File.ReadAllLines(path));
        }

        // A value holding the separator or a line break is quoted, so the row keeps its columns.
        [Fact]
        public void AValueHoldingTheSeparatorOrALineBreakKeepsItsRowAndColumns()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Rating");
            table.Rows.Add("Acme|Co", "A\nA");
            string path = Path.Combine(folder, "Names.txt");

            using (var writer = new FlatFileWriter(path))
            {
                new Distributor(table, '|').WriteToOutput(writer);
            }

            string nl = Environment.NewLine;
            Assert.Equal("Name|Rating" + nl + "\"Acme|Co\"|\"A\nA\"" + nl, File.ReadAllText(path));
        }

        // A run whose distribution definition cannot be read reports failure, asks for no further run and
        // writes no "<name>_yyyyMMddTHHmmss.txt" file.
        [Fact]
        public void AFlatFileRunThatCannotReadItsDefinitionFailsWithoutRescheduling()
        {
            DateTime reschedule;
            string output = Path.Combine(folder, "Positions");

            bool done = new CompositionDistributor().DistributeLatestCompositionAsFlatFile(5, "Positions", output, '|', 3, 4, out reschedule);

            Assert.False(done);
            Assert.Equal(DateTime.MinValue, reschedule);
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
