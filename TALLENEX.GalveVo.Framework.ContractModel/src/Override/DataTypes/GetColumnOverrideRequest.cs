namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    /// <summary>
    /// All filters are optional; leaving OverrideId null returns every override, which is
    /// expensive.
    /// </summary>
    public class GetColumnOverrideRequest
    {
		/// <summary>
		/// Optional: Specify to just retrieve the details of a particular override
		/// Or retrieve all overrides if it's not specified
		/// </summary>
		/// <remarks>
		///		This can be very expensive as it would gather source information for all
		///		overrides.
		/// </remarks>
		public long? OverrideId { get; set; }

		/// <summary>
		/// Id to indentify the source row which has been overriden
		/// </summary>
		public long? SourceRowId { get; set; }

		/// <summary>
		/// Id to indentify the composition view which has been overriden
		/// </summary>
		public long? CompositionViewId { get; set; }

		/// <summary>
		/// Id to indentify the cell which has been overriden
		/// </summary>
		public string CompositionColumnName { get; set; }
    }
}
