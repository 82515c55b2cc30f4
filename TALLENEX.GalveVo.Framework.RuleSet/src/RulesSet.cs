/*
 * Base type for a rule set, holding its name, id, scope, sequence number, source entity, optional
 * impersonated entity, enabled flag and list of rule ids. Subclasses supply the three abstract
 * operations: loading by id, saving, and adding a rule id. Every property except RulesIds carries
 * a DataField attribute naming a field and passing true.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.RuleSet
{
    public abstract class RulesSet
    {
        #region "Props"

        string _ruleset_name;
        [DataField("ruleset_name", true)]
        public string RuleSetName
        {
            get { return _ruleset_name; }
            set { _ruleset_name = value; }
        }

        long _ruleset_id;
        [DataField("ruleset_id", true)]
        public long RulesetId
        {
            get { return _ruleset_id; }
            set { _ruleset_id = value; }
        }

        /// <summary>
        /// No initializer, so RulesIds stays null until it is assigned or a subclass creates the
        /// list.
        /// </summary>
        List<Int64> _rules;
        public List<Int64> RulesIds
        {
            get { return _rules; }
            set { _rules = value; }
        }

        long _scope_id;
        [DataField("scope_id", true)]
        public long ScopeId
        {
            get { return _scope_id; }
            set { _scope_id = value; }
        }

        int _sequence;
        [DataField("sequence", true)]
        public int Sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }

        long _source_entity_id;
        [DataField("source_entity_id", true)]
        public long SourceEntityId
        {
            get { return _source_entity_id; }
            set { _source_entity_id = value; }
        }


        /// <summary>
        /// Nullable, so "no impersonated entity" stays distinct from an entity id of zero.
        /// </summary>
        Nullable<Int64> _impersonate_entity_id;
        [DataField("impersonate_entity_id", true)]
        public Nullable<Int64> ImpersonateEntityId
        {
            get { return _impersonate_entity_id; }
            set { _impersonate_entity_id = value; }
        }

        bool _enabled;
        [DataField("enabled", true)]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        #endregion

        /// <summary>
        /// Each subclass loads the rule set for Id and reports a bool result.
        /// </summary>
        public abstract bool GetRulesSet(Int64 Id);

        public abstract bool SaveRulesSet();

        public abstract void AddRuleId(Int64 ruleId);


    }
}
