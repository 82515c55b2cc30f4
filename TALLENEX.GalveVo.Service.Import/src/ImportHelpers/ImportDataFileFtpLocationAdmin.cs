using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    #region ImportDataFileFtpLocationAdmin class
    /// <summary>
    /// This class implements the Import File Ftp Location Administration functionality
    /// </summary>
    public class ImportDataFileFtpLocationAdmin
    {
        #region private members

        private DDLService _ddlService;

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDataFileFtpLocationAdmin"/> class.
        /// </summary>
        public ImportDataFileFtpLocationAdmin()
        {
            // Creates its own DDLService, whose connection is cast to SqlConnection for every
            // call.
            _ddlService = new DDLService();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDataFileFtpLocationAdmin"/> class.
        /// </summary>
        /// <param name="ddlService">The DDL service.</param>
        public ImportDataFileFtpLocationAdmin(DDLService ddlService)
        {
            _ddlService = ddlService;
        }

        #endregion

        #region public  methods

        /// <summary>
        /// Gets all file Ftp locations.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFtpLocation> GetAllFileFtpLocations()
        {
            // Calls the "getall" procedure. GetFileFtpLocations calls a different procedure that
            // takes no parameters, so the two lists may hold different rows.
            var data = new List<ImportDataFileFtpLocation>();
            DataAccessGenericHelper.GenericRetrieve(data, typeof(ImportDataFileFtpLocation),
                "adm.sp_helper_getall_FileFtpLocations", null, null, (SqlConnection)_ddlService.DataContext.Connection);
            return data;
        }
        
        /// <summary>
        /// Gets the file Ftp locations.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFtpLocation> GetFileFtpLocations()
        {
            var data = new List<ImportDataFileFtpLocation>();
            DataAccessGenericHelper.GenericRetrieve(data, typeof(ImportDataFileFtpLocation),
                "adm.sp_helper_get_FileFtpLocations", null, null, (SqlConnection)_ddlService.DataContext.Connection);
            return data;
        }
        
        /// <summary>
        /// Gets a file Ftp location.
        /// </summary>
        /// <param name="FileFtpLocationId">The file Ftp location id.</param>
        /// <returns></returns>
        public ImportDataFileFtpLocation GetFileFtpLocationById(long? FileFtpLocationId)
        {
            // A new object is returned even if no row matches, so a missing id gives default
            // values, not null.
            var data = new ImportDataFileFtpLocation();
            string[] nameParams = { "@location_id" };
            object[] valueParams = { FileFtpLocationId };
            DataAccessGenericHelper.GenericRetrieve(data, typeof(ImportDataFileFtpLocation),
                "adm.sp_helper_get_FileFtpLocation", nameParams, valueParams, (SqlConnection)_ddlService.DataContext.Connection);
            return data;
        }

        /// <summary>
        /// Updates the specified import data file Ftp location.
        /// </summary>
        /// <param name="importDataFileFtpLocation">The import data file Ftp location.</param>
        public void Update(ImportDataFileFtpLocation importDataFileFtpLocation)
        {
            DataAccessGenericHelper.GenericModify(importDataFileFtpLocation, typeof(ImportDataFileFtpLocation),
                "adm.sp_helper_update_FileFtpLocation", 
                DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery,
                (SqlConnection)_ddlService.DataContext.Connection);
        }

        /// <summary>
        /// Adds the specified import data file Ftp location.
        /// </summary>
        /// <param name="importDataFileFtpLocation">The import data file Ftp location.</param>
        /// <returns></returns>
        public long Add(ImportDataFileFtpLocation importDataFileFtpLocation)
        {
            // The new id is the scalar returned by the insert procedure.
            long id = DataAccessGenericHelper.GenericModify(importDataFileFtpLocation, typeof(ImportDataFileFtpLocation),
                "adm.sp_helper_insert_FileFtpLocation", 
                DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar,
                (SqlConnection)_ddlService.DataContext.Connection);
            return id;
        }

        #endregion
    }
    #endregion
}
