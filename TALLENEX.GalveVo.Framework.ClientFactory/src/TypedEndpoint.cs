namespace TALLENEX.GalveVo.Framework.ClientFactory
{
    using System;

    /// <summary>
    /// The typed endpoint.
    /// </summary>
    internal class TypedEndpoint
    {
        /// <summary>
        /// The endpoint.
        /// </summary>
        private EndpointChannelFactory endpoint;

        /// <summary>
        /// The endpoint type.
        /// </summary>
        private Type endpointType;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypedEndpoint"/> class.
        /// </summary>
        /// <param name="endpointType">
        /// The endpoint type.
        /// </param>
        public TypedEndpoint(Type endpointType)
        {
            // The type is set only here, through the private setter, so it stays the same for the
            // lifetime of the instance.
            this.EndpointType = endpointType;
        }

        /// <summary>
        /// Gets or sets the endpoint.
        /// </summary>
        public EndpointChannelFactory Endpoint
        {
            get
            {
                return this.endpoint;
            }

            // The endpoint is assigned after construction, once its factory has been built and
            // opened.
            set
            {
                this.endpoint = value;
            }
        }

        /// <summary>
        /// Gets or sets the endpoint type.
        /// </summary>
        public Type EndpointType
        {
            get
            {
                return this.endpointType;
            }

            private set
            {
                this.endpointType = value;
            }
        }
    }
}
