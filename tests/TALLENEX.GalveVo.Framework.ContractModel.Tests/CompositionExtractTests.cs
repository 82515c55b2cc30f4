/*
 * Checks contract types. TableData converts implicitly to and from DataTable, and a GetDataRequest
 * built through BaseMessage creates its own response. Decimal cells read the same under a German
 * culture, and a FindDataRequest survives a DataContractSerializer round trip.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;
using Xunit;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tests
{
    public class CompositionExtractTests
    {
        [Fact]
        public void TableDataCarriesADataTableOverTheWireAndBack()
        {
            var table = new DataTable();
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("qty", typeof(int));
            table.Columns.Add("price", typeof(decimal));
            table.Columns.Add("asOf", typeof(DateTime));
            table.Rows.Add("ABC", 3, 12.5m, new DateTime(2024, 3, 4, 10, 30, 0));
            // The second row holds DBNull for qty. The wire form keeps it as a null cell and the
            // way back restores DBNull.
            table.Rows.Add("XYZ", DBNull.Value, 1m, new DateTime(2024, 3, 5));

            // Both conversions are implicit operators. The wire form names column types by the
            // short names "string", "int", "decimal" and "datetime", and the way back maps them to
            // CLR types again.
            TableData wire = table;
            DataTable back = wire;

            Assert.Equal(new[] { "string", "int", "decimal", "datetime" }, wire.Columns.Select(c => c.Type));
            Assert.Null(wire.Rows[1].Cell[1]);
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(decimal), typeof(DateTime) },
                back.Columns.Cast<DataColumn>().Select(c => c.DataType));
            // Equal item arrays for the first row show that every value, the DateTime included,
            // comes back unchanged.
            Assert.Equal(table.Rows[0].ItemArray, back.Rows[0].ItemArray);
            Assert.Equal(DBNull.Value, back.Rows[1]["qty"]);
        }

        [Fact]
        public void RequestAnswersWithAResponseThatCarriesItsVersionAndItself()
        {
            var view = new CompositionView { ID = 7, Name = "Prices", TimeStamp = "20240304" };
            // Add returns the request, so the view and the match set chain.
            // GetViews<CompositionView> then finds only the one view.
            var request = BaseMessage.CreateInstance<GetDataRequest>()
                .Add(view)
                .Add(new MatchSet());

            // CreateResponse fills Version with the contract assembly's version and Request with
            // this same instance.
            GetDataResponse response = request.CreateResponse();

            Assert.Equal(typeof(GetDataRequest).Assembly.GetName().Version.ToString(), response.Version);
            Assert.Same(request, response.Request);
            Assert.Same(view, Assert.Single(request.GetViews<CompositionView>()));
            // ToString gives the type name, two spaces, then the view's name, id and timestamp.
            Assert.Equal("GetDataRequest  view:Prices id:7 timestamp:20240304", request.ToString());
        }

        [Fact]
        public void TableDataReadsDecimalCellsAlikeUnderACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator, so reading "12.5" with the current culture
            // would not give 12.5. Both the string cell and the decimal cell must still come back
            // as 12.5m.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var wire = new TableData
                {
                    Columns = new[] { new TableColumn { Name = "price", Type = "decimal" } },
                    Rows = new[] { new TableRow { Cell = new object[] { "12.5" } }, new TableRow { Cell = new object[] { 12.5m } } }
                };
                DataTable back = wire;

                Assert.Equal(new object[] { 12.5m, 12.5m }, back.Rows.Cast<DataRow>().Select(r => r["price"]));
            }
            finally
            {
                // Restoring the culture in finally keeps later tests on this thread in their own
                // culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FindDataRequestKeepsItsViewsAndFilterOverTheDataContract()
        {
            var request = BaseMessage.CreateInstance<FindDataRequest>();
            // Views is typed as a DataSource array, so the round trip works only if the contract
            // declares CompositionView as a known type.
            request.Views = new DataSource[] { new CompositionView { ID = 7, Name = "Prices" } };
            request.WhereClause = new Where { Clause = "price > 10" };
            var serializer = new DataContractSerializer(typeof(FindDataRequest));
            var stream = new MemoryStream();

            serializer.WriteObject(stream, request);
            // Rewinds the stream, since ReadObject reads from the current position, which is the
            // end after writing.
            stream.Position = 0;
            var back = (FindDataRequest)serializer.ReadObject(stream);

            Assert.Equal("Prices", Assert.Single(back.GetViews<CompositionView>()).Name);
            Assert.Equal("price > 10", back.WhereClause.Clause);
        }
    }
}
