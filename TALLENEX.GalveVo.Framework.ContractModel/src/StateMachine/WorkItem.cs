namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A work item tracks one object's position in a context's state machine, along with audit
    /// data.
    /// </summary>
    [DataContract]
    public class WorkItem
    {
        /// <summary>
        /// Gets or sets the work item ID.
        /// </summary>
        /// <value>The work item ID.</value>
        [DataMember]
        public long WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the context ID.
        /// </summary>
        /// <value>The context ID.</value>
        [DataMember]
        public long ContextId { get; set; }

        /// <summary>
        /// Gets or sets the name of the context.
        /// </summary>
        /// <value>The name of the context.</value>
        [DataMember]
        public string ContextName { get; set; }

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
        /// Gets or sets Name of the current state.
        /// </summary>
        /// <value>Name of the current state.</value>
        [DataMember]
        public string CurrentStateName { get; set; }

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
        /// Gets or sets Name of the activity.
        /// </summary>
        /// <value>Name of the activity.</value>
        [DataMember]
        public string ActivityName { get; set; }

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
        /// Gets or sets the Last Updated User FullName of the item.
        /// </summary>
        /// <value>The Last Updated User full name.</value>
        [DataMember]
        public string LastUpdatedUseFullName { get; set; }

        /// <summary>
        /// Gets or sets the Default Next Transition of the item.
        /// </summary>
        /// <value>The Default Next Transition.</value>
        [DataMember]
        public string DefaultNextTransition { get; set; }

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

        /// <summary>
        /// Paired with ExceptionSeverityName; both are carried as a plain ID and label.
        /// </summary>
        [DataMember]
        public long ExceptionSeverityId { get; set; }

        [DataMember]
        public string ExceptionSeverityName { get; set; }

        /// <summary>
        /// Gets or sets the AdditionalAttributes Values string of the item.
        /// </summary>
        /// <value>The AdditionalAttributes Values string.</value>
        [DataMember]
        public string AdditionalAttributesValues { get; set; }
    }
}
