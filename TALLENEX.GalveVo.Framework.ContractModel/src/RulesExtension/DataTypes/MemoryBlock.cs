using System.Collections.Generic;
using System;
namespace TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes
{
    /// <summary>
    /// Contract representing a memory stored definition
    /// </summary>
    public class MemoryBlock
    {
        /// <summary>
        /// The name of the memory block definition
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The bulked loaded results
        /// </summary>
        public SortedList<Int64, Dictionary<string, object>> PreloadedData { get; set; }

        /// <summary>
        /// Name and values for each variable to create
        /// </summary>
        public SortedList<string, string> Data { get; set; }
    }
}
