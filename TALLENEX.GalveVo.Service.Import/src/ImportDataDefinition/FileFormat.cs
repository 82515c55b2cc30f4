/*
 * Holds one file format definition as plain properties, each tagged with a DataField that names
 * its column and passes true as the second argument. The properties store and return values with
 * no checks. Unset numbers therefore read as 0, unset flags as false, unset delimiters as the '\0'
 * char and unset strings as null. Row settings, identifiers, XSD and XSLT paths and delimiters all
 * sit together, so one object carries every setting for a format.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportDataDefinition
{
    public class FileFormat
    {
        /// <summary>
        /// Field names follow the column names in the DataField tags, while the public properties
        /// use separate names.
        /// </summary>
        long file_format_id;
        string description;
        long file_type_Id;
        long file_sub_type;
        int header_row;
        int data_row;
        int ignore_after_row;
        bool has_header;
        string file_start_identifier;
        string file_end_identifier;
        string row_start_identifier;
        string row_end_identifier;
        int header_rows_to_ignore;
        int trailer_rows_to_ignore;
        string xsd_file_path;
        string xslt_file_path;
        /// <summary>
        /// Both delimiters are single chars, so a delimiter longer than one character cannot be
        /// held here, unlike the string text qualifier.
        /// </summary>
        char header_delimiter;
        char body_delimiter;
        string _type_name;
        string text_qualifier;

        /// <summary>
        /// The property is spelled FileFormaId, but its tag names the column file_format_id, and
        /// renaming the property leaves that column text unchanged.
        /// </summary>
        [DataField("file_format_id", true)]
        public long FileFormaId
        {
            get
            {
                return file_format_id;
            }
            set
            {
                file_format_id = value;
            }
        }

        [DataField("file_type_Id", true)]
        public long FileTypeId
        {
            get
            {
                return file_type_Id;
            }
            set
            {
                file_type_Id = value;
            }
        }

        [DataField("description", true)]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        [DataField("file_sub_type", true)]
        public long FileSubType
        {
            get
            {
                return file_sub_type;
            }
            set
            {
                file_sub_type = value;
            }
        }

        /// <summary>
        /// HeaderRow, DataRow and IgnoreAfterRow are plain ints with no range check, so negative or
        /// out-of-order values are kept as given.
        /// </summary>
        [DataField("header_row", true)]
        public int HeaderRow
        {
            get
            {
                return header_row;
            }
            set
            {
                header_row = value;
            }
        }

        [DataField("data_row", true)]
        public int DataRow
        {
            get
            {
                return data_row;
            }
            set
            {
                data_row = value;
            }
        }

        [DataField("ignore_after_row", true)]
        public int IgnoreAfterRow
        {
            get
            {
                return ignore_after_row;
            }
            set
            {
                ignore_after_row = value;
            }
        }

        /// <summary>
        /// HasHeader is stored apart from HeaderRow, and nothing in this class keeps the two
        /// consistent.
        /// </summary>
        [DataField("has_header", true)]
        public bool HasHeader
        {
            get
            {
                return has_header;
            }
            set
            {
                has_header = value;
            }
        }

        /// <summary>
        /// The four identifier strings may be null or empty and are returned exactly as set.
        /// </summary>
        [DataField("file_start_identifier", true)]
        public string FileStartIdentifier
        {
            get
            {
                return file_start_identifier;
            }
            set
            {
                file_start_identifier = value;
            }
        }

        [DataField("file_end_identifier", true)]
        public string FileEndIdentifier
        {
            get
            {
                return file_end_identifier;
            }
            set
            {
                file_end_identifier = value;
            }
        }

        [DataField("row_start_identifier", true)]
        public string RowStartIdentifier
        {
            get
            {
                return row_start_identifier;
            }
            set
            {
                row_start_identifier = value;
            }
        }
        
        [DataField("row_end_identifier", true)]
        public string RowEndIdentifier
        {
            get
            {
                return row_end_identifier;
            }
            set
            {
                row_end_identifier = value;
            }
        }

        /// <summary>
        /// Both ignore counts accept any int, including negative numbers.
        /// </summary>
        [DataField("header_rows_to_ignore", true)]
        public int HeaderRowsToIgnore
        {
            get
            {
                return header_rows_to_ignore;
            }
            set
            {
                header_rows_to_ignore = value;
            }
        }

        [DataField("trailer_rows_to_ignore", true)]
        public int TrailerRowsToIgnore
        {
            get
            {
                return trailer_rows_to_ignore;
            }
            set
            {
                trailer_rows_to_ignore = value;
            }
        }

        [DataField("xsd_file_path", true)]
        public string XsdFilePath
        {
            get
            {
                return xsd_file_path;
            }
            set
            {
                xsd_file_path = value;
            }
        }

        [DataField("xslt_file_path", true)]
        public string XsltFilePath
        {
            get
            {
                return xslt_file_path;
            }
            set
            {
                xslt_file_path = value;
            }
        }

        [DataField("header_delimiter", true)]
        public char HeaderDelimiter
        {
            get
            {
                return header_delimiter;
            }
            set
            {
                header_delimiter = value;
            }
        }

        [DataField("body_delimiter", true)]
        public char BodyDelimiter
        {
            get
            {
                return body_delimiter;
            }
            set
            {
                body_delimiter = value;
            }
        }

        /// <summary>
        /// FileTypeName is tagged with the column type_name, which matches neither the property
        /// name nor the _type_name field.
        /// </summary>
        [DataField("type_name", true)]
        public string FileTypeName
        {
            get
            {
                return _type_name;
            }
            set
            {
                _type_name = value;
            }
        }

        /// <summary>
        /// TextQualifier is a string, so it can hold more than one character or be empty.
        /// </summary>
        [DataField("text_qualifier", true)]
        public string TextQualifier
        {
            get
            {
                return text_qualifier;
            }
            set
            {
                text_qualifier = value;
            }
        }
    }
}
