/*
 * Exposes the on-demand scheduler operations. Requests to queue import, distribution and
 * composition workers go to TaskCreationHelper, and its SchedulerOnDemandResponseBase result is
 * copied into the matching response type. Status checks and the advance-to-matching operation run
 * their own SQL against adm.workers through SimpleDataAccess. Failures are reported in
 * ResponseCode, usually as the numeric CommandLineRetCodes value followed by its name, with
 * WorkerIds holding a single -1. Each database call opens its own SimpleDataAccess on the default
 * connection string, and the service keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using TALLENEX.GalveVo.Framework.ContractModel.Scheduler;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Data;

namespace TALLENEX.GalveVo.Service.SchedulerOnDemand
{
    /// <summary>
    /// Command Line Return state codes
    /// </summary>
    public enum CommandLineRetCodes
    {
        /// <summary>
        /// Every failure value is negative; ResponseCode strings built from them read, for example,
        /// "-6 FileDefinitionNotFound", while success is sent as "0".
        /// </summary>
        Success = 0,    // success!
        InvalidUsage = -1,  //Wrong number or combination of parameters
        FIDNotFound = -2,    //Not existsnt FileImportDefinition
        InvalidFileLocation = -3,    //Inexistent directory
        /// <summary>
        /// Returned by the distribution path when no composition view can be resolved.
        /// </summary>
        CompositionNotFound = -4,
        InvalidFileName = -5,    //Inexistent File
        FileDefinitionNotFound = -6  //The FileDefinition Id does not exist
    }

    /// <summary>
    /// Implementation of On Demand tasks execution service
    /// </summary>
    public class SchedulerOnDemandService : ISchedulerOnDemand, IDisposable
    {
        /// <summary>
        /// Internal dispose call
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Service for SetImportTaskWorker from command line utility
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetImportTaskWorkerResponse SetImportTaskWorker(SetImportTaskWorkerRequest request)
        {
            // The request fields are passed straight through, and the helper chooses which of
            // FileDefinitionId, FtpId and DbId identifies the definition.
            SchedulerOnDemandResponseBase resp = TaskCreationHelper.AddImportTaskWorker(request.ImportFileName,
                request.FileDefinitionId, request.WorkerName, request.ImportFileLocation,
                request.FtpId, request.DbId);

            return new SetImportTaskWorkerResponse
            {
                ResponseCode = resp.ResponseCode,
                WorkerIds = resp.WorkerIds
            };
        }

        /// <summary>
        /// Service call to check on status of worker
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public CheckWorkerStatusResponse CheckWorkerStatus(CheckWorkerStatusRequest request)
        {
            // A missing request and a worker id of zero or less both raise ArgumentNullException
            // naming "request".
            if (request == null || request.WorkerId <= 0)
            {
                throw new ArgumentNullException("request");
            }

            // A worker that does not exist, has an empty state or cannot be read is reported as
            // WorkerStatus.None, the same value given for an unrecognised state.
            return new CheckWorkerStatusResponse 
            { 
                WorkerStatus = GetWorkerStatus(request.WorkerId)
            };
        }

        /// <summary>
        /// Service call to advance a worker in "done" status to "waiting", and at the same time advance its
        /// current activity to the "matching activity", in support of the "resend file as wealth" operation
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public AdvanceLatestToMatchingResponse AdvanceLatestToMatching(AdvanceLatestToMatchingRequest request)
        {
            if (request == null || request.FileDefinitionId <= 0)
            {
                throw new ArgumentNullException("request");
            }

            // The definition id is resolved to a definition name, and that name selects the worker
            // to move.
            SchedulerOnDemandResponseBase resp = UpdateLatestWorkerToMatching(request.FileDefinitionId);
                       
            return new AdvanceLatestToMatchingResponse
            {
                ResponseCode = resp.ResponseCode,
                WorkerIds = resp.WorkerIds
            };
        }

        /// <summary>
        /// Service for command line utility for distribution task
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetDistributionWorkerResponse SetDistributionWorker(SetDistributionWorkerRequest request)
        {
            // No validation happens here; a missing definition, composition or directory is
            // reported by the helper through ResponseCode.
            SchedulerOnDemandResponseBase resp = TaskCreationHelper.AddDistributionWorker(request.CompositionViewId,
                request.FileDefinitionId, request.DistributionName);

            return new SetDistributionWorkerResponse
            {
                ResponseCode = resp.ResponseCode,
                WorkerIds = resp.WorkerIds
            };
        }

        /// <summary>
        /// Service for command line utility for composition task
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetCompositionWorkerResponse SetCompositionWorker(SetCompositionWorkerRequest request)
        {
            if (request == null || request.CompositionId <= 0)
            {
                throw new ArgumentNullException("request");
            }

            // Only the composition id is checked; an empty name is filled in by the helper from
            // the composition rule.
            SchedulerOnDemandResponseBase resp = TaskCreationHelper.AddCompositionWorker(
                request.CompositionId, request.CompositionName, request.CompositionNote);

            return new SetCompositionWorkerResponse
            {
                ResponseCode = resp.ResponseCode,
                WorkerIds = resp.WorkerIds
            };
        }

        /// <summary>
        /// Moves the latest tagged worker of the file definition back to the matching activity
        /// </summary>
        /// <param name="fileImportDefinition">The file to be imported</param>
        /// <returns></returns>
        private SchedulerOnDemandResponseBase UpdateLatestWorkerToMatching(long fileImportDefinition)
        {
            DDLService df = new DDLService();
            // Loads the import definition; a FileImportDefinitionId of 0 afterwards means the id
            // did not match, which gives "-6 FileDefinitionNotFound".
            ImportDataDefinition _dataDefinition = new ImportDataDefinition(fileImportDefinition, df);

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

            //SQL command 
            //NOTE: in the future the name of a worker will be unique, therefore change the name of 
            //the worker name kept
            string strSQL = @"UPDATE adm.workers set state='Waiting', 
	                        current_activity='Matching' 
	                        OUTPUT inserted.worker_id 
	                        WHERE worker_id = 
		                        (SELECT TOP 1 worker_id FROM adm.workers w1 
			                    WHERE w1.current_activity='Acquisition.LDMTagging' 
			                    AND state='ProcessingSucceeded' AND w1.worker_name=@workerName
			                    ORDER BY w1.worker_id DESC);";

            // One statement both finds and updates. The subquery takes the worker with the highest
            // worker_id whose name equals the definition name, whose current activity is
            // Acquisition.LDMTagging and whose state is ProcessingSucceeded, and the update sets
            // it to Waiting at the Matching activity. OUTPUT inserted.worker_id returns the id of
            // the changed row, so the result list has at most one element.
            using (SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                // The definition name is bound as a string parameter of size 1000 rather than
                // placed in the SQL text.
                List<int> workers = ((sda.Statement(strSQL).WithInParameter("@workerName", DbType.String, 1000, _dataDefinition.Name)
                        .UsingStrategy(SimpleDataAccess.EnumerateDataReader)).Execute()).Select(i => i.GetInt32(0)).ToList();

                // No row returned means no worker met all three conditions, for example one
                // already moved to Matching or one still in progress, so nothing was changed.
                if (workers.Count <= 0)
                {
                    return new SchedulerOnDemandResponseBase
                    {
                        ResponseCode = "No Matching to start",
                        WorkerIds = new List<int> { -1 }
                    };
                }

                // Success is reported as the string "0" together with the updated worker's id.
                return new SchedulerOnDemandResponseBase
                {
                    ResponseCode = "0",
                    WorkerIds = new List<int> { workers[0] }
                };
            }
        }

        /// <summary>
        /// Gets the status of worker, converted from db string value to enum
        /// </summary>
        /// <param name="workerId"></param>
        /// <returns></returns>
        private WorkerStatus GetWorkerStatus(int workerId)
        {
            // Any exception, including a failed connection, is logged with the worker id and
            // turned into WorkerStatus.None, so no database error leaves this method.
            try
            {
                //Check to see if the worker exists 
                string strSQL = "SELECT [state] FROM adm.workers WHERE [worker_id]=@workerId";

                using (SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
                {
                    // worker_id is matched exactly, and only the first row returned is used.
                    List<string> state = (sda.Statement(strSQL).WithInParameter("@workerId", DbType.Int32, 0, workerId)
                        .UsingStrategy(SimpleDataAccess.EnumerateDataReader)).Execute().Select(s => s.GetString(0)).ToList();

                    //nothing to do so just return
                    if (state.Count <= 0 || state[0] == null)
                    {
                        return WorkerStatus.None;
                    }
                    else if (String.IsNullOrEmpty(state[0]))
                    {
                        return WorkerStatus.None;
                    }
                    else
                    {
                        string stringState = state[0];
                        // The database text is compared case-sensitively with WorkState member
                        // names, so stored values must spell them exactly. InProcess and Waiting
                        // both mean the worker has not finished, and both map to Inconclusive.
                        if (stringState == WorkState.InProcess.ToString() || stringState == WorkState.Waiting.ToString())
                        {
                            return WorkerStatus.Inconclusive;
                        }
                        else if (stringState == WorkState.ProcessingSucceeded.ToString())
                        {
                            return WorkerStatus.Success;
                        }
                        else if (stringState == WorkState.ProcessingFailed.ToString())
                        {
                            return WorkerStatus.Failed;
                        }
                        else
                        {
                            // Any other state text falls back to None.
                            return WorkerStatus.None;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError("Exception when trying to determine the status of worker: " + workerId, ex);
                return WorkerStatus.None;
            }
        }
    }
}
