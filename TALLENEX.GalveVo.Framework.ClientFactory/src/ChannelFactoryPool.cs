namespace TALLENEX.GalveVo.Framework.ClientFactory
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Configuration;
    using System.Threading;

    /// <summary>
    /// The channel factory pool.
    /// </summary>
    public class ChannelFactoryPool
    {
        /// <summary>
        /// The _reader writer lock.
        /// </summary>
        private readonly ReaderWriterLock _readerWriterLock = new ReaderWriterLock();

        /// <summary>
        /// The _typed endpoints.
        /// </summary>
        private readonly Dictionary<Type, TypedEndpoint> _typedEndpoints;

        /// <summary>
        /// The _client section.
        /// </summary>
        private static readonly ClientSection _clientSection =
            (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");

        /// <summary>
        /// The instance.
        /// </summary>
        private static volatile ChannelFactoryPool _instance;

        /// <summary>
        /// The _singleton sync root.
        /// </summary>
        private static readonly object _singletonSyncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelFactoryPool"/> class from being created. 
        /// </summary>
        private ChannelFactoryPool()
        {
            // The dictionary capacity is sized to the number of configured client endpoints, since
            // at most one factory per contract is cached.
            this._typedEndpoints = new Dictionary<Type, TypedEndpoint>(_clientSection.Endpoints.Count);
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static ChannelFactoryPool Instance
        {
            get
            {
                // Double-checked locking: the volatile field lets the lock-free first check see a
                // fully constructed instance.
                if (_instance == null)
                {
                    /* Only one thread is allowed to enter this block at any given time */
                    lock (_singletonSyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ChannelFactoryPool();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// The get channel factory.
        /// </summary>
        /// <typeparam name="T">
        /// Type of requested contract (interface).
        /// </typeparam>
        /// <returns>
        /// requested channel factory
        /// </returns>
        public ChannelFactory<T> GetChannelFactory<T>()
        {
            ChannelFactory<T> channelFactory;

            // Fast path under a shared reader lock; only a miss falls through to the upgrade path.
            if (!this.TryGetChannelFactory(out channelFactory))
            {
                channelFactory = this.CreateAndCache<T>();
            }

            return channelFactory;
        }

        /// <summary>
        /// The try get channel factory.
        /// </summary>
        /// <param name="channelFactory">
        /// The channel factory.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The try get channel factory.
        /// </returns>
        private bool TryGetChannelFactory<T>(out ChannelFactory<T> channelFactory)
        {
            // The reader lock waits at most 1000 ms and throws ApplicationException on timeout, so
            // heavy contention surfaces as an error here.
            this._readerWriterLock.AcquireReaderLock(1000);
            try
            {
                TypedEndpoint typedEndpoint;

                if (this._typedEndpoints.TryGetValue(typeof(T), out typedEndpoint))
                {
                    var endpoint = typedEndpoint.Endpoint;
                    // The "as" cast yields null rather than throwing if the cached factory is not
                    // a ChannelFactory<T>. A factory no longer open is not handed out: it is made anew.
                    channelFactory = endpoint.ChannelFactory as ChannelFactory<T>;
                    return endpoint.ChannelFactory.State == CommunicationState.Opened;
                }

                channelFactory = null;
                return false;

            }
            finally
            {
                this._readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The create and cache.
        /// </summary>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The create and cache.
        /// </returns>
        private ChannelFactory<T> CreateAndCache<T>()
        {
            this._readerWriterLock.AcquireReaderLock(1000);

            try
            {
                TypedEndpoint typedEndpoint;
                // Re-check after acquiring the lock: another thread may have cached this type
                // between TryGetChannelFactory and this call.
                if (this._typedEndpoints.TryGetValue(typeof(T), out typedEndpoint)
                    && typedEndpoint.Endpoint.ChannelFactory.State == CommunicationState.Opened)
                {
                    var endpoint = typedEndpoint.Endpoint;
                    return endpoint.ChannelFactory as ChannelFactory<T>;
                }

                // Upgrading can briefly release the reader lock, so another writer may add the
                // same type first; the assignment below then replaces it, as it replaces a factory
                // no longer open.
                this._readerWriterLock.UpgradeToWriterLock(1000);

                try
                {
                    // The factory is built and opened while the writer lock is held, so all
                    // readers of every contract wait for configuration parsing and Open.
                    typedEndpoint = this.GetTypedEndpoint<T>();

                    this._typedEndpoints[typeof(T)] = typedEndpoint;

                    var endpoint = typedEndpoint.Endpoint;

                    return endpoint.ChannelFactory as ChannelFactory<T>;
                }
                finally
                {
                    // ReleaseWriterLock returns the thread to its reader lock, which the outer
                    // finally then releases.
                    this._readerWriterLock.ReleaseWriterLock();
                }

            }
            finally
            {
                this._readerWriterLock.ReleaseLock();
            }
        }

        /// <summary>
        /// The get channel factory from configuration.
        /// </summary>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The channel factory from configuration.
        /// </returns>
        private TypedEndpoint GetTypedEndpoint<T>()
        {
            var typedEndpoint = new TypedEndpoint(typeof(T));

            // Returns null when no endpoint in the config names this contract, which makes the
            // next line throw NullReferenceException.
            var channelEndpointElement = EndpointConfiguration.GetEndpointConfigElement(typeof(T));

            var binding =
                EndpointConfiguration.GetBinding(channelEndpointElement.Binding, channelEndpointElement.BindingConfiguration);

            var endpoint =
                new EndpointChannelFactory
                    {
                        EndpointAddress =
                            new EndpointAddress(channelEndpointElement.Address)
                    };

            endpoint.ChannelFactory =
                new ChannelFactory<T>(binding, endpoint.EndpointAddress);

            // Opening once here lets every BaseClient create channels from an already opened
            // factory.
            endpoint.ChannelFactory.Open();

            typedEndpoint.Endpoint = endpoint;

            return typedEndpoint;
        }
    }
}
