using System;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    #region ImportDataFileFormat class
    /// <summary>
    /// Helper that holds the file format definition
    /// </summary>
    [Serializable]
    public class ImportDataFileFormat
    {
        #region member variables

        /// <summary>
        /// The matching property is spelled "FileFormaId". Callers must use that name.
        /// </summary>
        private long _fileFormatId;
        private string _description;
        private long _fileTypeId;
        /// <summary>
        /// Declared as long, unlike the int row settings around it.
        /// </summary>
        private long _fileSubType;
        private int _headerRow;
        private int _dataRow;
        private int _ignoreAfterRow;
        private bool _hasHeader;
        private string _fileStartIdentifier;
        private string _fileEndIdentifier;
        private string _rowStartIdentifier;
        private string _rowEndIdentifier;
        private int _headerRowsToIgnore;
        private int _trailerRowsToIgnore;
        private string _xsdFilePath;
        private string _xsltFilePath;
        /// <summary>
        /// A single char, so a delimiter longer than one character cannot be held.
        /// </summary>
        private char _headerDelimiter;
        private char _bodyDelimiter;
        /// <summary>
        /// Compared with the FileFormatVisibility values 1, 2 and 3 by the admin filters. Any other
        /// value is excluded by both the acquisition and the distribution filter.
        /// </summary>
        private int _visibility;
        private string _textQualifier;
        /// <summary>
        /// The only field whose DataField is marked false. The same flag marks the joined display
        /// names in ImportDataFileImportDefinition.
        /// </summary>
        private string _typeName;

        #endregion

        #region public members

        /// <summary>
        /// Gets or sets the file format id.
        /// </summary>
        /// <value>The file format id.</value>
        [DataField("file_format_id", true)]
        public long FileFormaId
        {
            get { return _fileFormatId; }
            set { _fileFormatId = value; }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [DataField("description", true)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Gets or sets the file type id.
        /// </summary>
        /// <value>The file type id.</value>
        [DataField("file_type_Id", true)]
        public long FileTypeId
        {
            get { return _fileTypeId; }
            set { _fileTypeId = value; }
        }

        /// <summary>
        /// Gets or sets the file sub type.
        /// </summary>
        /// <value>The file sub type.</value>
        [DataField("file_sub_type", true)]
        public long FileSubType
        {
            get { return _fileSubType; }
            set { _fileSubType = value; }
        }

        /// <summary>
        /// Gets or sets the header row.
        /// </summary>
        /// <value>The header row.</value>
        [DataField("header_row", true)]
        public int HeaderRow
        {
            get { return _headerRow; }
            set { _headerRow = value; }
        }

        /// <summary>
        /// Gets or sets the first data row.
        /// </summary>
        /// <value>The data row.</value>
        [DataField("data_row", true)]
        public int DataRow
        {
            get { return _dataRow; }
            set { _dataRow = value; }
        }

        /// <summary>
        /// Gets or sets the row after which rows are ignored.
        /// </summary>
        /// <value>The ignore after row.</value>
        [DataField("ignore_after_row", true)]
        public int IgnoreAfterRow
        {
            get { return _ignoreAfterRow; }
            set { _ignoreAfterRow = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file has a header.
        /// </summary>
        /// <value><c>true</c> if the file has a header; otherwise, <c>false</c>.</value>
        [DataField("has_header", true)]
        public bool HasHeader
        {
            get { return _hasHeader; }
            set { _hasHeader = value; }
        }

        /// <summary>
        /// Gets or sets the file start identifier.
        /// </summary>
        /// <value>The file start identifier.</value>
        [DataField("file_start_identifier", true)]
        public string FileStartIdentifier
        {
            get { return _fileStartIdentifier; }
            set { _fileStartIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the file end identifier.
        /// </summary>
        /// <value>The file end identifier.</value>
        [DataField("file_end_identifier", true)]
        public string FileEndIdentifier
        {
            get { return _fileEndIdentifier; }
            set { _fileEndIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the row start identifier.
        /// </summary>
        /// <value>The row start identifier.</value>
        [DataField("row_start_identifier", true)]
        public string RowStartIdentifier
        {
            get { return _rowStartIdentifier; }
            set { _rowStartIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the row end identifier.
        /// </summary>
        /// <value>The row end identifier.</value>
        [DataField("row_end_identifier", true)]
        public string RowEndIdentifier
        {
            get { return _rowEndIdentifier; }
            set { _rowEndIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the number of header rows to ignore.
        /// </summary>
        /// <value>The header rows to ignore.</value>
        [DataField("header_rows_to_ignore", true)]
        public int HeaderRowsToIgnore
        {
            get { return _headerRowsToIgnore; }
            set { _headerRowsToIgnore = value; }
        }

        /// <summary>
        /// Gets or sets the number of trailer rows to ignore.
        /// </summary>
        /// <value>The trailer rows to ignore.</value>
        [DataField("trailer_rows_to_ignore", true)]
        public int TrailerRowsToIgnore
        {
            get { return _trailerRowsToIgnore; }
            set { _trailerRowsToIgnore = value; }
        }

        /// <summary>
        /// Gets or sets the XSD file path.
        /// </summary>
        /// <value>The XSD file path.</value>
        [DataField("xsd_file_path", true)]
        public string XsdFilePath
        {
            get { return _xsdFilePath; }
            set { _xsdFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the XSLT file path.
        /// </summary>
        /// <value>The XSLT file path.</value>
        [DataField("xslt_file_path", true)]
        public string XsltFilePath
        {
            get { return _xsltFilePath; }
            set { _xsltFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the header delimiter.
        /// </summary>
        /// <value>The header delimiter.</value>
        [DataField("header_delimiter", true)]
        public char HeaderDelimiter
        {
            get { return _headerDelimiter; }
            set { _headerDelimiter = value; }
        }

        /// <summary>
        /// Gets or sets the body delimiter.
        /// </summary>
        /// <value>The body delimiter.</value>
        [DataField("body_delimiter", true)]
        public char BodyDelimiter
        {
            get { return _bodyDelimiter; }
            set { _bodyDelimiter = value; }
        }

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        /// <value>The visibility.</value>
        [DataField("file_format_visibility", true)]
        public int Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }

        /// <summary>
        /// Gets or sets the text qualifier.
        /// </summary>
        /// <value>The text qualifier.</value>
        [DataField("text_qualifier", true)]
        public string TextQualifier
        {
            get { return _textQualifier; }
            set { _textQualifier = value; }
        }

        /// <summary>
        /// Gets or sets the name of the file type.
        /// </summary>
        /// <value>The name of the file type.</value>
        [DataField("type_name", false)]
        public string TypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }

        #endregion
    }
    #endregion
}
