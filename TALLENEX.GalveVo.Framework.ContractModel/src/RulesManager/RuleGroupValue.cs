namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	/// <summary>
	/// All the different types of values which can be used to search for
	/// a rule based on a group.
	/// </summary>
	public class RuleGroupValue
	{
		public Group Group { get; set; }
		public string GroupValue { get; set; }

		/// <summary>
		/// The ID of a specific group enumerator
		/// </summary>
		public int GroupId
		{
			// Derived from the Group enum value, so GroupId changes if enum values are renumbered.
			get { return (int)this.Group; }
		}
	}
}
