namespace TALLENEX.GalveVo.Framework.ClientFactory
{
    using System;
    using System.Collections.Generic;

    using Castle.Windsor;
    using Castle.Windsor.Configuration.Interpreters;

    /// <summary>
    /// The client factory.
    /// </summary>
    /// <typeparam name="T">
    /// Service type (Processor or DataProvider)
    /// </typeparam>
    public class ClientFactory<T> where T : class
    {
        /// <summary>
        /// The _container.
        /// </summary>
        private readonly IWindsorContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientFactory{T}"/> class.
        /// </summary>
        public ClientFactory()
        {
            // With no file given, XmlInterpreter reads the component definitions from the
            // application's configuration file.
            this._container = new WindsorContainer(new XmlInterpreter());
        }

        /// <summary>
        /// The get client.
        /// </summary>
        /// <param name="clientType">
        /// The client type.
        /// </param>
        /// <returns>
        /// The requested client.
        /// </returns>
        public T GetClient(string clientType = "")
        {
            try
            {
                // Components are looked up by key: the contract type's simple name followed by
                // clientType, e.g. "IOrderProcessor" plus "Sql" gives "IOrderProcessorSql".
                return this._container.Resolve<T>(typeof(T).Name + clientType);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// The get all clients.
        /// </summary>
        /// <typeparam name="T0">
        /// Type of clients to get.
        /// </typeparam>
        /// <returns>
        /// The get all clients.
        /// </returns>
        public List<T0> GetAllClients<T0>()
        {
            try
            {
                // ResolveAll returns every registered component for T0; T0 is independent of the
                // class type parameter T.
                var allClients = this._container.ResolveAll<T0>();

                return new List<T0>(allClients);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The get clients.
        /// </summary>
        /// <param name="filters">
        /// The filters.
        /// </param>
        /// <typeparam name="T0">
        /// Type of client to get.
        /// </typeparam>
        /// <returns>
        /// The requested clients.
        /// </returns>
        public List<T0> GetClients<T0>(List<string> filters)
        {
            var returnClients = new List<T0>();

            // A null filters list throws here; an empty list returns an empty result.
            foreach (var serviceName in filters)
            {
                try
                {
                    // Resolution failures are swallowed, so unknown or broken names are skipped
                    // and the result may be shorter than filters.
                    returnClients.Add(this._container.Resolve<T0>(typeof(T0).Name + serviceName));
                }
                catch
                {
                }
            }

            return returnClients;
        }
    }
}
