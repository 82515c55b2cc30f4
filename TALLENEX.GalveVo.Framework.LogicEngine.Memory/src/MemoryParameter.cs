/*
 * Holds one named value with a changeable ResultType tag. The As accessors cast Value directly and
 * never consult DataType, so a mismatch surfaces only as a cast exception.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class MemoryParameter
    {
        public MemoryParameter(string name, ResultType dataType, object value)
        {
            this.Name = name;
            this.DataType = dataType;
            this.Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }

        public ResultType DataType { get; set; }

        public string AsString()
        {
            return (string) this.Value;
        }

        public decimal AsNumber()
        {
            // Unboxing needs an exact boxed decimal: a boxed int or double throws
            // InvalidCastException, and a null Value throws NullReferenceException.
            return (decimal) this.Value;
        }

        public DateTime AsDateTime()
        {
            return (DateTime) this.Value;
        }

        public bool AsLogical()
        {
            return (bool) this.Value;
        }

        /// <summary>
        /// Return the MemoryParameter values
        /// as a list. In the context of quotation
        /// matrix return.
        /// </summary>
        public List<object> AsList()
        {
            // Only a List<object> passes; a list with any other element type throws, while null
            // returns null.
            return (List<object>) this.Value;
        }
    }
}
