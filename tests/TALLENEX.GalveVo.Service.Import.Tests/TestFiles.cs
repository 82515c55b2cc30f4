using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using ImportFlatFileBase = TALLENEX.GalveVo.Service.Import.ImportFlatFile.ImportFlatFile;

namespace TALLENEX.GalveVo.Service.Import.Tests
{
    /// <summary>
    /// A scratch folder per test class, and the pieces the readers need without a database: an
    /// import definition holding only its file format, and the table a reader loads into.
    /// </summary>
    public abstract class TestFiles : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "import-tests-" + Guid.NewGuid().ToString("N"));

        protected TestFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        protected string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// ImportDataDefinition loads itself from the database in its only constructor; the
        /// readers use just its file format.
        /// </summary>
        protected static ImportDataDefinition.ImportDataDefinition Definition(FileFormat format)
        {
            var definition = (ImportDataDefinition.ImportDataDefinition)FormatterServices.GetUninitializedObject(typeof(ImportDataDefinition.ImportDataDefinition));
            definition.FileFormatInfo = format;
            definition.SourceTableName = "src";
            return definition;
        }

        protected static DataTable Loaded(ImportFlatFileBase reader)
        {
            return (DataTable)typeof(ImportFlatFileBase).GetProperty("DataTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(reader);
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(Folder, true);
        }
    }
}
