using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportFlatFile;
using Xunit;

namespace TALLENEX.GalveVo.Service.Import.Tests
{
    /// <summary>
    /// The flat-file readers up to the point where ImportFlatFile.Import hands the loaded table to
    /// the staging step: AcquireMetadata builds the columns, LoadData the rows.
    /// </summary>
    public class FlatFileTests : TestFiles
    {
        private static string[] Row(DataTable table, int index)
        {
            return table.Rows[index].ItemArray.Select(v => v as string).ToArray();
        }

        // Header line gives the columns; a quoted field keeps its delimiter; the trailer row is dropped.
        [Fact]
        public void DelimitedFileWithHeaderRowSplitsQuotedFieldsAndDropsTrailer()
        {
            string file = Write("prices.csv", "Code,Unit Name,Price\nA1,\"Widget, large\",10\nB2,Gadget,20\nTRAILER,2,\n");
            var reader = new ImportDelimitedFlatFileWithHeaderRow(null, file, "stg", 1, 1, ',', ',', 1, null, null, null, null, "",
                                                                  Definition(new FileFormat { TextQualifier = "\"\"" }));

            Assert.True(reader.AcquireMetadata(file));
            Assert.True(reader.LoadData());

            DataTable table = Loaded(reader);
            Assert.Equal(new[] { "code", "unit_name", "price" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { "A1", "Widget, large", "10" }, Row(table, 0));
            Assert.Equal(new[] { "B2", "Gadget", "20" }, Row(table, 1));
        }

        // Start/end markers without row markers: the lines after the end marker (here a trailer) are not loaded.
        [Fact]
        public void FramedFileWithoutRowMarkersLoadsOnlyTheLinesBetweenTheMarkers()
        {
            string file = Write("framed.csv", "junk\n<<START>>Code,Name\nA1,Widget\nB2,Gadget<<END>>\nTRAILER,2\n");
            var reader = new ImportDelimitedFlatFileWithHeaderRow(null, file, "stg", 2, 2, ',', ',', 1, "<<START>>", "<<END>>", null, null, "",
                                                                  Definition(new FileFormat()));

            Assert.True(reader.AcquireMetadata(file));
            Assert.True(reader.LoadData());

            DataTable table = Loaded(reader);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { "A1", "Widget" }, Row(table, 0));
            Assert.Equal(new[] { "B2", "Gadget" }, Row(table, 1));
        }

        // Column names from a separate metadata file; its ENCODING= line sets how the data file is read.
        [Fact]
        public void DelimitedFileWithHorizontalMetadataFileReadsDataInTheNamedEncoding()
        {
            string meta = Write("quotes.meta", "ENCODING=iso-8859-1\nISIN|Desc\n");
            string data = Path.Combine(Folder, "quotes.txt");
            File.WriteAllText(data, "header\nXS1;Café\nXS2;Thé\n", Encoding.GetEncoding("iso-8859-1"));
            var reader = new ImportDelimitedFlatFileWithHorizontalMetadataFile(null, data, meta, "stg", '|', ';', 0, 0, "",
                                                                               Definition(new FileFormat { DataRow = 2 }));

            Assert.True(reader.CheckFilesExist());
            Assert.True(reader.AcquireMetadata(reader.MetadataFileName));
            Assert.True(reader.LoadData());

            DataTable table = Loaded(reader);
            Assert.Equal(new[] { "isin", "desc" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "XS1", "Café" }, Row(table, 0));
            Assert.Equal(new[] { "XS2", "Thé" }, Row(table, 1));
        }

        // One column per metadata line (the Bloomberg split's form); a repeated name is made unique and a short row
        // leaves its last columns empty.
        [Fact]
        public void DelimitedFileWithVerticalMetadataFileTakesOneColumnPerLine()
        {
            string meta = Write("bb.Meta.txt", "IDENTIFIER\nRCODE\nPX_LAST\nPX_LAST\n");
            string data = Write("bb.Data.txt", "IBM US Equity|0|101.5|101.6\nXYZ US Equity|10\n");
            var reader = new ImportDelimitedFlatFileWithVerticalMetadataFile(null, data, meta, "stg", '|', '|', 0, 0, "",
                                                                             Definition(new FileFormat()));

            Assert.True(reader.AcquireMetadata(reader.MetadataFileName));
            Assert.True(reader.LoadData());

            DataTable table = Loaded(reader);
            Assert.Equal(new[] { "identifier", "rcode", "px_last", "px_last_1" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "IBM US Equity", "0", "101.5", "101.6" }, Row(table, 0));
            Assert.Equal(new[] { "XYZ US Equity", "10", null, null }, Row(table, 1));
        }

