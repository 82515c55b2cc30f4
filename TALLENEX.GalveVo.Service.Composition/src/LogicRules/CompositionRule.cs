/*
 * Wraps a LogicRule and stores every composition field as an ordered list of text RuleChild
 * entries in the rule's RulesInSet. Serialize writes that list and Deserialize reads it back in
 * the same order through one shared RuleDeserializingPackage cursor, so the two must stay in step.
 * The order is: the core fields, then a column count and the columns, then a data-source count and
 * the names, then an entity count and the ids, then the focus attribute group and the two
 * matching-quality values. AsLogicRule refreshes the internal keywords and rebuilds the list
 * before it returns the base rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System.Configuration;

namespace TALLENEX.GalveVo.Service.Composition.LogicRules
{
	public class CompositionRule
	{
		private const string PROCESS = "Delivery";
		private const string SUB_PROCESS = "Composition";

		private const string COMPOSITION_KEYWORD = "COMPOSITION";
		private const string COMPOSITION_NAME_KEYWORD = "COMPOSITION={0}";

        private const string OtherSourcesMatchingQualityConfigKey = @"OtherSourcesMatchingQuality";
        private const string DefaultSourceMatchingQualityConfigKey = @"DefaultSourceMatchingQuality";

        #region Public Properties
        /// <summary>
        /// AlternateId and MasterRuleId both return the base rule's RuleId.
        /// </summary>
        public int AlternateId { get { return BaseRule.RuleId; } }

		public int MasterRuleId { get { return BaseRule.RuleId; } }

		public string RuleName { get { return BaseRule.Name; } }

		public string CompositionName { get; set; }

		/// <summary>
		/// Only the first entry of Scopes is exposed, and reading gives 0 when Scopes is empty.
		/// Setting clears every scope first and adds nothing for 0, so assigning 0 leaves Scopes
		/// empty.
		/// </summary>
		public long Scope
		{
			get { return Scopes.Count < 1 ? 0 : Scopes[0]; }
			set
			{
				Scopes.Clear();
				if (value == 0) return;
				Scopes.Add(value);
			}
		}

		/// <summary>
		/// Scopes and Keywords return the base rule's own lists, so any change made through them
		/// changes BaseRule.
		/// </summary>
		public List<long> Scopes { get { return BaseRule.Scopes; } }
		public List<string> Keywords { get { return BaseRule.Keywords; } }

		public string Notes { get { return BaseRule.Note; } set { BaseRule.Note = value; } }
		public int Focus { get; set; }
		public int FocusAttributeGroup { get; set; }
		public string Export { get; set; }
		public string Store { get; set; }
		public string Groups { get; set; }
		public string CreatedBy { get; set; }
		public DateTime CreatedDate { get; set; }


		public List<string> DataSources { get; set; }
        public List<long> Entities { get; set; }
        public int DefaultSourceMatchingQuality { get; set; }
		public int OtherSourcesMatchingQuality { get; set; }

		public List<CompositionRuleColumn> Columns { get; set; }
		#endregion

		/// <summary>
		/// Cursor over the base rule's children, created by Deserialize and advanced by every
		/// GetNextChild helper and by each column's RuleEntry.
		/// </summary>
		private RuleDeserializingPackage _DeSerializationPackage;
		public int RuleVersionId
		{
			get { return BaseRule.RuleVersionId; }
        }

		public LogicRule BaseRule
		{
			get;
			private set;
		}

        private CompositionRule()
        {
            CompositionName = string.Empty;
            Export = string.Empty;
            Store = string.Empty;
            Groups = string.Empty;
            CreatedBy = string.Empty;
            CreatedDate = DateTime.Now;
            // Convert.ToInt32 turns a missing setting (null) into 0 and throws FormatException for
            // non-numeric text.
            DefaultSourceMatchingQuality = Convert.ToInt32(ConfigurationManager.AppSettings[DefaultSourceMatchingQualityConfigKey]);
            OtherSourcesMatchingQuality = Convert.ToInt32(ConfigurationManager.AppSettings[OtherSourcesMatchingQualityConfigKey]);
        }

        public CompositionRule(LogicRule rule):this()
        {
			// BaseRule is assigned before reading, so it stays available even if Deserialize
			// throws.
			try
			{
				BaseRule = rule;
				Deserialize();
			}
			catch
			{
                // Any deserialization error is swallowed. Fields read before the failure keep
                // their read values, the rest keep the constructor defaults, and the name becomes
                // this marker.
                CompositionName = "<unreadable>";
            }
		}

        /// <summary>
        /// Typically used when importing a rule.
        /// </summary>
        public CompositionRule(LogicRule rule, bool createForImport)
            : this()
        {
            BaseRule = rule;
            // Unlike the one-argument constructor, a deserialization failure here reaches the
            // caller.
            if (createForImport == false)
            {
                Deserialize();
            }
            else
            {
                // Empty lists are needed because Serialize reads Columns.Count, DataSources.Count
                // and Entities.Count.
                Columns = new List<CompositionRuleColumn>();
                DataSources = new List<string>();
                Entities = new List<long>();
            }
        }

        public CompositionRule(string name)
            : this()
        {
			BaseRule = new LogicRule(name, ResultType.Number, RuleType.CompositionRule, PROCESS);
			BaseRule.SubProcess = SUB_PROCESS;
			Columns = new List<CompositionRuleColumn>();
            DataSources = new List<string>();
            Entities = new List<long>();
			CompositionName = name;
            DefaultSourceMatchingQuality = Convert.ToInt32(ConfigurationManager.AppSettings[DefaultSourceMatchingQualityConfigKey]);
            OtherSourcesMatchingQuality = Convert.ToInt32(ConfigurationManager.AppSettings[OtherSourcesMatchingQualityConfigKey]);
        }

        public LogicRule AsLogicRule()
        {
			// The keywords and the children are rebuilt from the current properties on every call,
			// so the returned rule reflects all edits.
			SetInternalKeywords();
			Serialize();
			return BaseRule;
        }

		public void SetInternalKeywords()
		{
			// Add keywords
			BaseRule.InternalKeywords.Clear();
			BaseRule.InternalKeywords.Add(COMPOSITION_KEYWORD);
			// The name keyword is formatted from CompositionName; for example, "Sales" gives
			// "COMPOSITION=Sales".
			BaseRule.InternalKeywords.Add(string.Format(COMPOSITION_NAME_KEYWORD, CompositionName));
		}

		#region Deserialize
		private void Deserialize()
		{
			
			// A new cursor starts reading from the first child of the base rule.
			_DeSerializationPackage = new RuleDeserializingPackage(BaseRule);
			DeserializeCore();
			DeserializeColumns();
			DeserializeDataSources();
			DeserializeEntities();
			// These last two steps read only if children remain. A rule stored without them keeps
			// FocusAttributeGroup 0 and the matching qualities taken from app settings.
			DeserializeFocusAttributeGroup();
			DeserializeMatchingQuality();
        }

        private void DeserializeMatchingQuality()
        {
            if (_DeSerializationPackage.MoveNextRuleChild())
            {
                DefaultSourceMatchingQuality = Convert.ToInt32(_DeSerializationPackage.GetCurrentRuleChild().Text);
            }
            // If only one trailing child exists, it sets DefaultSourceMatchingQuality and
            // OtherSourcesMatchingQuality keeps its configured value.
            if (_DeSerializationPackage.MoveNextRuleChild())
            {
                OtherSourcesMatchingQuality = Convert.ToInt32(_DeSerializationPackage.GetCurrentRuleChild().Text);
            }
        }

        private void DeserializeCore()
		{
			// Children are read by position, so this order must match SerializeCore exactly.
			CompositionName = GetNextChildString();
			Scope = GetNextChildLong();
			Focus = GetNextChildInt();
			Export = GetNextChildString();
			Store = GetNextChildString();
			Groups = GetNextChildString();
			CreatedBy = GetNextChildString();
			CreatedDate = GetNextChildDateTime();
		}

		private void DeserializeFocusAttributeGroup()
		{
			if (_DeSerializationPackage.MoveNextRuleChild())
			{
				FocusAttributeGroup = Convert.ToInt32(_DeSerializationPackage.GetCurrentRuleChild().Text);
			}
		}

		private void DeserializeColumns()
		{
			Columns = new List<CompositionRuleColumn>();
			// The count prefix gives the number of column blocks. Each block is seven scalar
			// fields followed by the column's nested rule children.
			var count = GetNextChildInt();
			for (var i = 0; i < count; ++i)
			{
				Columns.Add(DeserializeColumn());
			}
		}

		private void DeserializeDataSources()
		{
			DataSources = new List<string>();
			// With a count of 0 no names are read and the list stays empty.
			var count = _DeSerializationPackage.GetNextChildInt();
			for (var i = 0; i < count; ++i)
			{
				DataSources.Add(GetNextChildString());
			}
		}

        private void DeserializeEntities()
        {
            Entities = new List<long>();
            var count = _DeSerializationPackage.GetNextChildInt();
            for (var i = 0; i < count; ++i)
            {
                Entities.Add(GetNextChildLong());
            }
        }

		private CompositionRuleColumn DeserializeColumn()
		{
			CompositionRuleColumn column = new CompositionRuleColumn();
			column.IsPartOfRecordName = GetNextChildBool();
			column.Name = GetNextChildString();
            column.CompositionAttributeName = GetNextChildString();
            column.DataStore = GetNextChildString();
            column.DataSource = GetNextChildString();
            column.AttributeLabel = GetNextChildString();
            column.ColumnOrder = GetNextChildInt();
			
			// The nested children are written without a count of their own. RuleEntry must
			// therefore take exactly what SerializeColumn wrote from GetRulesInSet, or every later
			// read is shifted.
			column.ColumnRuleEntry = new RuleEntry(_DeSerializationPackage);

			return column;
		}
		#endregion

		#region Serialize
		private void Serialize()
		{
			// Clearing first makes each call rewrite the whole list instead of appending a second
			// copy.
			BaseRule.RulesInSet.Clear();
			SerializeCore();
			SerializeColumns();
			SerializeDataSources();
			SerializeEntities();
			SerializeFocusAttributeGroup();
            // The matching qualities are written last, which matches the optional trailing reads
            // in DeserializeMatchingQuality.
            SerializeMatchingQuality();
        }

        private void SerializeMatchingQuality()
        {
            AddSerialEntry(DefaultSourceMatchingQuality);
            AddSerialEntry(OtherSourcesMatchingQuality);
        }

        private void SerializeCore()
		{
			AddSerialEntry(CompositionName);
			AddSerialEntry(Scope);
			AddSerialEntry(Focus);
			AddSerialEntry(Export);
			AddSerialEntry(Store);
			AddSerialEntry(Groups);
			AddSerialEntry(CreatedBy);
			AddSerialEntry(CreatedDate);
		}

		private void SerializeFocusAttributeGroup()
		{
			AddSerialEntry(FocusAttributeGroup);
		}

		private void SerializeColumns()
		{
			// The count goes before the items so DeserializeColumns knows how many blocks to read.
			AddSerialEntry(Columns.Count);
			foreach (var column in Columns) SerializeColumn(column);
		}

		private void SerializeDataSources()
		{
			AddSerialEntry(DataSources.Count);
			foreach (var dataSource in DataSources) AddSerialEntry(dataSource);
		}

        private void SerializeEntities()
        {
            AddSerialEntry(Entities.Count);
            foreach (var entity in Entities) AddSerialEntry(entity);
        }

		private void SerializeColumn(CompositionRuleColumn column)
		{
			AddSerialEntry(column.IsPartOfRecordName);
			AddSerialEntry(column.Name);
            AddSerialEntry(column.CompositionAttributeName);
            AddSerialEntry(column.DataStore);
            AddSerialEntry(column.DataSource);
            AddSerialEntry(column.AttributeLabel);
            AddSerialEntry(column.ColumnOrder);
			
			// The column's rule children are appended as they are, with no count before them.
			foreach (RuleChild child in column.ColumnRuleEntry.GetRulesInSet())
			{
				AddSerialEntry(child);
			}
		}

		private void AddSerialEntry(string entry)
		{
			BaseRule.RulesInSet.Add(new RuleChild(entry));
		}

		private void AddSerialEntry(int entry)
		{
			BaseRule.RulesInSet.Add(new RuleChild(entry.ToString()));
		}

		private void AddSerialEntry(long entry)
		{
			BaseRule.RulesInSet.Add(new RuleChild(entry.ToString()));
		}

		private void AddSerialEntry(DateTime entry)
		{
			// The date is stored as its Ticks number in decimal. Its DateTimeKind is not kept.
			BaseRule.RulesInSet.Add(new RuleChild(string.Format("{0}", entry.Ticks)));
		}

		private void AddSerialEntry(bool entry)
		{
			// A bool is stored as "1" for true and "0" for false.
			AddSerialEntry(BoolToInt(entry));
		}

		private void AddSerialEntry(RuleChild entry)
		{
			BaseRule.RulesInSet.Add(entry);
		}
		#endregion

		#region Deserialization Helper Methods
		/// <summary>
		/// Each helper reads one child from the shared cursor and moves it forward by one.
		/// </summary>
		private string GetNextChildString()
		{
			return _DeSerializationPackage.GetNextChildString();
		}

		private int GetNextChildInt()
		{
			return _DeSerializationPackage.GetNextChildInt();
		}

        private long GetNextChildLong()
        {
            return _DeSerializationPackage.GetNextChildLong();
        }

		private DateTime GetNextChildDateTime()
		{
			return _DeSerializationPackage.GetNextChildDateTime();
        }

        private bool GetNextChildBool()
        {
            return _DeSerializationPackage.GetNextChildBool();
        }
        #endregion

        #region Coercions
        private int BoolToInt(bool b)
		{
			return b ? 1 : 0;
		}

		private bool StringIntToBool(string i)
		{
			// After trimming, only "1" counts as true. "0", "true" or any other text gives false.
			return i.Trim() == @"1";
        }
        #endregion
    }
}
