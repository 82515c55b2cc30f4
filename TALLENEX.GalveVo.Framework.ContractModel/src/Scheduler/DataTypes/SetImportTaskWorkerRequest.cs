using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Data contract used to execute a import task on demand
    /// </summary>
    [DataContract()]
    public class SetImportTaskWorkerRequest :SchedulerOnDemandRequestBase
    {
        /// <summary>
        /// Name of the file to import
        /// </summary>
        [DataMember()]
        public string ImportFileName { get; set; }

        /// <summary>
        /// Location of the file to import
        /// </summary>
        [DataMember()]
        public string ImportFileLocation { get; set; }

        /// <summary>
        /// Name of the worker to create
        /// </summary>
        [DataMember()]
        public string WorkerName { get; set; }

        /// <summary>
        /// Id of the FTP configuration
        /// </summary>
        [DataMember()]
        public long FtpId { get; set; }

        /// <summary>
        /// Id of the DB configuration
        /// </summary>
        [DataMember()]
        public long DbId { get; set; }

    }
}
