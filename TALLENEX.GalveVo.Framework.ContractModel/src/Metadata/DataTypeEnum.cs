using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
  public enum DataTypeEnum
  {
    /// <summary>
    /// Starts at 1; Decimal was given 7 distinct from Number 2.
    /// </summary>
    Text = 1,
    Number = 2,
    Date = 3,
    Boolean = 4,
    Stream = 5,
    Entity = 6,
    Decimal = 7,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    GRADE = 8,
    RATING = 9
  }
}
