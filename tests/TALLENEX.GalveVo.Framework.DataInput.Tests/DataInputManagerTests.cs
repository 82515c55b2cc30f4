/*
 * Builds a Visualization with security, price and rating entities whose values are keyed by row
 * id; only security and price have import definitions. The tests then check DataInputManager's two
 * outputs: a zip stream of tab-delimited files, and files saved in each definition's folder. Each
 * test gets a fresh temp folder, created in the constructor and deleted with its contents in
 * Dispose, which xUnit calls after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using TALLENEX.GalveVo.Framework.Visualization3D;
using Xunit;

namespace TALLENEX.GalveVo.Framework.DataInput.Tests
{
    public class DataInputManagerTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps the folders of parallel or leftover runs apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "data-input-tests-" + Guid.NewGuid().ToString("N"));

        public DataInputManagerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // One tab-delimited file per entity that has an import definition, columns in their configured order and
        // one line per row id; "*" in the name filter becomes a timestamp. The zip holds each file under its name.
        [Fact]
        public void EachEntityWithAnImportDefinitionBecomesATabDelimitedFileInTheZip()
        {
            Visualization visualization = SecuritiesAndPrices(folder, folder);

            var entries = new Dictionary<string, string>();
            // GetNextEntry moves through the entries in order. A StreamReader over the zip stream
            // reads only the current entry, and entry names are reduced to their file names.
            using (var zip = new ZipInputStream(DataInputManager.GetZipImportFiles(visualization)))
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    entries.Add(Path.GetFileName(entry.Name), new StreamReader(zip).ReadToEnd());
                }
            }

            // Rating has a column and a value but no import definition, so it yields no file and
            // only two entries remain.
            Assert.Equal(2, entries.Count);
            string securities = entries.Keys.Single(n => n.StartsWith("security_"));
            // The "*" of the name filter is replaced by seven underscore-joined numeric groups of
            // 2, 2, 4, 2, 2, 2 and 3 digits.
            Assert.Matches(@"^security_\d\d_\d\d_\d{4}_\d\d_\d\d_\d\d_\d{3}\.txt$", securities);
            // Isin comes before Name because of Order, although Name was added first. Row 1 comes
            // before row 2, although row 2's value was added first. Row 2 has no Name value, so
            // its line ends with an empty field after the tab.
            Assert.Equal(Lines("Isin\tName", "XS0001\tBond A", "XS0002\t"), entries[securities]);
            Assert.Equal(Lines("Isin\tPrice", "XS0001\t101.5"), entries.Single(e => e.Key.StartsWith("price_")).Value);
        }

        // Files are saved where their definitions point; a file that cannot be written is named in the result and
        // does not stop the others.
        [Fact]
        public void SavingReportsOnlyTheFilesThatCouldNotBeWritten()
        {
            // This folder is never created, so writing the price file there fails.
            string missing = Path.Combine(folder, "missing");

            // The result names the price file that failed; the security file is still written to
            // folder.
            string failed = DataInputManager.SaveImportFiles(SecuritiesAndPrices(folder, missing));

            Assert.StartsWith(Path.Combine(missing, "price_"), failed);
            Assert.StartsWith("Isin\tName", File.ReadAllText(Directory.GetFiles(folder, "security_*.txt").Single()));
        }

        private static string Lines(params string[] lines)
        {
            // Each line ends with Environment.NewLine, the last one included, matching the files
            // as written.
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        private static Visualization SecuritiesAndPrices(string securityFolder, string priceFolder)
        {
            var visualization = new Visualization("Manual securities", "security", "cdm", false, true);
            visualization.VisualizationColumns.Add(new VisualizationColumn { EntityName = "security", AttributeName = "Name", Order = 2 });
            visualization.VisualizationColumns.Add(new VisualizationColumn { EntityName = "security", AttributeName = "Isin", Order = 1 });
            visualization.VisualizationColumns.Add(new VisualizationColumn { EntityName = "price", AttributeName = "Isin", Order = 1 });
            visualization.VisualizationColumns.Add(new VisualizationColumn { EntityName = "price", AttributeName = "Price", Order = 2 });
            // A column with no import definition, there to show that such entities are skipped.
            visualization.VisualizationColumns.Add(new VisualizationColumn { EntityName = "rating", AttributeName = "Rating", Order = 1 });
            visualization.VisualizationValues.Add(new VisualizationValue(2, "security", "Isin", "XS0002"));
            visualization.VisualizationValues.Add(new VisualizationValue(1, "security", "Name", "Bond A"));
            visualization.VisualizationValues.Add(new VisualizationValue(1, "security", "Isin", "XS0001"));
            visualization.VisualizationValues.Add(new VisualizationValue(1, "price", "Isin", "XS0001"));
            visualization.VisualizationValues.Add(new VisualizationValue(1, "price", "Price", "101.5"));
            visualization.VisualizationValues.Add(new VisualizationValue(1, "rating", "Rating", "AA"));
            visualization.VisualizationFileImportDefinitions.Add(new VisualizationFileImportDefinition { EntityName = "security", FileLocation = securityFolder, FileNameFilter = "security_*.txt" });
            visualization.VisualizationFileImportDefinitions.Add(new VisualizationFileImportDefinition { EntityName = "price", FileLocation = priceFolder, FileNameFilter = "price_*.txt" });
            return visualization;
        }
    }
}
