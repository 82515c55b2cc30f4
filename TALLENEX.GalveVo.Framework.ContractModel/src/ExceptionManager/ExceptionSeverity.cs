namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
  public enum ExceptionSeverity
  {
		/// <summary>
		/// Underlying values run 0 to 3 by declaration order; inserting a member shifts every later
		/// stored value.
		/// </summary>
		None,
    Info_Only,
    Warning,
    Action_Required,
    /// <summary>
    /// Added at the end with explicit numbers, so the ordinals above do not shift.
    /// </summary>
    Critical = 4,
    Error = 5
  }
}
