/*
 * Extends a memory parameter with an integer Id and with process, sub-process and machine labels;
 * the labels stay writable, while Id, like Name, is set only by a constructor.
 */
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class MemoryParameterDefinition : MemoryParameter
    {
        public MemoryParameterDefinition(int id, string name, ResultType dataType, object value, string process, string subProcess, string machine) :
            base(name, dataType, value)
        {
            this.Id = id;
            this.Process = process;
            this.SubProcess = subProcess;
            this.MachineName = machine;
        }

        /// <summary>
        /// Chains to the full constructor with Id 0, so every definition built without an id shares
        /// that value.
        /// </summary>
        public MemoryParameterDefinition(string name, ResultType dataType, object value, string process, string subProcess, string machine) :
            this(0, name, dataType, value, process, subProcess, machine)
        {
        }

        public int Id { get; private set; }

        public string Process { get; set; }

        public string SubProcess { get; set; }

        public string MachineName { get; set; }
    }
}
