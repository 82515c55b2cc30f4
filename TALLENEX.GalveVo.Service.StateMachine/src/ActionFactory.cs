/*
 * Hands out one IActionable per context id. The first request builds a client from ClientFactory
 * keyed by the id's decimal string, and every later request for that id returns the same cached
 * instance.
 */
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using System;
using System.Collections.Generic;
namespace TALLENEX.GalveVo.Service.StateMachine
{
    public class ActionFactory : IActionableFactory
    {
        #region Private Fields
        private ClientFactory<IActionable> _container = new ClientFactory<IActionable>();
        private Dictionary<Int64, IActionable> _cache = new Dictionary<Int64, IActionable>();
        #endregion

        #region Public Members
        public IActionable GetInstance(Int64 contextId)
        {
            if (_cache.ContainsKey(contextId))
            {
                return _cache[contextId];
            }

            // For example, context 42 asks the container for the key "42", and the client it
            // returns is stored under 42.
            var client = _container.GetClient(contextId.ToString());
            _cache.Add(contextId, client);
            return client;
        }
        #endregion
    }
}
