/*
 * Base for the per-program parsers: it holds the vendor file path and property dictionary, builds
 * BBSplitFileNames for that path with an optional table suffix, and leaves SplitTo2D to each
 * subclass.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Diagnostics;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    public abstract class BPS
    {
        #region Properties

        public string VendorFileName { get; private set; }

        public Dictionary<string, string> FileProperties { get; private set; }

        #endregion

        public BPS(string vendorFileName,
                   Dictionary<string, string> fileProperties)
        {
            this.VendorFileName = vendorFileName;
            this.FileProperties = fileProperties;
        }

        protected BBSplitFileNames CreateFileNames()
        {
            return CreateFileNames(string.Empty);
        }

        protected BBSplitFileNames CreateFileNames(string tableSuffix)
        {
            return new BBSplitFileNames(this.VendorFileName, tableSuffix);
        }

        /// <summary>
        /// Calls to this empty method are dropped from builds that lack the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        protected void PrintFileVars()
        {
        }

        public abstract List<BBSplitFileNames> SplitTo2D(char dataDelimiter);
    }
}
