using System;
using TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler
{
	/// <summary>
	/// The following interface definess the methods a processor can call in SchedulerOnDemand (if exist)
	/// to signal to the Scheduler that a process was completed or failed.
	/// </summary>
  [ServiceContract]
  public interface ISchedulerOnDemand : IDisposable
	{
    /// <summary>
    /// Each Set call registers a worker for one stage. CheckWorkerStatus reports on it as
    /// WorkerStatus.
    /// </summary>
    [OperationContract]
    SetImportTaskWorkerResponse SetImportTaskWorker(SetImportTaskWorkerRequest request);

    [OperationContract]
    CheckWorkerStatusResponse CheckWorkerStatus(CheckWorkerStatusRequest request);

    [OperationContract]
		AdvanceLatestToMatchingResponse AdvanceLatestToMatching(AdvanceLatestToMatchingRequest request);

    [OperationContract]
    SetDistributionWorkerResponse SetDistributionWorker(SetDistributionWorkerRequest request);

    [OperationContract]
    SetCompositionWorkerResponse SetCompositionWorker(SetCompositionWorkerRequest request);
	}
}
