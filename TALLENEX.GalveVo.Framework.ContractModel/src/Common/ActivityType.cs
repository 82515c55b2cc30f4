namespace TALLENEX.GalveVo.Framework.ContractModel.Common
{
  public enum ActivityType
  {
    None,
		Import,
		Mapping,
		Matching,
    /// <summary>
    /// Values are fixed by explicit numbers: None 0, Import 1, Mapping 2, Matching 3, Composition
    /// 5, Distribution 6, Tagging 8, LdmTagging 9. Stored or sent numbers depend on them, so don't
    /// reorder.
    /// </summary>
    Composition = 5,
    Distribution,
		Tagging = 8,
		LdmTagging,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    Allocation = 10,
    Exception = 11,
    Explorer = 12,
    TransactionAnalyser = 13,
    ValidationManager = 14
  }
}
