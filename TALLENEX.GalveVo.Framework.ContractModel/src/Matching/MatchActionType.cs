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
    /// The matching review's name for Make (its action 1: the row joins the buckets of the row the user chose).
    /// </summary>
    Manual = Make
  }
}
