/*
 * Holds the connection and file handling settings for one FTP location as plain properties. Each
 * property is tagged with a DataField that gives its column name and passes true as the second
 * argument. Values are stored and returned without checks or conversion, so unset strings read as
 * null and unset flags as false.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportDataDefinition
{
    public class FtpLocation
    {
        /// <summary>
        /// Fields use the same spellings as the column names in the DataField tags.
        /// </summary>
        long location_id;
        string name;
        string host_name;
        string user_name;
        string password;
        string ftp_folder_name;
        string port;
        bool zip_flag;
        string decryption_key;
        string encryption_type;
        bool unzip_first_flag;
        string mode;
        bool uuencode;

        /// <summary>
        /// LocationId has no access modifier, so it is private and can be read or set only inside
        /// this class, unlike every other property here.
        /// </summary>
        [DataField("location_id", true)]
        long LocationId
        {
            get
            {
                return location_id;
            }
            set
            {
                location_id = value;
            }
        }

        [DataField("name", true)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [DataField("host_name", true)]
        public string HostName
        {
            get
            {
                return host_name;
            }
            set
            {
                host_name = value;
            }
        }

        [DataField("user_name", true)]
        public string UserName
        {
            get
            {
                return user_name;
            }
            set
            {
                user_name = value;
            }
        }

        /// <summary>
        /// The password and the decryption key are kept as ordinary strings and come back unchanged
        /// from their getters.
        /// </summary>
        [DataField("password", true)]
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        [DataField("ftp_folder_name", true)]
        public string FtpFolderName
        {
            get
            {
                return ftp_folder_name;
            }
            set
            {
                ftp_folder_name = value;
            }
        }

        /// <summary>
        /// Port is a string, so no numeric range is enforced here, and "21" and "abc" are stored
        /// alike.
        /// </summary>
        [DataField("port", true)]
        public string Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        /// <summary>
        /// ZipFlag, UnzipFirstFlag and Uuencode are separate bools, and nothing here stops several
        /// of them from being true together.
        /// </summary>
        [DataField("zip_flag", true)]
        public bool ZipFlag
        {
            get
            {
                return zip_flag;
            }
            set
            {
                zip_flag = value;
            }
        }

        [DataField("decryption_key", true)]
        public string DecryptionKey
        {
            get
            {
                return decryption_key;
            }
            set
            {
                decryption_key = value;
            }
        }

        [DataField("encryption_type", true)]
        public string EncryptionType
        {
            get
            {
                return encryption_type;
            }
            set
            {
                encryption_type = value;
            }
        }

        [DataField("unzip_first_flag", true)]
        public bool UnzipFirstFlag
        {
            get
            {
                return unzip_first_flag;
            }
            set
            {
                unzip_first_flag = value;
            }
        }

        /// <summary>
        /// Mode and EncryptionType are free text, and this class has no fixed set of allowed values
        /// for them.
        /// </summary>
        [DataField("mode", true)]
        public string Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        [DataField("uuencode", true)]
        public bool Uuencode
        {
            get
            {
                return uuencode;
            }
            set
            {
                uuencode = value;
            }
        }
    }
}
