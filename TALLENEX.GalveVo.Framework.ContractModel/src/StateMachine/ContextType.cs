namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
	/// <summary>
	/// The type of the object the statemachine will be acting on.
	/// </summary>
  public enum ContextType
  {
    /// <summary>
    /// Starts at 1, so 0 is no context.
    /// </summary>
    CompositionExceptionRaised = 1,
    CompositionOverrideCreated = 2,
    Matching = 3,
    MappingExceptionRaised = 4,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    States = 5,
    FinalForProceess = 6,
    Releasing = 7
  }
}
