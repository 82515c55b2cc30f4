/*
 * Plain class holding the list of State records returned for the requested contexts.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;

    public class  GetStatesForContextsResponse
    {
        public List<State> States { get; set; }
    }
}
