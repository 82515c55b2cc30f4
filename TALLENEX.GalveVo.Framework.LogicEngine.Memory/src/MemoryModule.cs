using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class MemoryModule
    {
        /// <summary>
        /// Keys match ignoring case, so "Rate" and "RATE" name the same element; the first spelling
        /// added stays as the stored Name.
        /// </summary>
        private readonly Dictionary<string, MemoryParameter> elements = new Dictionary<string, MemoryParameter>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// return a copy of a memory element value so that we do not accidentally update the cache while
        /// it is being accessed.
        /// </summary>
        public MemoryParameter GetElement(string name)
        {
            // Throws KeyNotFoundException for an unknown name; callers should check Contains
            // first.
            var value = this.elements[name];
            // Only the wrapper is new: a List or other reference Value is shared with the cache,
            // so changing its contents still changes the cached element.
            return new MemoryParameter(value.Name, value.DataType, value.Value);
        }

        /// <summary>
        /// Update or add a memory element with the supplied value / datatype.
        /// </summary>
        /// <param name="dataType">
        /// if the memory parameter exists and this datatype differs the parameters needs to be changed no matter what.
        /// </param>
        public void SetElement(string name, ResultType dataType, object value)
        {
            // A new name keeps the spelling given here; later updates under another casing leave
            // Name unchanged.
            if (!this.elements.ContainsKey(name))
            {
                this.elements.Add(name, new MemoryParameter(name, dataType, value));
                return;
            }
            
            var cachedVal = this.elements[name];
            // Type and value are both overwritten on the existing instance, so copies already
            // handed out by GetElement keep the old values.
            cachedVal.DataType = dataType;
            cachedVal.Value = value;
        }

        public void Clear()
        {
            this.elements.Clear();
        }

        public bool Contains(string name)
        {
            return this.elements.ContainsKey(name);
        }

        public void Remove(string name)
        {
            // Remove on an absent name is already a no-op, so this check only adds a second
            // lookup.
            if (this.elements.ContainsKey(name))
                this.elements.Remove(name);
        }
    }
}
