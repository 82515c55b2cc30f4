using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Extension methods for rule entries.
    /// </summary>
    public static class RuleEntryExtensions
    {
        /// <summary>
        /// Creates a deep copy of a list of rule entry parameters.
        /// </summary>
        /// <param name="source">The parameters to copy.</param>
        /// <returns>The copied parameters.</returns>
        public static List<RuleEntry> CloneParameters(this List<RuleEntry> source)
        {
            // Recursively copies each entry and its nested parameters, so no RuleEntry or
            // parameter list is shared with the source. An empty source gives an empty list.
            List<RuleEntry> result = new List<RuleEntry>();
            foreach (RuleEntry value in source)
            {
                RuleEntry clone = new RuleEntry
                {
                    RuleId = value.RuleId,
                    ExecuteByRuleName = value.ExecuteByRuleName,
                    Text = value.Text,
                    Type = value.Type
                };
                // An entry with no parameters gets a fresh empty list; otherwise the cloned
                // children are appended to the list the new entry already holds.
                if (value.Parameters.Count == 0)
                {
                    clone.Parameters = new List<RuleEntry>();
                }
                else
                {
                    clone.Parameters.AddRange(CloneParameters(value.Parameters));
                }
                result.Add(clone);
            }
            return result;
        }
    }
}
