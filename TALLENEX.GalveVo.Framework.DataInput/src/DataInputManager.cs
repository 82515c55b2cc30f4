/*
 * Turns the values held in a Visualization into tab-separated import files, one per entity that
 * has a usable file import definition, and then either packs them into an in-memory zip or writes
 * them to disk. GenerateFiles does the main work. For each distinct entity among the columns, it
 * builds a string DataTable with GetData, serializes it through a Distributor into the local
 * StringWriter, and names the file from the entity's definition. GetZipImportFiles and
 * SaveImportFiles both consume the resulting dictionary of path to stream and close each stream
 * after copying it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using TALLENEX.GalveVo.Framework.DistributionEngine;
using TALLENEX.GalveVo.Framework.Visualization3D;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace TALLENEX.GalveVo.Framework.DataInput
{
    public class DataInputManager
    {
        /// <summary>
        /// Returns null when there is nothing to export; otherwise returns a zip rewound to the
        /// start, which the caller owns and must dispose.
        /// </summary>
        public static MemoryStream GetZipImportFiles(Visualization visualization)
        {
            if (visualization == null || visualization.VisualizationColumns.Count == 0 || visualization.VisualizationValues.Count == 0)
                return null;

            Dictionary<string, Stream> files = GenerateFiles(visualization);

            // Stream to write our zipped data to
            MemoryStream ms = new MemoryStream();
            // Create our zip stream wrapped around our memory stream
            ZipOutputStream zipStream = new ZipOutputStream(ms);
            // Set the level
            zipStream.SetLevel(3);
            foreach (string fileName in files.Keys)
            {
                Stream inputStream = files[fileName];
                // The key is the full path from GetFileName, so CleanName turns it into a relative
                // entry name with forward slashes, keeping the folder structure inside the
                // archive.
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fileName));
                // The size is known up front because every stream from GenerateFiles is a
                // MemoryStream.
                entry.Size = inputStream.Length;
                zipStream.PutNextEntry(entry);
                StreamUtils.Copy(inputStream, zipStream, new byte[4096]);
                inputStream.Close();
                zipStream.CloseEntry();
            }
            // Closing the zip stream writes the central directory; clearing ownership keeps ms
            // open so it can still be returned.
            zipStream.IsStreamOwner = false;
            zipStream.Close();

            // Rewinds so readers start at the first byte rather than the end.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Returns a comma-joined list of the paths that failed, or null when every file was
        /// written.
        /// </summary>
        public static string SaveImportFiles(Visualization visualization)
        {
            // Allocated only on the first failure, so a null result means success.
            List<string> errors = null;

            Dictionary<string, Stream> files = GenerateFiles(visualization);

            // Now we have our generated files - save them
            foreach (string fileName in files.Keys)
            {
                Stream inputStream = files[fileName];
                if (inputStream != null)
                {
                    try
                    {
                        // FileMode.Create overwrites any existing file at the same path.
                        using (FileStream outputStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                        {
                            StreamUtils.Copy(inputStream, outputStream, new byte[4096]);
                            outputStream.Flush();
                            outputStream.Close();
                            inputStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (errors == null)
                        {
                            errors = new List<string>();
                        }
                        errors.Add(fileName);
                        LoggingManager.LogGalveVoSystemError(string.Format("Security Input - problem saving file: {0}", fileName), ex);
                    }
                }
            }
            if (errors != null)
            {
                return string.Join(",", errors.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Entities with no definition, or with an empty location or filter, are dropped. Two
        /// entities that resolve to the same path make Add throw.
        /// </summary>
        public static Dictionary<string, Stream> GenerateFiles(Visualization visualization)
        {
            Dictionary<string, Stream> files = new Dictionary<string, Stream>();
            foreach (string entityName in visualization.VisualizationColumns.Select(vc => vc.EntityName).Distinct())
            {
                string content = GetFileContent(visualization, entityName);
                string fileName = GetFileName(visualization, entityName);
                if (!string.IsNullOrEmpty(fileName))
                    files.Add(fileName, new MemoryStream(Encoding.UTF8.GetBytes(content)));
            }
            return files;
        }

        private static string GetFileName(Visualization visualization, string entityName)
        {
            var fileImportDefinition = visualization.VisualizationFileImportDefinitions.FirstOrDefault(f => f.EntityName == entityName);
            if (fileImportDefinition == null)
                return string.Empty;

            if (string.IsNullOrEmpty(fileImportDefinition.FileLocation) || string.IsNullOrEmpty(fileImportDefinition.FileNameFilter))
                return string.Empty;

            // Each '*' becomes the current local time with a 12-hour clock and milliseconds. A
            // filter without '*' yields the same name on every call.
            string filenamefilter = fileImportDefinition.FileNameFilter.Replace("*", DateTime.Now.ToString("MM_dd_yyyy_hh_mm_ss_fff"));
            return Path.Combine(fileImportDefinition.FileLocation, filenamefilter);
        }

        private static string GetFileContent(Visualization visualization, string entityName)
        {
            DataTable data = GetData(visualization, entityName);

            // This resolves to the StringWriter below, not System.IO.StringWriter, because types
            // in the enclosing namespace take precedence over imported ones.
            StringWriter wr = new StringWriter();
            // Tab is the field delimiter of the generated file.
            Distributor distributor = new Distributor(data, '\t');
            distributor.ProcessId = visualization.VisualizationName;
            distributor.ProcessName = "Manual Data Input - file generation.";
            distributor.WriteToOutput(wr);
            return wr.OutputString;
        }

        /// <summary>
        /// Columns follow each attribute's Order, and each distinct RowId becomes one row in
        /// ascending order.
        /// </summary>
        private static DataTable GetData(Visualization visualization, string entityName)
        {
            DataTable dt = new DataTable(entityName);
            var colNames = from v in visualization.VisualizationColumns
                           where v.EntityName == entityName
                           orderby v.Order
                           select v.AttributeName;
            foreach (string colName in colNames)
            {
                dt.Columns.Add(new DataColumn(colName, typeof(string)));
            }
            // Distinct keeps first occurrences in sequence, so the ascending RowId order survives
            // it.
            List<int> rowIds = visualization.VisualizationValues.Where(v => v.EntityName == entityName).OrderBy(v => v.RowId).Select(v => v.RowId).Distinct().ToList();
            foreach (int rowId in rowIds)
            {
                DataRow dr = dt.NewRow();
                var filteredValues = from v in visualization.VisualizationValues
                                     where v.RowId == rowId && v.EntityName == entityName
                                     select v;
                // colNames is a deferred query, so it is re-evaluated for each row with the same
                // column order.
                foreach (string column in colNames)
                {
                    // If a row has several values for one attribute, only the first is used.
                    string data = filteredValues.Where(v => v.AttributeName == column).Select(v => v.Value).FirstOrDefault();
                    // Null or empty values leave the cell as DBNull.
                    if (!string.IsNullOrEmpty(data))
                        dr[column] = data;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
    }

    /// <summary>
    /// Collects Distributor output in memory so GetFileContent can return it as one string.
    /// </summary>
    public class StringWriter : IOutputWriter
    {
        StringBuilder file = new StringBuilder();

        public string OutputString
        {
            get
            {
                return file.ToString();
            }
        }

        public void Append(string add)
        {
            file.Append(add);
        }

        public void Append(char add)
        {
            file.Append(add);
        }

        public void Append(object add)
        {
            file.Append(add);
        }

        public void AppendLine()
        {
            file.AppendLine();
        }

        /// <summary>
        /// Drops the final character, such as a trailing delimiter. On an empty buffer the start
        /// index is -1 and Remove throws.
        /// </summary>
        public void RemoveLast()
        {
            file.Remove(file.Length - 1, 1);
        }
    }
}
