using System;
using System.Linq;
using System.Data;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
	/// <summary>
	/// Adds audit, last calculated value and instrument tables; the fixed-column counts give the
	/// frozen leading columns of each table.
	/// </summary>
	public class OverrideDefinitionDetail : OverrideDefinition
    {
        /// <summary>
        /// The user who last modified this override
        /// </summary>
        public string LastUpdatedUserName { get; set; }
        /// <summary>
        /// The last time this override was updated (edited)
        /// </summary>
        public DateTime? LastUpdatedDateTime { get; set; }

		/// <summary>
		/// The user name who expired this override (if any)
		/// </summary>
		/// <remarks>This user can either be a dbextender or a real user</remarks>
		public string ExpiredUserName { get; set; }

		/// <summary>
		/// Last calculated override value
		/// </summary>
		public DateTime LastOveride { get; set; }

		/// <summary>
		/// The create date of the override
		/// </summary>
		public DateTime CreatedDateTime { get; set; }

		/// <summary>
		/// The value of the override which comes from the conditional override logic
		/// </summary>
		public string LastOverrideValue { get; set; }

		/// <summary>
		/// Description of the override action
		/// </summary>
		public string ActionTypeName { get; set; }

		/// <summary>
		/// Columns related to the instrument being overriden
		/// </summary>
        public DataTable Instrument { get; set; }

        /// <summary>
        /// Columns related to the target instrument used for make and break
        /// </summary>
        public DataTable TargetInstrument { get; set; }

        /// <summary>
        /// The count of the number that should be frozen for the table
        /// of instrument data
        /// </summary>
        public Int32 InstrumentFixedColumns { get; set; }

        /// <summary>
        /// The count of the number that should be frozen for the table
        /// of target instrument data
        /// </summary>
        public Int32 TargetInstrumentFixedColumns { get; set; }
    }
}
