namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
	/// <summary>
	/// Both members are typed object, so callers must know the concrete types the calculator
	/// expects.
	/// </summary>
	public class CalculateOverrideValueRequest
	{
		/// <summary>
		/// The override logic (either a logic rule or an execution engine
		/// used to calculate the returned value)
		/// </summary>
		public object ExecutionEngine { get; set; }

		/// <summary>
		/// The rule used (if any) to calculate the target override value
		/// </summary>
		public object LogicRule { get; set; }
	}
}
