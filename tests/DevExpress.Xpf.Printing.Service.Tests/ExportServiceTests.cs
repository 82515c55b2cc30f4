/*
 * Tests the export service in process. A document is built with the printing system, saved to
 * bytes and uploaded, which returns a document id. Starting an export from that id returns an
 * export id, which is polled until it leaves the in-progress state. The exported bytes are then
 * compared with what the printing system writes itself. A second test checks that a cleared or
 * never-issued document id is refused with a fault.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using DevExpress.Utils.Serializing;
using DevExpress.Xpf.Printing.Service;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.XtraPrinting;
using Xunit;

namespace DevExpress.Xpf.Printing.Service.Tests
{
    public class ExportServiceTests
    {
        // A two-line document saved the way the printing system saves (and the service loads) documents.
        private static PrintingSystemBase CreateDocument()
        {
            var printingSystem = new PrintingSystemBase();
            printingSystem.Document.Pages.Add(new Page(printingSystem.Document, new[] { "Name\tValue", "x\t1" }));
            return printingSystem;
        }

        /// <summary>
        /// Runs the writer against a fresh memory stream and returns everything written; ToArray
        /// copies the whole buffer whatever the stream's position, so the writer need not rewind.
        /// </summary>
        private static byte[] Bytes(Action<Stream> write)
        {
            using (var stream = new MemoryStream())
            {
                write(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Polls every 50 ms while the export is in progress and returns the last status after
        /// about 30 seconds. A stuck export therefore fails the Complete assertion instead of
        /// hanging the test.
        /// </summary>
        private static ExportStatus WaitForExport(ExportService service, ExportId exportId)
        {
            var watch = Stopwatch.StartNew();
            var status = service.GetExportStatus(exportId);
            while (status.Status == TaskStatus.InProgress && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
                status = service.GetExportStatus(exportId);
            }
            return status;
        }

        [Fact]
        public void UploadedDocumentIsExportedWithTheClientsOptions()
        {
            var options = new TextExportOptions { Separator = ";" };
            // The options are serialized to XML under the root name of the base ExportOptions
            // type, the byte form StartExport is given below.
            var serializedOptions = Bytes(stream => new XmlXtraSerializer().SerializeObject(options, stream, typeof(ExportOptions).Name));
            byte[] expected;
            DocumentId documentId;
            var service = new ExportService();
            using (var printingSystem = CreateDocument())
            {
                // The expected bytes come from the same options, so a match shows the service
                // applied the ";" separator rather than its own defaults.
                expected = Bytes(stream => printingSystem.ExportToText(stream, options));
                // The upload stream wraps a finished byte array, so it starts at position 0 when
                // the service reads it.
                using (var upload = new MemoryStream(Bytes(printingSystem.SaveDocument)))
                    documentId = service.UploadDocument(upload);
            }

            var exportId = service.StartExport(documentId, ExportFormat.Text, serializedOptions);
            var status = WaitForExport(service, exportId);

            Assert.Equal(TaskStatus.Complete, status.Status);
            Assert.Null(status.Fault);
            using (var exported = service.GetExportedDocument(exportId))
                Assert.Equal(expected, Bytes(exported.CopyTo));
        }

        [Fact]
        public void UnknownOrClearedDocumentIsRefused()
        {
            var service = new ExportService();
            DocumentId documentId;
            using (var printingSystem = CreateDocument())
            using (var upload = new MemoryStream(Bytes(printingSystem.SaveDocument)))
                documentId = service.UploadDocument(upload);
            service.ClearDocument(documentId);

            // A cleared id and an id that was never issued must give the same fault and message.
            foreach (var id in new[] { documentId, new DocumentId("unknown") })
            {
                var fault = Assert.Throws<FaultException>(() => service.StartExport(id, ExportFormat.Pdf, null));
                Assert.Equal("Document does not exist", fault.Message);
            }
        }
    }
}
