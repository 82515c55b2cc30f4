/*
 * Declares a property-level attribute that carries a name and an insert/update flag; it may appear
 * once per property and is inherited by overriding properties.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Common
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class DataFieldAttribute : Attribute
    {
        public DataFieldAttribute(string name, bool allowInsertUpdate)
        {
            Name = name;
            AllowInsertUpdate = allowInsertUpdate;
        }

        /// <summary>
        /// The parameterless constructor is private, so applying the attribute needs both
        /// arguments.
        /// </summary>
        private DataFieldAttribute()
        {
        }

        public string Name { get; set; }

        public bool AllowInsertUpdate { get; set; }
    }
}
