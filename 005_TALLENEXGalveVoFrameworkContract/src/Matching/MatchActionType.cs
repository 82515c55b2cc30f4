namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
  public enum MatchActionType
  {
    /// <summary>
    /// Starts at 1; zero names no action.
    /// </summary>
    Make = 1,
    Break = 2,
    Confirm = 3,
		Disregard = 4,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    Manual = 5
  }
}
