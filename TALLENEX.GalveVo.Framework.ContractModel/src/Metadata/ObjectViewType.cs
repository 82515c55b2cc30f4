using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
  public enum ObjectViewType
  {
    /// <summary>
    /// Zero is None, so an unset value reads as no view.
    /// </summary>
    None = 0,
    Attribute = 1,
    AttributeGroup = 2,
    Entity = 3,
    Schema = 4,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    Column = 5
  }
}
