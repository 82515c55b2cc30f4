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
    Error
  }
}
