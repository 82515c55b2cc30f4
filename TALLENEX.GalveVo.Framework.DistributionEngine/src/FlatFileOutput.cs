/*
 * Defines an appending text sink and a file implementation of it. Each Append and AppendLine
 * writes straight through a StreamWriter opened on the given path, and Dispose closes that writer,
 * which flushes buffered text to disk.
 */
using System;
using System.IO;

namespace TALLENEX.GalveVo.Framework.DistributionEngine
{
    public interface IOutputWriter
    {
        void Append(string add);
        void Append(char add);
        void Append(object add);
        void AppendLine();
    }


    public class FlatFileWriter : IDisposable, IOutputWriter
    {
        private StreamWriter file;

        public FlatFileWriter(string fullPathName)
        {
            // Creates the file, or overwrites an existing one, and writes UTF-8 text.
            file = new StreamWriter(fullPathName);
        }

        public void Append(string add)
        {
            file.Write(add);
        }

        public void Append(char add)
        {
            file.Write(add);
        }

        public void Append(object add)
        {
            file.Write(add);
        }

        public void AppendLine()
        {
            file.WriteLine();
        }


        #region IDisposable Members
        public void Dispose()
        {
            file.Dispose();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Disposes the writer whatever the disposing flag says.
        /// </summary>
        protected void Dispose(bool disposing)
        {
                file.Dispose();
        }
        #endregion IDisposable Members
    }
}
