/*
 * A field-name-to-value dictionary for one source row, with a copying constructor and an override
 * count carried with the values.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Service.Composition
{
    public class SourceRow : Dictionary<string, string>
    {
        public SourceRow()
        {
        }

        public SourceRow(Dictionary<string, string> dictionary)
        {
            foreach (var key in dictionary.Keys)
            {
                Add(key, dictionary[key]);
            }
        }

        public int OverridesCount { get; set; }
    }
}
