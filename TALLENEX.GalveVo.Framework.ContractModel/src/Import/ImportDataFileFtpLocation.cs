/*
 * Holds the settings of one FTP location used when importing data files. These cover host, port,
 * user name, password, folder, mode, encryption type, decryption key, and flags for zip,
 * unzip-first, uuencode and enabled. Each property is a plain get/set over a private field. Each
 * also carries a DataField attribute that gives a snake_case column name, such as "host_name" for
 * HostName, with a true flag. DataRequestTemplateData refers to this type as its Connection.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.Import
{
    /// <summary>
    /// Serializable makes formatters that walk fields, such as BinaryFormatter, write the private
    /// fields below. Renaming a field therefore changes the serialized form even when the property
    /// keeps its name.
    /// </summary>
    [Serializable]
    public class ImportDataFileFtpLocation
    {
        /// <summary>
        /// The backing fields hold values exactly as assigned; no property validates, trims or
        /// defaults what it is given.
        /// </summary>
        private long _locationId;
        private string _name;
        private string _hostName;
        private string _userName;
        private string _password;
        private string _ftpFolderName;
        private string _port;
        private bool _zipFlag;
        private string _decryptionKey;
        private string _encryptionType;
        private bool _unzipFirstFlag;
        private string _mode;
        private bool _uuencode;
        private bool _enabled;

        [DataField("location_id", true)]
        public long LocationId
        {
            get { return _locationId; }
            set { _locationId = value; }
        }

        [DataField("name", true)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataField("host_name", true)]
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        [DataField("user_name", true)]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        [DataField("password", true)]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        [DataField("ftp_folder_name", true)]
        public string FtpFolderName
        {
            get { return _ftpFolderName; }
            set { _ftpFolderName = value; }
        }

        /// <summary>
        /// Port is stored as a string, so no numeric parsing or range check happens here.
        /// </summary>
        [DataField("port", true)]
        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// ZipFlag and UnzipFirstFlag are independent booleans, and nothing in this class ties one
        /// to the other.
        /// </summary>
        [DataField("zip_flag", true)]
        public bool ZipFlag
        {
            get { return _zipFlag; }
            set { _zipFlag = value; }
        }

        [DataField("decryption_key", true)]
        public string DecryptionKey
        {
            get { return _decryptionKey; }
            set { _decryptionKey = value; }
        }

        [DataField("encryption_type", true)]
        public string EncryptionType
        {
            get { return _encryptionType; }
            set { _encryptionType = value; }
        }

        [DataField("unzip_first_flag", true)]
        public bool UnzipFirstFlag
        {
            get { return _unzipFirstFlag; }
            set { _unzipFirstFlag = value; }
        }

        [DataField("mode", true)]
        public string Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        [DataField("uuencode", true)]
        public bool Uuencode
        {
            get { return _uuencode; }
            set { _uuencode = value; }
        }

        [DataField("enabled", true)]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
}
