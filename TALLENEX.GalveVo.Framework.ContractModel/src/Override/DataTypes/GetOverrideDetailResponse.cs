namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    /// <summary>
    /// Wraps one detailed override definition.
    /// </summary>
    public class GetOverrideDetailResponse
    {
		/// <summary>
		/// The detail definition of the override
		/// </summary>
		public OverrideDefinitionDetail OverrideDetail { get; set; }
   }
}
