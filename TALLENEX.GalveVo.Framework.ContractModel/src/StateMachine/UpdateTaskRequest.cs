namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Updates the workItem task request.
    /// </summary>
    [DataContract]
    public class UpdateTaskRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the work item ID.
        /// </summary>
        /// <value>The work item ID.</value>
        [DataMember]
        public long WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the current state ID.
        /// </summary>
        /// <value>The current state ID.</value>
        [DataMember]
        public long CurrentStateId { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the Last Updated Date of the item.
        /// </summary>
        /// <value>The Last Updated date.</value>
        [DataMember]
        public DateTime LastUpdatedDate { get; set; }

        /// <summary>
        /// Gets or sets the Last Updated User Name of the item.
        /// </summary>
        /// <value>The Last Updated User name.</value>
        [DataMember]
        public string LastUpdatedUserName { get; set; }
    }
}
