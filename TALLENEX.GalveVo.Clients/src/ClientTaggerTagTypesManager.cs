/*
 * Forwards tag-type, tag look-up and tag operations to the service proxy that BaseClient supplies
 * as Proxy. Every method takes the same path: it creates an empty response, opens an
 * OperationContextScope on the proxy's channel, makes one proxy call and returns that call's
 * result. Failures inside the try block go to one of three base-class handlers by exception
 * category. When a handler returns normally, the caller gets the empty response created at the
 * start. The methods share only Proxy, and none of them must be called before another.
 */
using System;
using System.ServiceModel;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;

namespace TALLENEX.GalveVo.Clients
{
    /// <summary>
    /// Implements ITaggerTagTypesManager itself, so callers can use this wrapper wherever the
    /// service contract is expected, and every contract method has a matching wrapper here.
    /// </summary>
    public class ClientTaggerTagTypesManager : BaseClient<ITaggerTagTypesManager>, ITaggerTagTypesManager
    {
        public GetAllTagTypesResponse GetAllTagTypes(GetAllTagTypesRequest request)
        {
            // This default is what gets returned if the proxy call throws and the handler does not
            // rethrow, so callers cannot tell a failed call from an empty reply by a null check.
            var response = new GetAllTagTypesResponse();
            try
            {
                // The cast runs inside the try, so a Proxy that is not an IContextChannel raises
                // an InvalidCastException that the general catch handles. The scope sets
                // OperationContext.Current for this channel only until the using block ends, which
                // restores the previous context.
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    // The response is overwritten only when the call completes. An exception
                    // leaves the default from above in place.
                    response = Proxy.GetAllTagTypes(request);
                }
            }
            catch (CommunicationException ex)
            {
                // CommunicationException and TimeoutException are separate types, so each reaches
                // its own handler. The general Exception catch must stay last, or the compiler
                // rejects the specific catches after it.
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            // This is either the service's reply or, after a handled exception, the default
            // instance.
            return response;
        }

        /// <summary>
        /// Same scope-and-catch pattern as GetAllTagTypes, applied to the save call.
        /// </summary>
        public SaveTagTypeResponse SaveTagType(SaveTagTypeRequest request)
        {
            var response = new SaveTagTypeResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.SaveTagType(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Single-item lookup. A failure yields a default GetTagTypeByIdResponse, not a null.
        /// </summary>
        public GetTagTypeByIdResponse GetTagTypeById(GetTagTypeByIdRequest request)
        {
            var response = new GetTagTypeByIdResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetTagTypeById(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Delete goes through the same wrapper. A handled failure returns a default
        /// DeleteTagTypeResponse, so callers must inspect its contents to learn whether the delete
        /// happened.
        /// </summary>
        public DeleteTagTypeResponse DeleteTagType(DeleteTagTypeRequest request)
        {
            var response = new DeleteTagTypeResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.DeleteTagType(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Look-up entries are saved through the same proxy as tag types, using the same error
        /// routing.
        /// </summary>
        public SaveTagLookUpResponse SaveTagLookUp(SaveTagLookUpRequest request)
        {
            var response = new SaveTagLookUpResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.SaveTagLookUp(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Removes a look-up entry, with failures handled as in the other wrappers.
        /// </summary>
        public DeleteTagLookUpResponse DeleteTagLookUp(DeleteTagLookUpRequest request)
        {
            var response = new DeleteTagLookUpResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.DeleteTagLookUp(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Tag saves follow the same pattern as tag-type saves, only with tag request and response
        /// types.
        /// </summary>
        public SaveTagResponse SaveTag(SaveTagRequest request)
        {
            var response = new SaveTagResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.SaveTag(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Deletes a tag. A handled failure returns a default DeleteTagResponse.
        /// </summary>
        public DeleteTagResponse DeleteTag(DeleteTagRequest request)
        {
            var response = new DeleteTagResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.DeleteTag(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Unlike GetAllTagTypes, this method takes no request and passes nothing to the proxy.
        /// </summary>
        public GetAllTagsResponse GetAllTags()
        {
            var response = new GetAllTagsResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetAllTags();
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return response;
        }

        /// <summary>
        /// Single tag lookup, which falls back to a default GetTagByIdResponse on a handled
        /// exception.
        /// </summary>
        public GetTagByIdResponse GetTagById(GetTagByIdRequest request)
        {
            var response = new GetTagByIdResponse();
            try
            {
                using (new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetTagById(request);
                }
            }
            catch (CommunicationException ex)
            {
                OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            // The pattern repeats once per contract operation. Changing how errors are handled
            // means editing every method, because none of them shares a helper.
            return response;
        }
    }
}
