using System;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
	/// <summary>
	/// LastProcessRunDate and LastCalculatedValue come from the caller and feed the detail
	/// returned.
	/// </summary>
	public class GetOverrideDetailRequest
    {
        /// <summary>
		/// Id of the override to get detail for
        /// </summary>
		public long OverrideId { get; set; }
		
		/// <summary>
		/// The last daily process run date of the process
		/// </summary>
		public DateTime LastProcessRunDate { get; set; }

		/// <summary>
		/// The last calculate override value from the conditional override log table
		/// </summary>
		public string LastCalculatedValue { get; set; }
    }
}
