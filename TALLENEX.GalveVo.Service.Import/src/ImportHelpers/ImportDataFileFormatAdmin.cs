using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    #region ImportDataFileFormatAdmin class
    /// <summary>
    /// This class implements the Import File Format Administration functionality
    /// </summary>
    public class ImportDataFileFormatAdmin
    {
        #region private members

        private DDLService _ddlService;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDataFileFormatAdmin"/> class.
        /// </summary>
        public ImportDataFileFormatAdmin()
        {
            // Builds its own DDLService. All data calls use that service's connection, cast to
            // SqlConnection, so it must be a SQL Server connection.
            _ddlService = new DDLService();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDataFileFormatAdmin"/> class.
        /// </summary>
        /// <param name="ddlService">The DDL service.</param>
        public ImportDataFileFormatAdmin(DDLService ddlService)
        {
            // Lets callers share an existing service and its connection. A null here fails only
            // when a method is later called.
            _ddlService = ddlService;
        }

        #endregion

        #region public  methods

        /// <summary>
        /// Gets the file formats.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFormat> GetAllFileFormats()
        {
            // The helper fills the list that is passed in. A procedure that returns no rows gives
            // an empty list, not null.
            var data = new List<ImportDataFileFormat>();
            DataAccessGenericHelper.GenericRetrieve(data, typeof(ImportDataFileFormat),
                "adm.sp_helper_get_FileFormats", null, null, (SqlConnection)_ddlService.DataContext.Connection);
            return data;
        }

        /// <summary>
        /// Gets the File Formats for Acquisition usage.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFormat> GetFileFormatsForAcquisition()
        {
            // Filtering happens in memory after fetching every format, so each call costs a full
            // read.
            var formats = GetAllFileFormats();
            // "Both" (3) counts as acquisition, so a format with visibility 3 appears in both
            // filtered lists.
            return formats.Where(w => w.Visibility == (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Acquisition ||
                w.Visibility == (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Both).ToList();
        }

        /// <summary>
        /// Gets the File Formats for Distribution usage.
        /// </summary>
        /// <returns></returns>
        public List<ImportDataFileFormat> GetFileFormatsForDistribution()
        {
            var formats = GetAllFileFormats();
            return formats.Where(w => w.Visibility == (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Distribution ||
                w.Visibility == (int)ImportDataFileFormatTypeAdmin.FileFormatVisibility.Both).ToList();
        }

        /// <summary>
        /// Gets the file formats by id.
        /// </summary>
        /// <param name="fileFormatId">The fileformat id.</param>
        /// <returns></returns>
        public ImportDataFileFormat GetFileFormatById(long? fileFormatId)
        {
            // A new object is returned even if no row matches. An unknown id gives an object with
            // default values, so callers cannot test for null.
            var data = new ImportDataFileFormat();
            string[] nameParams = { "@file_format_id" };
            // A null id is passed to the helper as is.
            object[] valueParams = { fileFormatId };
            DataAccessGenericHelper.GenericRetrieve(data, typeof(ImportDataFileFormat),
                "adm.sp_helper_get_FileFormat", nameParams, valueParams, (SqlConnection)_ddlService.DataContext.Connection);
            return data;
        }

        /// <summary>
        /// Updates the specified import data file format.
        /// </summary>
        /// <param name="importDataFileFormat">The import data file format.</param>
        public void Update(ImportDataFileFormat importDataFileFormat)
        {
            // Every field is sent to the update procedure through the helper.
            DataAccessGenericHelper.GenericModify(importDataFileFormat, typeof(ImportDataFileFormat),
                "adm.sp_helper_update_FileFormat",
                DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, 
                (SqlConnection)_ddlService.DataContext.Connection);
        }

        /// <summary>
        /// Adds the specified import data file format.
        /// </summary>
        /// <param name="importDataFileFormat">The import data file format.</param>
        /// <returns></returns>
        public long Add(ImportDataFileFormat importDataFileFormat)
        {
            // Run as a scalar, and the first value returned by the insert procedure is taken as
            // the new id.
            long id = DataAccessGenericHelper.GenericModify(importDataFileFormat, typeof(ImportDataFileFormat),
                "adm.sp_helper_insert_FileFormat",
                DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, 
                (SqlConnection)_ddlService.DataContext.Connection);
            return id;
        }

        #endregion
    }
    #endregion
}
