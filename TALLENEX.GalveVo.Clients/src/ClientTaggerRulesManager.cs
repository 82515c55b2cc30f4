/*
 * Client for managing tagger rules. It lists all rules or those for one rule type or entity, gets,
 * saves and deletes rules, and lists tags by entity or those not in use. Each method forwards its
 * request to the operation of the same name on BaseClient's proxy, inside an OperationContextScope
 * on the proxy's channel that is restored on dispose. Communication, timeout and other exceptions
 * go to three base-class handlers in that order, and a default response is returned if the handler
 * does not rethrow.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientTaggerRulesManager : BaseClient<ITaggerRulesManager>, ITaggerRulesManager
    {
        /// <summary>
        /// The only method here without a request: the proxy call takes no arguments, so there is
        /// nothing to pass through.
        /// </summary>
        public GetAllRulesResponse GetAllRules()
        {
            // Returned when a base handler returns normally, so callers cannot use this method's
            // result alone to tell a failed listing from a real reply.
            GetAllRulesResponse response = new GetAllRulesResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetAllRules();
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

        public GetRulesByRuleTypeResponse GetRulesByRuleType(GetRulesByRuleTypeRequest request)
        {
            GetRulesByRuleTypeResponse response = new GetRulesByRuleTypeResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Passes the request through unchanged, with no check of the rule type on the
                    // client side.
                    response = Proxy.GetRulesByRuleType(request);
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

        public SaveRuleResponse SaveRule(SaveRuleRequest request)
        {
            SaveRuleResponse response = new SaveRuleResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Saving changes state on the service. A timeout here does not show whether
                    // the service stored the rule, so retrying after a timeout can repeat a save
                    // that already took effect.
                    response = Proxy.SaveRule(request);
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

        public GetRuleByIdResponse GetRuleById(GetRuleByIdRequest request)
        {
            GetRuleByIdResponse response = new GetRuleByIdResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // If the proxy returns null, that null replaces the default response and goes
                    // back to the caller.
                    response = Proxy.GetRuleById(request);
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

        public DeleteRuleResponse DeleteRule(DeleteRuleRequest request)
        {
            DeleteRuleResponse response = new DeleteRuleResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // As with SaveRule, a timeout leaves it unknown whether the service deleted
                    // the rule. The handler, not this method, decides whether the caller sees an
                    // exception.
                    response = Proxy.DeleteRule(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                // Separate from the communication catch because TimeoutException does not derive
                // from CommunicationException.
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                // Last, as C# requires, because a catch placed after one for its base type is a
                // compile error.
                base.OnException(ex);
            }

            return response;
        }

        public GetRulesByEntityNameResponse GetRulesByEntityName(GetRulesByEntityNameRequest request)
        {
            GetRulesByEntityNameResponse response = new GetRulesByEntityNameResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetRulesByEntityName(request);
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

        public GetAllTagsByEntityResponse GetAllTagsByEntity(GetAllTagsByEntityRequest request)
        {
            GetAllTagsByEntityResponse response = new GetAllTagsByEntityResponse();
            try
            {
                // The scope is disposed as an exception leaves the using block, before the catch
                // bodies run, so handlers see the prior operation context.
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetAllTagsByEntity(request);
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

        public ListNotUsedTagsResponse ListNotUsedTags(ListNotUsedTagsRequest request)
        {
            ListNotUsedTagsResponse response = new ListNotUsedTagsResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Follows the same pattern as the other methods; only the proxy operation and
                    // the response type change.
                    response = Proxy.ListNotUsedTags(request);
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
                // Also receives an InvalidCastException from the cast above, because the cast
                // happens inside the try.
                base.OnException(ex);
            }

            return response;
        }
    }
}
