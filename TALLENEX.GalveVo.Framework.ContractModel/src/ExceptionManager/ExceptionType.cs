using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
  public enum ExceptionType
  {
		/// <summary>
		/// Ordinal values 0 to 2 depend on declaration order.
		/// </summary>
		None,
    Exception,
    Error,
    /// <summary>
    /// Added at the end with an explicit number, so the ordinals above do not shift.
    /// </summary>
    UserDefinedException = 3
  }
}
