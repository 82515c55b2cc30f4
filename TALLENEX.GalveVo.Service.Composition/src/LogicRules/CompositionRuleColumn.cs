/*
 * Holds one composition column: its name, attribute, store, source and label strings, a
 * record-name flag, its order, and a RuleEntry of nested rule children. CompositionRule writes and
 * reads these fields in a fixed order.
 */
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Composition.LogicRules
{
	public class CompositionRuleColumn
    {
		public bool IsPartOfRecordName { get; set; }
		public string Name { get; set; }
		public string DataStore { get; set; }
		public string DataSource { get; set; }
		public string AttributeLabel { get; set; }
        public string CompositionAttributeName { get; set; }
        public int ColumnOrder { get; set; }
		public RuleEntry ColumnRuleEntry { get; set; }

		/// <summary>
		/// Text fields start empty and the rule entry starts as a new RuleEntry, so a new column
		/// can be serialized right away.
		/// </summary>
		public CompositionRuleColumn()
		{
			Name = string.Empty;
            CompositionAttributeName = string.Empty;
            DataStore = string.Empty;
			DataSource = string.Empty;
			AttributeLabel = string.Empty;
			ColumnRuleEntry = new RuleEntry();
		}
    }
}
