using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportFlatFile
{
    public class ImportFlatFileTools
    {
        /// <summary>
        /// Imports the files one after the other and returns the ids of the staging entities they
        /// were loaded into, in file order. The first file that fails stops the run with its
        /// exception.
        /// </summary>
        public List<Int64> ImportFlatFiles(List<ImportFlatFile> flatFiles)
        {
            List<Int64> entityIds = new List<Int64>();
            foreach (ImportFlatFile flatFile in flatFiles)
            {
                LoggingManager.Info(string.Format("Importing {0} into {1}.", flatFile.Name, flatFile.StagingTableName));
                flatFile.Import(entityIds);
            }
            return entityIds;
        }
    }
}
