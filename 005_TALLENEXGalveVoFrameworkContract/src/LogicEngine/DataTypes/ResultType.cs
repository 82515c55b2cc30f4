using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
	/// <summary>
	/// Determines Authorizable Result Types
	/// </summary>
  [CLSCompliant(true)]
  public enum ResultType
  {
    /// <summary>
    /// Value 5 is unused; gaps are deliberate and stored values depend on these exact numbers.
    /// </summary>
    Logical = 0,
    Data = 1,
		String = 2,
		Number = 3,
		Date = 4,
		List = 6,
		ExceptionData = 7,
    AttributeName = 8,
		MemoryBlock = 9
  }
}
