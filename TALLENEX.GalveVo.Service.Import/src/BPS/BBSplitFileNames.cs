using System;
using System.IO;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    public class BBSplitFileNames
    {
        #region Constants

        public const string OutputFolderName = "work";

        #endregion

        #region Properties

        public string DataFileName
        {
            get;
            set;
        }

        public string MetaFileName
        {
            get;
            set;
        }

        //the duplicate file is the part of the original file with computations, 
        //which is the 2nd elememnt of the 'computation' array in the parsers (length = 3). 
        // E.g. "FIELD_DESCRIPTION=EPS|No|FULL". DUP file would be created based on the content of the second piece
        public string NDatFileName
        {
            get;
            set;
        }

        //the exception file is the part of the original file with computations, 
        //which is the 0th elememnt of the 'computation' array in the parsers (length = 3). E.g. "Exception:ABC"
        public string ExepFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Suffix to be concatenated to the table name. This is used when the parser has to produce more than a 
        /// single data/meta pair.
        /// </summary>
        public string TableSuffix
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Calculates the names of the input and output files and stores 
        /// them in this object in product of the source file name and the 
        /// table suffix to be appended to them.
        /// </summary>
        /// <param name="bbFileName">
        /// The name of the source file. Its directory name
        /// is also used as the base for the destination file names.
        /// </param>
        /// <param name="tableSuffix">
        /// A suffix to be appended to output files and the base of what
        /// the destination tables will be named.
        /// </param>
        public BBSplitFileNames(string bbFileName, string tableSuffix)
        {
            if (bbFileName == null)
            {
                throw new ArgumentNullException("bbFileName");
            }
            else if (tableSuffix == null)
            {
                throw new ArgumentNullException("tableSuffix");
            }

            // The suffix is lower-cased so that file names and table names match whatever case the
            // caller passes.
            this.TableSuffix = tableSuffix.ToLower();

            string sourceFolder = Path.GetDirectoryName(bbFileName);
            string sourceFile = Path.GetFileName(bbFileName);
            // All outputs go to a "work" subfolder next to the source file, and that folder is
            // created if it is missing.
            string outputFolder = Path.Combine(sourceFolder, OutputFolderName);
            Directory.CreateDirectory(outputFolder);

            // For example, source "a.out" with suffix "d" gives "work/a.outd.Data.txt".
            this.DataFileName = Path.Combine(outputFolder, string.Format("{0}{1}.Data.txt", sourceFile, this.TableSuffix));
            this.MetaFileName = Path.Combine(outputFolder, string.Format("{0}{1}.Meta.txt", sourceFile, this.TableSuffix));
            // The NDat and Exep names leave out the table suffix, so every suffix built from one
            // source file shares these two files.
            this.NDatFileName = Path.Combine(outputFolder, sourceFile + ".NDat.txt");
            this.ExepFileName = Path.Combine(outputFolder, sourceFile + ".Exep.txt");
        }
    }
}
