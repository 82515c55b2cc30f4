/*
 * Plain class without serialization attributes: a list of context types and a flag about terminal
 * states.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;

    public class GetStatesForContextsRequest
    {
        public List<ContextType> ContextTypes { get; set; }
        public bool ExcludeTeminalStates { get; set; }
    }
}
