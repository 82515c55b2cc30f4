namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
  public enum Group
  {
    /// <summary>
    /// Context is 1 and Keyword 2 by implicit numbering.
    /// </summary>
    None = 0,
    Context,
    Keyword,
    /// <summary>
    /// Added at the end with an explicit number; None stays 0.
    /// </summary>
    All = 3
  }
}
