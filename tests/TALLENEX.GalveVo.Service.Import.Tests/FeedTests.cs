using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TALLENEX.GalveVo.Service.Import.BPS;
using TALLENEX.GalveVo.Service.Import.EasyFeed;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportExportDBTable;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using Xunit;

namespace TALLENEX.GalveVo.Service.Import.Tests
{
    /// <summary>
    /// The vendor-file splitters and the remote-table reader, up to the staging step.
    /// </summary>
    public class FeedTests : TestFiles
    {
        private const string GetDataFile =
            "START-OF-FILE\nPROGRAMNAME=getdata\nDATEFORMAT=yyyymmdd\nSTART-OF-FIELDS\nPX_LAST\nNAME\nEND-OF-FIELDS\n" +
            "TIMESTARTED=Mon Jan 15 10:00:00 EST 2007\nSTART-OF-DATA\nIBM US Equity|0|2|101.5|IBM|\nEND-OF-DATA\nEND-OF-FILE\n";

        // The getdata reply is split into a vertical metadata file and a data file under work/, each data line
        // getting the TIMESTARTED date; the load that follows needs the database, so ImportFile reports null.
        [Fact]
        public void BloombergGetDataFileSplitsInto2DFilesBeforeTheLoad()
        {
            string bps = Write("reply.out", GetDataFile);

            List<long> ids = new BPSTools(Definition(new FileFormat())).ImportFile(null, bps, "prices");

            string work = Path.Combine(Folder, BBSplitFileNames.OutputFolderName);
            Assert.Null(ids);
            Assert.Equal(new[] { "IDENTIFIER", "RCODE", "NFIELDS", "PX_LAST", "NAME", "TIMESTARTED" }, File.ReadAllLines(Path.Combine(work, "reply.out.Meta.txt")));
            Assert.Equal(new[] { "IBM US Equity|0|2|101.5|IBM|20070115" }, File.ReadAllLines(Path.Combine(work, "reply.out.Data.txt")));
        }

        // A data row whose last field is empty keeps it, so TIMESTARTED still lands in its own column.
        [Fact]
        public void BloombergGetDataRowEndingInAnEmptyFieldKeepsIt()
        {
            string bps = Write("empty.out", GetDataFile.Replace("101.5|IBM|", "101.5||"));

            new BPSTools(Definition(new FileFormat())).ImportFile(null, bps, "prices");

            string work = Path.Combine(Folder, BBSplitFileNames.OutputFolderName);
            Assert.Equal(new[] { "IBM US Equity|0|2|101.5||20070115" }, File.ReadAllLines(Path.Combine(work, "empty.out.Data.txt")));
        }

        // The header block (FIELDSEPARATOR= to FIELDS=) names the columns; other lines are data. Each file of
        // the list is split.
        [Fact]
        public void EasyFeedFileSplitsHeaderFieldsFromData()
        {
            string name = "feed" + Guid.NewGuid().ToString("N");
            string first = Write(name + "a.txt", "FIELDSEPARATOR=|\nDATE=20240102\nFIELDS=Code|Price\nA|1\nB|2\n");
            string second = Write(name + "b.txt", "FIELDSEPARATOR=|\nFIELDS=X\n1\n");
            // The splitter writes to this fixed folder; the folder is made the way Mono maps the path.
            string output = @"c:\temp\easyfeeddefault\" + name;
            string folder = Path.GetDirectoryName(output);
            if (folder.Length > 0)
            {
                Directory.CreateDirectory(folder);
            }
            try
            {
                new EasyFeedTools().ImportEasyFeedFiles(new List<string> { first, second });

                Assert.Equal(new[] { "code", "price" }, File.ReadAllLines(output + "a.txt.Meta.txt"));
                Assert.Equal(new[] { "A|1", "B|2" }, File.ReadAllLines(output + "a.txt.Data.txt"));
                Assert.Equal(new[] { "1" }, File.ReadAllLines(output + "b.txt.Data.txt"));
            }
            finally
            {
                foreach (string suffix in new[] { ".Data.txt", ".Meta.txt", ".NDat.txt", ".Exep.txt" })
                {
                    File.Delete(output + "a.txt" + suffix);
                    File.Delete(output + "b.txt" + suffix);
                }
            }
        }

        // A remote table is read in chunks of the configured size, each becoming one staging batch.
        [Fact]
        public void RemoteTableIsReadInChunksWithItsColumnTypes()
        {
            var source = new DataTable();
            source.Columns.Add("id", typeof(int));
            source.Columns.Add("name", typeof(string));
            for (int i = 1; i <= 5; i++)
            {
                source.Rows.Add(i, i == 3 ? null : "n" + i);
            }

            List<DataTable> chunks = ReadAdapter.ImportChunks(new DataTableReader(source), 2).ToList();

            Assert.Equal(new[] { 2, 2, 1 }, chunks.Select(c => c.Rows.Count));
            Assert.Equal(typeof(int), chunks[0].Columns["id"].DataType);
            Assert.Equal(DBNull.Value, chunks[1].Rows[0]["name"]);
            Assert.Equal(5, chunks[2].Rows[0]["id"]);
        }

        // The definition's database_connection is stored encrypted; read back it gives the OLE DB connection.
        [Fact]
        public void StoredRemoteConnectionGivesTheOleDbConnectionString()
        {
            var details = new ImportDatabaseConnection { ServerType = ImportDatabaseConnection.DatabaseTypeEnum.SqlServer2008, ServerName = "127.0.0.1",
                                                         DatabaseName = "Vendor", TableName = "dbo.prices", UserName = "reader", Password = "pw", AppendMode = 1 };

            var read = new ImportDatabaseConnection(ImportDatabaseConnection.CreateRawConnection(details));

            Assert.Equal("dbo.prices", read.TableName);
            Assert.Equal(1, read.AppendMode);
            Assert.Equal("Provider=SQLOLEDB;Server=127.0.0.1;Database=Vendor;Uid=reader; Pwd=pw;Connect timeout=0;", ImportDatabaseConnection.CreateOleDbConnectionString(read));
        }
    }
}
