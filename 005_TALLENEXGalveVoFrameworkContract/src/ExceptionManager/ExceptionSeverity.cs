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
    Action_Required
  }
}