        // No header: the first line after the skipped rows sets the column count, and it is data too.
        [Fact]
        public void DelimitedFileWithNoMetadataNamesColumnsByPosition()
        {
            string file = Write("plain.txt", "# exported\n1;2;3\n4;5;6\n");
            var reader = new ImportDelimitedFlatFileWithNoMetadata(null, file, "stg", 1, ';', 0, "", Definition(new FileFormat()));

            Assert.True(reader.AcquireMetadata(file));
            Assert.True(reader.LoadData());

            DataTable table = Loaded(reader);
            Assert.Equal(new[] { "_column0", "_column1", "_column2" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "1", "2", "3" }, Row(table, 0));
            Assert.Equal(new[] { "4", "5", "6" }, Row(table, 1));
        }

        // The columns come from RowDefinition_ByRowTypeName on the ACEnergy database; given them, the data lines
        // after the skipped rows load up to IgnoreAfterRow.
        [Fact]
        public void DelimitedFileWithRowDefinitionFromDBLoadsIntoTheDefinedColumns()
        {
            string file = Write("energy.txt", "H|x\nGAS|12\nPOWER|7\nOIL|3\n");
            var reader = new ImportDelimitedFlatFileWithRowDefinitionFromDB(null, file, "stg", "EnergyRow", 1, '|', 0, "",
                                                                            Definition(new FileFormat { IgnoreAfterRow = 2, HeaderRowsToIgnore = 1 }));
            DataTable table = Loaded(reader);
            table.Columns.Add("commodity");
            table.Columns.Add("volume");

            Assert.True(reader.LoadData());

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { "GAS", "12" }, Row(table, 0));
            Assert.Equal(new[] { "POWER", "7" }, Row(table, 1));
        }

        // A row with more fields than columns: the header-row reader throws, the others log it and report false.
        [Fact]
        public void RowWithTooManyFieldsFailsTheLoad()
        {
            string file = Write("bad.csv", "Code,Name\nA1,Widget\nB2,Gadget,extra\n");
            var withHeader = new ImportDelimitedFlatFileWithHeaderRow(null, file, "stg", 1, 1, ',', ',', 0, null, null, null, null, "",
                                                                      Definition(new FileFormat()));
            var noMetadata = new ImportDelimitedFlatFileWithNoMetadata(null, file, "stg", 1, ',', 0, "", Definition(new FileFormat()));
            withHeader.AcquireMetadata(file);
            noMetadata.AcquireMetadata(file);

            Assert.Throws<ArgumentException>(() => withHeader.LoadData());
            Assert.False(noMetadata.LoadData());
        }

        // Helpers of the readers: numeric names get a "_" prefix and clashes a counter; an implied decimal point
        // goes before the last precision digits (fixed-width numbers), an existing separator is kept.
        [Fact]
        public void ColumnNamesAreMadeUniqueAndImpliedDecimalsAreInserted()
        {
            var reader = new ImportDelimitedFlatFileWithNoMetadata(null, "x", "stg", 0, ',', 0, "", Definition(new FileFormat()));
            var table = new DataTable();
            table.Columns.Add("price");

            Assert.Equal("_2020", reader.MakeUniqueColumnName("2020", table));
            Assert.Equal("price_1", reader.MakeUniqueColumnName("price", table));
            Assert.Equal("123.45", reader.ParseNumericValue("12345", 2));
            Assert.Equal("1.5", reader.ParseNumericValue("1,5", 2));
            Assert.Equal("12345", reader.ParseNumericValue("12345", 0));
        }
    }
}
