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
		MemoryBlock = 9,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    Any = 10,
    Blob = 11,
    ComplianceTest = 12,
    Currency = 13,
    DataSource = 14,
    Double = 15,
    Enumerated = 16,
    ErrorResults = 17,
    Evaluation = 18,
    FixedValue = 19,
    Float = 20,
    Function = 21,
    Group = 22,
    Int = 23,
    ListOfAny = 24,
    ListOfNumber = 25,
    ListOfText = 26,
    Literal = 27,
    Message = 28,
    None = 29,
    Object = 30,
    Parameter = 31,
    ScriptletDecimal = 32,
    ScriptletString = 33,
    ScriptletText = 34,
    True = 35,
    Undefined = 36,
    Text = 37
  }
}
