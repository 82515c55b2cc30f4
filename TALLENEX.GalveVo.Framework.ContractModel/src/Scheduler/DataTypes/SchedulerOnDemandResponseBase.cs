using System.Runtime.Serialization;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Base contact for response to demand tasks. 
    /// </summary>
    [DataContract()]
    public class SchedulerOnDemandResponseBase
    {
        /// <summary>
        /// Response code for the request along with the data
        /// </summary>
        [DataMember()]
        public string ResponseCode { get; set; }

        /// <summary>
        /// Contains a list of worker ids of the workers which have been 
        /// created as part of the request.
        /// </summary>
        [DataMember()]
        public List<int> WorkerIds { get; set; }

    }
}
