/*
 * Client for running tagger rules on the service, by entity, by rule type or one rule at a time,
 * and for checking a where clause. Each call is forwarded to the operation of the same name on
 * BaseClient's proxy. Every method opens an OperationContextScope on the proxy's channel for the
 * length of the call and routes exceptions by type to the base class's communication, timeout and
 * general handlers. If a handler does not rethrow, the caller gets back the default response built
 * first.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientTaggerService : BaseClient<ITaggerService>, ITaggerService, IDisposable
    {
        public ExecuteRulesByEntityResponse ExecuteRulesByEntity(ExecuteRulesByEntityRequest request)
        {
            ExecuteRulesByEntityResponse response = new ExecuteRulesByEntityResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // A timeout here ends only the client's wait and does not show whether the
                    // service stopped executing the rules.
                    response = Proxy.ExecuteRulesByEntity(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                base.OnException(ex);
            }

            return response;
        }

        public ExecuteRulesByRuleTypeResponse ExecuteRulesByRuleType(ExecuteRulesByRuleTypeRequest request)
        {
            ExecuteRulesByRuleTypeResponse response = new ExecuteRulesByRuleTypeResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.ExecuteRulesByRuleType(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                base.OnException(ex);
            }

            return response;
        }

        public ValidateWhereClauseResponse ValidateWhereClause(ValidateWhereClauseRequest request)
        {
            ValidateWhereClauseResponse response = new ValidateWhereClauseResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // The where clause goes to the service unchanged, and this client does not
                    // parse or check it.
                    response = Proxy.ValidateWhereClause(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                base.OnException(ex);
            }

            return response;
        }

        public ExecuteRuleResponse ExecuteRule(ExecuteRuleRequest request)
        {
            // Stays the result if a handler returns normally, so an ExecuteRuleResponse does not
            // by itself prove that the rule ran.
            ExecuteRuleResponse response = new ExecuteRuleResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.ExecuteRule(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                // Catches what the two handlers above do not, including a failed cast of the
                // proxy, and must remain the last catch.
                base.OnException(ex);
            }

            return response;
        }

    }
}
