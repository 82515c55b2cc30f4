using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Represents all the functions and attributes used by a rule.
    /// </summary>
    public class RuleContents
    {
        /// <summary>
        /// Gets or sets The function names used by the rule.
        /// </summary>
        public List<string> FunctionNames { get; set; }

        /// <summary>
        /// Gets or sets The attribute names used by the rule.
        /// </summary>
        public List<string> AttributeNames { get; set; }
    }
}
