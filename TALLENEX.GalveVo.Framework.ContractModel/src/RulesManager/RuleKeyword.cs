/*
 * Pairs a keyword with a flag saying whether the current rule uses it.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class RuleKeyword
	{
        public string Keyword { get; set; }
        public bool UsedInCurrentRule { get; set; }
	}
}
