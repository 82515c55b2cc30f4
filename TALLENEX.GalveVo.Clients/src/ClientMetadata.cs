/*
 * Client for the metadata service: each of its eight methods passes a request unchanged to the
 * operation of the same name on BaseClient's proxy and returns the result. Every call is wrapped
 * in an OperationContextScope on the proxy's channel, which gives the call its own operation
 * context and restores the previous one on dispose. Every exception is sorted by type into the
 * base class's communication, timeout or general handler. The default response created at the
 * start of each method is what returns when a handler does not rethrow. The methods hold no state
 * besides the inherited proxy.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientMetadata : BaseClient<IMetadata>, IMetadata
    {
        /// <summary>
        /// Shares its request and response types with ValidateDestinationAttributeLabel, so the
        /// compiler cannot detect the two proxy calls being swapped. The name of the proxy
        /// operation is the only thing that tells them apart.
        /// </summary>
        public ValidateAttributeLabelResponse ValidateSourceAttributeLabel(ValidateAttributeLabelRequest request)
        {
            ValidateAttributeLabelResponse response = new ValidateAttributeLabelResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // The request goes through as is, and this client does no checking of its own,
                    // so an invalid label is reported only through what the service returns.
                    response = Proxy.ValidateSourceAttributeLabel(request);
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

        public ValidateAttributeLabelResponse ValidateDestinationAttributeLabel(ValidateAttributeLabelRequest request)
        {
            ValidateAttributeLabelResponse response = new ValidateAttributeLabelResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.ValidateDestinationAttributeLabel(request);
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

        public GetLDMEntityTreeviewResponse GetLDMEntityTreeview(GetLDMEntityTreeviewRequest request)
        {
            GetLDMEntityTreeviewResponse response = new GetLDMEntityTreeviewResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Whatever the proxy returns, including null, replaces the default response
                    // created above.
                    response = Proxy.GetLDMEntityTreeview(request);
                }
            }
            catch (CommunicationException ex)
            {
                // Channel-level failures reach this handler, including service faults, which WCF
                // raises as FaultException, a subtype of CommunicationException.
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own catch to reach the timeout handler rather than the general one.
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                // This catch must stay last, because C# rejects a catch clause placed after one
                // for its base type, so the general handler cannot move above the two specific
                // ones.
                base.OnException(ex);
            }
            return response;
        }

        public GetSourceEntityTreeviewResponse GetSourceEntityTreeview(GetSourceEntityTreeviewRequest request)
        {
            GetSourceEntityTreeviewResponse response = new GetSourceEntityTreeviewResponse();
            try
            {
                // The scope's Dispose runs as the exception leaves the using block, before any
                // catch body, so the handlers run with the previous operation context already
                // restored.
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetSourceEntityTreeview(request);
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

        public GetSourceAttributeListResponse GetSourceAttributeList(GetSourceAttributeListRequest request)
        {
            GetSourceAttributeListResponse response = new GetSourceAttributeListResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetSourceAttributeList(request);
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

        /// <summary>
        /// Unlike the label checks, the source and destination lists use distinct request and
        /// response types, so mixing them up is a compile error.
        /// </summary>
        public GetDestinationAttributeListResponse GetDestinationAttributeList(GetDestinationAttributeListRequest request)
        {
            GetDestinationAttributeListResponse response = new GetDestinationAttributeListResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetDestinationAttributeList(request);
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

        public GetEntitiesByTagRuleTypeResponse GetEntitiesByTagRuleType(GetEntitiesByTagRuleTypeRequest request)
        {
            GetEntitiesByTagRuleTypeResponse response = new GetEntitiesByTagRuleTypeResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // The client adds nothing to the request, so the rule type it carries is
                    // whatever the caller set.
                    response = Proxy.GetEntitiesByTagRuleType(request);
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

        public GetBranchResponse GetBranch(GetBranchRequest request)
        {
            // If a handler returns normally, this default GetBranchResponse is returned, so
            // callers cannot tell it from a successful reply by its type alone.
            GetBranchResponse response = new GetBranchResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetBranch(request);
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
    }
}
