namespace TALLENEX.GalveVo.Framework.ClientFactory
{
    using System;
    using System.ServiceModel;

    using TALLENEX.GalveVo.Utilities.Logging.Manager;

    /// <summary>
    /// The base client.
    /// </summary>
    /// <typeparam name="T">
    /// </typeparam>
    public class BaseClient<T> : IDisposable where T : class
    {
        /// <summary>
        /// The _channel.
        /// </summary>
        private ICommunicationObject _channel;

        /// <summary>
        /// The proxy.
        /// </summary>
        protected T Proxy;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseClient{T}"/> class.
        /// </summary>
        public BaseClient()
        {
            ChannelFactory<T> channelFactory;

            try
            {
                // Each contract type shares one cached, already opened factory; only the channel
                // created below is per instance.
                channelFactory = ChannelFactoryPool.Instance.GetChannelFactory<T>();

            }
            catch (Exception exception)
            {
                // Rethrowing with "throw exception" resets the stack trace to this line, so
                // callers lose where the lookup failed.
                throw exception;
            }

            // The channel is created but not opened here; WCF opens it implicitly on the first
            // call.
            try
            {
                this.Proxy = channelFactory.CreateChannel();
            }
            catch (ObjectDisposedException)
            {
                // Mono disposes a factory's transport when one of its channels is aborted (a timed-out
                // call's): the factory is aborted so that the pool makes it anew.
                channelFactory.Abort();
                this.Proxy = ChannelFactoryPool.Instance.GetChannelFactory<T>().CreateChannel();
            }
            // Every channel proxy from a ChannelFactory also implements ICommunicationObject, so
            // this cast holds for any contract T.
            this._channel = (ICommunicationObject)this.Proxy;
        }

        /// <summary>
        /// The on time out exception.
        /// </summary>
        /// <param name="tex">
        /// The tex.
        /// </param>
        protected virtual void OnTimeoutException(TimeoutException tex)
        {
            /* Log the exception */
            LoggingManager.LogGalveVoSystemError(tex);

            /* Abort channel */
            this._channel.Abort();

            /* Rethrow the exception */
            throw tex;
        }

        /// <summary>
        /// The on communication exception.
        /// </summary>
        /// <param name="cex">
        /// The cex.
        /// </param>
        protected virtual void OnCommunicationException(CommunicationException cex)
        {
            /* Log the error */
            LoggingManager.LogGalveVoSystemError(cex);

            /* Abort channel */
            this._channel.Abort();

            /* Rethrow the exception */
            throw cex;
        }

        /// <summary>
        /// The on exception.
        /// </summary>
        /// <param name="ex">
        /// The ex.
        /// </param>
        protected virtual void OnException(Exception ex)
        {
            /* Log the error */
            LoggingManager.LogGalveVoSystemError(ex);

            /* Abort channel */
            this._channel.Abort();

            /* Rethrow the exception */
            throw ex;
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this._channel != null)
                {
                    // Close on a faulted channel throws, so a faulted channel is aborted rather
                    // than closed.
                    if (this._channel.State != CommunicationState.Faulted)
                    {
                        this._channel.Close();
                    }
                    else
                    {
                        this._channel.Abort();
                    }
                }
            }
            catch (CommunicationException communicationException)
            {
                /* Communication exceptions happen, but should never close the app. Catch and abort. */
                this._channel.Abort();
            }
            catch (TimeoutException timeoutException)
            {
                /* Time out exception - abort channel */
                this._channel.Abort();
            }
            catch (Exception exception)
            {
                // Unexpected failures still abort the channel before propagating, so the
                // connection is not left half open.
                this._channel.Abort();
                throw;
            }
            finally
            {
                // Clearing the field makes a second Dispose call a no-op, because the null check
                // above skips all work.
                this._channel = null;
            }
        }
    }
}
