namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Requests to create a workitem task
    /// </summary>
    [DataContract]
    public class CreateTaskRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the context id.
        /// </summary>
        /// <value>The context id.</value>
        [DataMember]
        public long ContextId { get; set; }

        /// <summary>
        /// Gets or sets the object ID.
        /// </summary>
        /// <value>The object ID.</value>
        [DataMember]
        public long ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the current state ID.
        /// </summary>
        /// <value>The current state ID.</value>
        [DataMember]
        public int CurrentStateId { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the activity ID.
        /// </summary>
        /// <value>The activity ID.</value>
        [DataMember]
        public int ActivityId { get; set; }

        /// <summary>
        /// Gets or sets the date created.
        /// </summary>
        /// <value>The date created.</value>
        [DataMember]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [DataMember]
        public string Message { get; set; }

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

        /// <summary>
        /// Gets or sets the identifier of the Workitem object.
        /// </summary>
        /// <value>The Identifier.</value>
        [DataMember]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the ErrorMessage of the item.
        /// </summary>
        /// <value>The ErrorMessage.</value>
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
