/*
 * Creates workflow workers on demand for import, distribution and composition tasks. Each public
 * method checks its inputs against the stored definition and the file system, then builds a Worker
 * at a named starting activity with a list of WorkerAttribute metadata. It enqueues both through a
 * Workflow, or for composition directly through DBWorkflowQueue and WorkerMetadataAdmin.
 * AddImportTaskWorker routes import requests to a file-based or database-source builder according
 * to the definition's file type. Failures come back as a SchedulerOnDemandResponseBase whose
 * ResponseCode holds a CommandLineRetCodes value and name, or an exception message, with WorkerIds
 * set to a single -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using TALLENEX.GalveVo.Service.Import.DistributionDataDefinition;
using TALLENEX.GalveVo.Service.Composition.LogicRules;

namespace TALLENEX.GalveVo.Service.SchedulerOnDemand
{
    /// <summary>
    /// Helper class to aid in the creation of new tasks
    /// </summary>
    public class TaskCreationHelper
    {
        /// <summary>
        /// Constants
        /// </summary>
        private static readonly string IMPORT_ACTIVITY_NAME = "Acquisition.2DImport";
        /// <summary>
        /// These are the starting activity names given to new Worker instances; composition workers
        /// use the literal "Composition" instead.
        /// </summary>
        private static readonly string DISTRIBUTION_ACTIVITY_NAME = "Distribution";
        /// <summary>
        /// Read once when the type is first used and shared by every workflow queue, activity map
        /// and metadata admin created here; the SimpleDataAccess calls fetch the connection string
        /// again each time.
        /// </summary>
        private static string _connectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// This function add a worker to workflow for import task. 
        /// </summary>
        /// <param name="fileName">A file name to import</param>
        /// <param name="fileDefinitionId">A file definition id</param>
        /// <returns></returns>
        public static SchedulerOnDemandResponseBase AddImportTaskWorker(string fileName, long fileDefinitionId,
            string workerName, string fileLocation, long ftpId, long dbid)
        {
            SchedulerOnDemandResponseBase resp = new SchedulerOnDemandResponseBase();

            // Chooses which id names the definition. dbid wins when positive; otherwise ftpId is
            // used only when fileDefinitionId is 0. For example (fileDefinitionId 0, ftpId 7, dbid
            // 0) gives 7, (5, 7, 0) gives 5, and (5, 7, 9) gives 9.
            long lngFIDUsed = fileDefinitionId;

            if (dbid > 0)
            {
                lngFIDUsed = dbid;
            }
            else if (fileDefinitionId == 0 && ftpId > 0)
            {
                lngFIDUsed = ftpId;
            }

            DDLService df = new DDLService();
            ImportDataDefinition _dataDefinition = new ImportDataDefinition(lngFIDUsed, df);
            
            //if the file definition id does not exist the function will return
            if (_dataDefinition.FileImportDefinitionId == 0)
            {
                return new SchedulerOnDemandResponseBase { ResponseCode = ((int)CommandLineRetCodes
                    .FileDefinitionNotFound).ToString() + " " + CommandLineRetCodes.FileDefinitionNotFound.ToString(),
                                        WorkerIds = new List<int> { -1 } };
            }

            // An empty worker name defaults to the definition name, which is also the name
            // AdvanceLatestToMatching later searches adm.workers for.
            if (String.IsNullOrEmpty(workerName))
            {
                workerName = _dataDefinition.Name;
            }

            // Definitions with file type 13 get a database-source worker that needs no file or
            // location; every other type goes through the file checks in AddDatasourceWorker. That
            // path receives ftpId, which lets it skip the local file check.
            if (_dataDefinition.FileFormatInfo.FileTypeId != 13L)
            {
                resp = AddDatasourceWorker(fileName, lngFIDUsed, workerName, fileLocation, ftpId);
            }
            else
            {
                resp = AddDatabaseSourceWorker(workerName, lngFIDUsed);
            }

            return resp;
        }

        /// <summary>
        /// This function creates a worker to import data from ODBC source
        /// </summary>
        /// <param name="workerName"></param>
        /// <param name="fileDefinitionId"></param>
        /// <returns></returns>
        private static SchedulerOnDemandResponseBase AddDatabaseSourceWorker(string workerName,
            long fileDefinitionId)
        {
            // Every failure, including errors while creating the workflow or adding the worker, is
            // caught and returned as a response whose ResponseCode is the exception message.
            try
            {
                DDLService df = new DDLService();
                // Reloads the definition from the id it is given and repeats the not-found check.
                ImportDataDefinition _dataDefinition = new ImportDataDefinition(fileDefinitionId, df);

                //if the file definition id does not exist the function will return
                if (_dataDefinition.FileImportDefinitionId == 0)
                {
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = ((int)CommandLineRetCodes.FileDefinitionNotFound).ToString() + " " +
                        CommandLineRetCodes.FileDefinitionNotFound.ToString(),
                        WorkerIds = new List<int> { -1 }
                    };
                }

                //create a new worker
                Worker w = new Worker(workerName, IMPORT_ACTIVITY_NAME);

                //populate the metadata
                List<WorkerAttribute> attribs = new List<WorkerAttribute>{
                    new WorkerAttribute("filename",workerName),
                    new WorkerAttribute("data_definition",fileDefinitionId)
                };

                // With no file involved, the worker name is stored under "filename", and
                // "data_definition" carries the resolved definition id.
                WorkerMetadata md = new WorkerMetadata("file information", "", attribs);

                //create a workflow activity map
                ActivityMap activityMap = ActivityMap.CreateActivityMap(_connectionString);

                //create a workflow
                Workflow flow = new Workflow(new DBWorkflowQueue(_connectionString),
                    activityMap, null, new WorkerMetadataAdmin(_connectionString));

                //add a new worker
                flow.AddNewWorker(w, md);

                //return success
                return new SchedulerOnDemandResponseBase
                {
                    ResponseCode = "Worker created successfully.",
                    WorkerIds = new List<int> { w.Id }
                };

            }
            catch (Exception ex)
            {
                return new SchedulerOnDemandResponseBase
                {
                    ResponseCode = ex.Message,
                    WorkerIds = new List<int> { -1 }
                };
            }
        }

        /// <summary>
        /// This function creates a worker to import data from non ODBC source
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileDefinitionId"></param>
        /// <returns></returns>
        private static SchedulerOnDemandResponseBase AddDatasourceWorker(string fileName, long fileDefinitionId,
            string workerName, string fileLocation, long ftpId)
        {
            // As in AddDatabaseSourceWorker, any exception becomes a response carrying its message
            // and worker id -1.
            try
            {
                // The caller has already resolved the id, so this fallback to ftpId changes it
                // only when 0 arrives.
                long lngFIDUsed = fileDefinitionId;
                if (fileDefinitionId == 0 && ftpId > 0)
                {
                    lngFIDUsed = ftpId;
                }

                DDLService df = new DDLService();
                ImportDataDefinition _dataDefinition = new ImportDataDefinition(lngFIDUsed, df);

                //if the file definition id does not exist the function will return
                if (_dataDefinition.FileImportDefinitionId == 0)
                {
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = ((int)CommandLineRetCodes.FileDefinitionNotFound).ToString() + " " +
                        CommandLineRetCodes.FileDefinitionNotFound.ToString(),
                        WorkerIds = new List<int> { -1 }
                    };
                }

                // Each missing value is filled independently: an empty worker name comes from the
                // definition name, and an empty location comes from the definition's Location.
                if (String.IsNullOrEmpty(workerName) || String.IsNullOrEmpty(fileLocation))
                {
                    if (String.IsNullOrEmpty(workerName))
                    {
                        workerName = _dataDefinition.Name;
                    }

                    if (String.IsNullOrEmpty(fileLocation))
                    {
                        fileLocation = _dataDefinition.Location;
                    }
                }

                // Ensures the location ends in a backslash so the name can be appended directly.
                // "C:\in" becomes "C:\in\", and with file name "a.csv" the full name becomes
                // "C:\in\a.csv".
                if (fileLocation.Substring(fileLocation.Length - 1) != "\\")
                {
                    fileLocation = fileLocation + @"\";
                }

                fileName = String.Format("{0}{1}", fileLocation, fileName);

                //if the file location does not exist the function will return
                if (!System.IO.Directory.Exists(fileLocation))
                {
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = ((int)CommandLineRetCodes.
                        InvalidFileLocation).ToString() + " " +
                        CommandLineRetCodes.InvalidFileLocation.ToString(),
                        WorkerIds = new List<int> { -1 }
                    };
                }

                //the file name must stay inside the file location
                string fullLocation = Path.GetFullPath(fileLocation);
                // Both paths are made absolute before comparing, which resolves any ".." segments
                // in the file name. With location "C:\in\" and name "..\x.csv", the full name is
                // "C:\x.csv", which does not start with "C:\in\", so the request is rejected as
                // InvalidFileName. Case is ignored in the comparison.
                string fullFileName = Path.GetFullPath(fileName);
                if (!fullFileName.StartsWith(fullLocation, StringComparison.OrdinalIgnoreCase))
                {
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = ((int)CommandLineRetCodes.
                        InvalidFileName).ToString() + " " +
                        CommandLineRetCodes.InvalidFileName.ToString(),
                        WorkerIds = new List<int> { -1 }
                    };
                }

                //if the file name does not exist the function will return
                if (ftpId == 0 && !File.Exists(fileName))
                {
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = ((int)CommandLineRetCodes.
                        InvalidFileName).ToString() + " " +
                        CommandLineRetCodes.InvalidFileName.ToString(),
                        WorkerIds = new List<int> { -1 }
                    };
                }


                //create a workflow activity map
                ActivityMap activityMap = ActivityMap.CreateActivityMap(_connectionString);

                //create a workflow
                Workflow flow = new Workflow(new DBWorkflowQueue(_connectionString),
                    activityMap, null, new WorkerMetadataAdmin(_connectionString));

                //create a new worker
                Worker w = new Worker(workerName, IMPORT_ACTIVITY_NAME);

                //populate the metadata
                List<WorkerAttribute> attribs = new List<WorkerAttribute>{
                    new WorkerAttribute("filename",fileName),
                    new WorkerAttribute("data_definition",lngFIDUsed)
                };

                // FTP requests get an extra "ftp" attribute whose value is the resolved definition
                // id, not ftpId itself; the two are equal only when fileDefinitionId was 0 and
                // dbid was not used.
                if (ftpId > 0)
                {
                    attribs.Add(new WorkerAttribute("ftp", lngFIDUsed));
                }

                // The "filename" attribute holds the full path built above, not the bare name
                // passed in.
                WorkerMetadata md = new WorkerMetadata("file information", "", attribs);

                //add a new worker
                flow.AddNewWorker(w, md);

                //return success
                return new SchedulerOnDemandResponseBase
                {
                    ResponseCode = "Worker created successfully.",
                    WorkerIds = new List<int> { w.Id }
                };

            }
            catch (Exception ex)
            {
                return new SchedulerOnDemandResponseBase
                {
                    ResponseCode = ex.Message,
                    WorkerIds = new List<int> { -1 }
                };
            }
        }

        /// <summary>
        /// This function adds a new distribution task worker to the system
        /// </summary>
        /// <param name="compositionViewId"></param>
        /// <param name="distributionDefId"></param>
        /// <param name="distributionName"></param>
        /// <returns></returns>
        public static SchedulerOnDemandResponseBase AddDistributionWorker(long compositionViewId, long distributionDefId,
            string distributionName)
        {
            // strSQL is assigned only when a composition view has to be looked up.
            string strSQL = string.Empty;
            try
            {
                // A FileDistributionId of 0 after loading means the distribution definition id was
                // not found.
                var dataDef = new DistributionDataDefinition(distributionDefId);
                if (dataDef.FileDistributionId == 0)
                {
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = ((int)CommandLineRetCodes.FileDefinitionNotFound).ToString() + " " +
                        CommandLineRetCodes.FileDefinitionNotFound.ToString(),
                        WorkerIds = new List<int> { -1 }
                    };
                }

                //create a workflow activity map
                ActivityMap activityMap = ActivityMap.CreateActivityMap(_connectionString);

                //create a workflow
                Workflow flow = new Workflow(new DBWorkflowQueue(_connectionString),
                    activityMap, null, new WorkerMetadataAdmin(_connectionString));

                //create a new worker
                Worker w = new Worker(dataDef.FileDistributionName, DISTRIBUTION_ACTIVITY_NAME);

                using (SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
                {
                    // A compositionViewId of 0 means the latest view is used: the highest
                    // composition_view_id for the definition's CompositionId is taken, and if no
                    // row comes back the result is CompositionNotFound.
                    if (compositionViewId == 0)
                    {
                        //do a search on the latest composition view id for this composition
                        strSQL = "SELECT max(composition_view_id) FROM adm.composition_view WHERE composition_id = @compositionId";

                        //get the composition view records
                        var views = ((sda.Statement(strSQL).WithInParameter("@compositionId", DbType.Int64, 0, dataDef.CompositionId)
                            .UsingStrategy(SimpleDataAccess.EnumerateDataReader))
                            .Execute()).Select(c => c.GetInt64(0)).ToList();

                        if (views.Count <= 0)
                        {
                            return new SchedulerOnDemandResponseBase
                            {
                                ResponseCode = ((int)CommandLineRetCodes.CompositionNotFound).ToString() + " " +
                                CommandLineRetCodes.CompositionNotFound.ToString(),
                                WorkerIds = new List<int> { -1 }
                            };
                        }

                        else
                        {
                            compositionViewId = views[0];
                        }
                    }
                }

                //determine the distribution database source if the parameter was empty
                string strFileName = string.Empty;
                // With no name supplied, definitions not of type 13 build the target from the
                // definition's Location followed directly by FileDistributionName, with nothing
                // inserted between them. Type 13 leaves the file name empty and skips the
                // directory check.
                if (string.IsNullOrEmpty(distributionName))
                {
                    if (dataDef.FileFormatInfo.FileTypeId != 13L)
                    {
                        strFileName = string.Format(@"{0}{1}", dataDef.Location, dataDef.FileDistributionName);
                        if (!Directory.Exists(dataDef.Location))
                        {
                            return new SchedulerOnDemandResponseBase
                            {
                                ResponseCode = ((int)CommandLineRetCodes.
                                InvalidFileLocation).ToString() + " " +
                                CommandLineRetCodes.InvalidFileLocation.ToString(),
                                WorkerIds = new List<int> { -1 }
                            };
                        }
                    }
                }
                else
                {
                    // A supplied name is used as the full target path. Its directory is every
                    // backslash-separated segment except the last, each followed by a backslash:
                    // for "D:\out\dist.csv" the segments are "D:", "out" and "dist.csv", and the
                    // directory checked is "D:\out\".
                    strFileName = distributionName;
                    string[] directorySplit = distributionName.Split('\\');
                    string strLocation = string.Empty;

                    for (int i = 0; i < directorySplit.Length - 1; ++i)
                    {
                        strLocation = strLocation + directorySplit[i] + "\\";
                    }

                    // A name with no backslash leaves the location empty, and Directory.Exists
                    // reports that as missing.
                    if (!Directory.Exists(strLocation))
                    {
                        return new SchedulerOnDemandResponseBase
                        {
                            ResponseCode = ((int)CommandLineRetCodes.
                            InvalidFileLocation).ToString() + " " +
                            CommandLineRetCodes.InvalidFileLocation.ToString(),
                            WorkerIds = new List<int> { -1 }
                        };
                    }
                }

                //create metadata
                if (compositionViewId > 0)
                {
                    // The separator comes from the definition's BodyDelimiter, and both the
                    // resolved view id and the definition's composition id are stored on the
                    // worker.
                    List<WorkerAttribute> attribs = new List<WorkerAttribute>
                    {
                        new WorkerAttribute("file_name",strFileName),
                        new WorkerAttribute("composition_view_id",compositionViewId),
                        new WorkerAttribute("separator",dataDef.FileFormatInfo.BodyDelimiter),
                        new WorkerAttribute("distribution_id",distributionDefId),
                        new WorkerAttribute("composition_id", dataDef.CompositionId)
                    };

                    WorkerMetadata md = new WorkerMetadata("distribution_information", "", attribs);

                    //add a new worker
                    flow.AddNewWorker(w, md);
                }
                else
                {
                    // Reached when the view id is zero or negative after resolution, for example
                    // when the caller supplies a negative id.
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = ((int)CommandLineRetCodes.
                        CompositionNotFound).ToString() + " " +
                        CommandLineRetCodes.CompositionNotFound.ToString(),
                        WorkerIds = new List<int> { -1 }
                    };
                }

                //return success
                return new SchedulerOnDemandResponseBase
                {
                    ResponseCode = ((int)CommandLineRetCodes.Success).ToString(),
                    WorkerIds = new List<int> { w.Id }
                };

            }
            catch (Exception ex)
            {
                return new SchedulerOnDemandResponseBase
                {
                    ResponseCode = ex.Message,
                    WorkerIds = new List<int> { -1 }
                };
            }
        }

        /// <summary>
        /// This function adds a new composition task worker to the system
        /// </summary>
        /// <param name="compositionId"></param>
        /// <param name="compositionName"></param>
        /// <param name="note"></param>
        /// <returns></returns>
        public static SchedulerOnDemandResponseBase AddCompositionWorker(long compositionId, string compositionName,
            string note)
        {
            // Unlike the other builders, this method has no try/catch, so lookup or database
            // errors propagate to the caller instead of becoming a ResponseCode.
            DBWorkflowQueue dbQueue = new DBWorkflowQueue(_connectionString);

            if (String.IsNullOrEmpty(compositionName))
            {
                CompositionRuleManager crm = new CompositionRuleManager();
                // The id is cast to int for the rule lookup.
                compositionName = crm.GetCompositionRule((int)compositionId).CompositionName;
            }

            Worker worker = new Worker(compositionName, "Composition");

            //populate the metadata
            List<WorkerAttribute> attribs = new List<WorkerAttribute>{
                    new WorkerAttribute("file_name", "nofile"),
                    new WorkerAttribute("composition_id", compositionId),
                    new WorkerAttribute("id", compositionId),
                    new WorkerAttribute("note", note)
                };

            // The worker has no input file, so file_name is the literal "nofile"; the composition
            // id is stored under both "composition_id" and "id".
            WorkerMetadata md = new WorkerMetadata("composition_information", "", attribs);

            using (SimpleDataAccess da = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                //add a new worker
                dbQueue.AddWorker(da.Connection, null, worker);

                // AddMetadata receives worker.Id, so it runs after AddWorker, and both calls share
                // the connection opened by SimpleDataAccess.
                WorkerMetadataAdmin wma = new WorkerMetadataAdmin(_connectionString);
                wma.AddMetadata(da.Connection, null, worker.Id, md);
            }

            // Distribution and composition report success as "0", whereas the import builders
            // report "Worker created successfully.".
            return new SchedulerOnDemandResponseBase
            {
                ResponseCode = ((int)CommandLineRetCodes.Success).ToString(),
                WorkerIds = new List<int> { worker.Id }
            };

        }
    }
}
