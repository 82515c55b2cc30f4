using System;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Defines a condition used to check for grouping
    /// </summary>
    [CLSCompliant(false)]
    public class Condition
    {
        /// <summary>
        /// Gets or sets the importance.
        /// </summary>
        /// <value>The importance.</value>
        public int Importance { get; set; }
        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        /// <value>The name of the attribute.</value>
        public string AttributeName { get; set; }
        /// <summary>
        /// Gets or sets the type of the comparison.
        /// </summary>
        /// <value>The type of the comparison.</value>
        public ComparisonOperatorType ComparisonType {get; set;}
        /// <summary>
        /// Gets or sets the comparison value.
        /// </summary>
        /// <value>The comparison value.</value>
        public string ComparisonValue { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is literal value.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is literal value; otherwise, <c>false</c>.
        /// </value>
        public bool IsLiteralValue { get; set; }

    }
}
