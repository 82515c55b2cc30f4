namespace TALLENEX.GalveVo.Framework.ClientFactory
{
    using System;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;

    /// <summary>
    /// The endpoint configuration.
    /// </summary>
    public static class EndpointConfiguration
    {
        /// <summary>
        /// The client section.
        /// </summary>
        private static readonly ClientSection _clientSection =
            (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");

        /// <summary>
        /// The bindings' section type.
        /// </summary>
        private static readonly BindingsSection _bindingsSection =
            (BindingsSection)ConfigurationManager.GetSection("system.serviceModel/bindings");

        /// <summary>
        /// The get endpoint config element.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// The get endpoint config element.
        /// </returns>
        public static ChannelEndpointElement GetEndpointConfigElement(Type type)
        {
            foreach (ChannelEndpointElement channelEndpointElement in _clientSection.Endpoints)
            {
                // Matches the configured contract attribute against the full type name including
                // namespace, and the first match wins.
                if (channelEndpointElement.Contract == type.ToString())
                {
                    return channelEndpointElement;
                }
            }

            return null;
        }

        /// <summary>
        /// The get binding.
        /// </summary>
        /// <param name="bindingType">
        /// The binding type.
        /// </param>
        /// <param name="bindingConfiguration">
        /// The bindingConfiguration.
        /// </param>
        /// <returns>
        /// The get binding.
        /// </returns>
        public static Binding GetBinding(string bindingType, string bindingConfiguration)
        {
            Binding binding = null;

            /* Get Binding configuration from config file */
            foreach (BindingCollectionElement bindingCollection in _bindingsSection.BindingCollections)
            {
                if (bindingCollection.BindingName == bindingType)
                {
                    // A fresh binding with default settings is created, and a named configuration
                    // is then applied on top of it.
                    binding = Activator.CreateInstance(bindingCollection.BindingType) as Binding;

                    foreach (IBindingConfigurationElement configurationElement
                        in bindingCollection.ConfiguredBindings)
                    {
                        // When no configured binding has this name, the defaults from the
                        // constructor are kept without any error.
                        if (configurationElement.Name == bindingConfiguration
                            && (binding != null))
                        {
                            configurationElement.ApplyConfiguration(binding);
                        }
                    }
                }
            }

            return binding;
        }
    }
}
