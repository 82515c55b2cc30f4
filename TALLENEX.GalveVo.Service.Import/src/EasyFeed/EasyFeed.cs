using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Utilities.Logging;

namespace TALLENEX.GalveVo.Service.Import.EasyFeed
{
    #region Easy Feed Definition
    /// <summary>
    /// Represents a vendor file in the easy feed format, together with the options from its header.
    /// 
    /// This will be a base class, because we want to inherit from this and build it out as needed. 
    /// 
    /// </summary>
    public abstract class EasyFeed
    {

        private string _vendorFileName;
        private Dictionary<string, string> _fileHeaderOptions;

        public abstract bool SplitTo2D();

        public string VendorFileName
        {
            get
            {
                return _vendorFileName;
            }
            set
            {
                _vendorFileName = value;
            }
        }

        public Dictionary<string, string> FileHeaderOptions
        {
            get
            {
                return _fileHeaderOptions;
            }
            set
            {
                _fileHeaderOptions = value;
            }
        }


        /// <summary>
        /// Parameter names shadow the properties, so the backing fields are assigned directly.
        /// FileHeaderOptions is used without a null check by subclasses such as EasyFeedDefault.
        /// </summary>
        public EasyFeed(string VendorFileName, Dictionary<string, string> FileHeaderOptions)
        {
            this._vendorFileName = VendorFileName;
            this._fileHeaderOptions = FileHeaderOptions;
        }
    }
    #endregion
}
