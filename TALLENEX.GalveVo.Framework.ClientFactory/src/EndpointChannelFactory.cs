namespace TALLENEX.GalveVo.Framework.ClientFactory
{
    using System.ServiceModel;

    /// <summary>
    /// The endpoint channel factory.
    /// </summary>
    public class EndpointChannelFactory
    {
        /// <summary>
        /// The endpoint address.
        /// </summary>
        private EndpointAddress endpointAddress;

        /// <summary>
        /// The channel factory.
        /// </summary>
        private System.ServiceModel.ChannelFactory channelFactory;

        /// <summary>
        /// Gets or sets the endpoint address.
        /// </summary>
        public EndpointAddress EndpointAddress
        {
            // This is a plain holder; ChannelFactoryPool assigns both properties once, when it
            // first builds a contract's endpoint.
            get
            {
                return this.endpointAddress;
            }

            set
            {
                this.endpointAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the channel factory.
        /// </summary>
        public System.ServiceModel.ChannelFactory ChannelFactory
        {
            // The factory is stored non-generically; callers cast it back to ChannelFactory<T> for
            // their contract.
            get
            {
                return this.channelFactory;
            }

            set
            {
                this.channelFactory = value;
            }
        }
    }
}
