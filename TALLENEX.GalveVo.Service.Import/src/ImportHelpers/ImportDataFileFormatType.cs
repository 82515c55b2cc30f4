using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;


namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{    
    #region ImportDataFileFormatType class
    /// <summary>
    /// Helper that holds the file format type
    /// </summary>
    [Serializable]
    public class ImportDataFileFormatType
    {
        #region member variables
        long file_type_id;
        string type_name;
        /// <summary>
        /// Uses the same 1 = Acquisition, 2 = Distribution, 3 = Both coding as
        /// FileFormatVisibility.
        /// </summary>
        int _type_visibility;
        #endregion

        #region public members

        /// <summary>
        /// Gets or sets the file type id.
        /// </summary>
        /// <value>The file type id.</value>
        [DataField("file_type_id", true)]
        public long FileTypeId
        {
            get { return file_type_id; }
            set { file_type_id = value; }
        }

        /// <summary>
        /// Gets or sets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        [DataField("type_name", true)]
        public string TypeName
        {
            get { return type_name; }
            set { type_name = value; }
        }

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        /// <value>The visibility.</value>
        [DataField("type_visibility", true)]
        public int TypeVisibility
        {
            get { return _type_visibility; }
            set { _type_visibility = value; }
        }

        #endregion
    }
    #endregion

    #region ImportDataFileFormatTypeAdmin class
    /// <summary>
    /// This class implements the Import File Format Type Administration functionality
    /// </summary>
    public class ImportDataFileFormatTypeAdmin
    {
        #region private members
        private DDLService _ddlService;
        
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDataFileFormatTypeAdmin"/> class.
        /// </summary>
        public ImportDataFileFormatTypeAdmin()
        {
            _ddlService = new DDLService();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDataFileFormatTypeAdmin"/> class.
        /// </summary>
        /// <param name="ddlService">The DDL service.</param>
        public ImportDataFileFormatTypeAdmin(DDLService ddlService)
        {
            _ddlService = ddlService;
        }
        #endregion

        #region public  methods
        /// <summary>
        /// Gets the file format types.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFormatType> GetFileFormatTypes()
        {
            // An empty result gives an empty list, not null.
            var data = new List<ImportDataFileFormatType>();
            DataAccessGenericHelper.GenericRetrieve(data, typeof(ImportDataFileFormatType),
                "adm.sp_helper_get_FileFormatTypes", null, null, (SqlConnection)_ddlService.DataContext.Connection);
            return data;
        }

        /// <summary>
        /// Gets the file format types for distribution.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFormatType> GetFileFormatTypesForDistribution()
        {
            var types = GetFileFormatTypes();
            // The numeric filter here depends on FileFormatVisibility matching the values stored
            // in the database.
            return types.Where(w => w.TypeVisibility == (int)FileFormatVisibility.Distribution ||
                w.TypeVisibility == (int)FileFormatVisibility.Both).ToList();
        }

        /// <summary>
        /// Gets the file format types for acquisition.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFormatType> GetFileFormatTypesForAcquisition()
        {
            var types = GetFileFormatTypes();
            return types.Where(w => w.TypeVisibility == (int)FileFormatVisibility.Acquisition ||
                w.TypeVisibility == (int)FileFormatVisibility.Both).ToList();
        }
        #endregion

        #region types

        //keep these in sync with their db counterparts!!
        public enum FileFormatType
        {
            XML,
            FlatTextFile,
            BPS,
            RDSS_XML,
            Excel,
            CSV,
            PDF,
            BloombergBackOffice,
            BloombergBackOfficeCorax,
            BloombergBackOfficePriceCorrections,
            None,
            BloombergBackOfficeCalendar,
            FixedLength,
            DatabaseTable
        }

        /// <summary>
        /// Values are set explicitly because they are compared with stored integers. Both (3)
        /// equals Acquisition | Distribution, but the filters compare for equality and never test
        /// bits.
        /// </summary>
        public enum FileFormatVisibility
        {
            Hidden = 0,
            Acquisition = 1,
            Distribution = 2,
            Both = 3,
        }

        #endregion
    }
    #endregion
}
