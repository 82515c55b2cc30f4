using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// A single composed value: the name + final string value of one column on a record.
    /// </summary>
    public class ComposedColumn
    {
        public long? Id { get; set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
        public int Order { get; private set; }

        /// <summary>
        /// Identifies which rule version composed this column's value, or null if none.
        /// </summary>
        public int? RuleVersionId { get; private set; }

        public ComposedColumn(long? id, string name, string value, int order, int? ruleVersionId)
        {
            Id = id;
            // Null name and value become empty strings, so Name and Value are never null after
            // construction.
            Name = name ?? String.Empty;
            Value = value ?? String.Empty;
            Order = order;
            RuleVersionId = ruleVersionId;
        }
    }

    /// <summary>
    /// A single record being composed: a list of ComposedColumn values.
    /// </summary>
    public class ComposedRecord : List<ComposedColumn>
    {
        /// <summary>
        /// Wraps the values with a null Id and adds them at the end, so list position need not
        /// match Order.
        /// </summary>
        public void Add(string name, string value, int order, int? ruleVersionId)
        {
            Add(new ComposedColumn(null, name, value, order, ruleVersionId));
        }

        public ComposedColumn this[string name]
        {
            get
            {
                // Exact, case-sensitive match; with duplicate names the first added wins, and a
                // missing name yields null rather than throwing.
                return this.Where(cc => cc.Name == name).FirstOrDefault();
            }
        }
    }
}
