using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// A class to help rule entry parts to be serialized.
    /// </summary>
    public static class RuleSerializationHelper
    {
        /// <summary>
        /// Gets a set of items from the specified list. This list is in the order
        /// that it will be added to the rule. It therefore starts with 1 entry that
        /// contains the number of entries in set.
        /// </summary>
        /// <param name="list">The list of items to be considered as in the set. (maybe be null)</param>
        /// <returns>list of items in the correct order.</returns>
        public static List<IRuleChild> GetRulesInSet(List<long> list)
        {
            var res = new List<IRuleChild>();
            // A null list gives an empty set and no count entry.
            if (list == null)
            {
                return res;
            }
            // The first child holds the count, so [5, 7] becomes "2", "5", "7", all constants; an
            // empty list gives just "0".
            res.Add(new RuleChild(list.Count.ToString(), ParameterType.Static));
            foreach (var item in list)
            {
                res.Add(new RuleChild(item.ToString(), ParameterType.Static));
            }
            return res;
        }
    }
}
