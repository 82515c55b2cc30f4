/*
 * Reads the printing service settings through an IConfigurationSettings source, which is the
 * application configuration by default. The service section is loaded lazily. DocumentStore
 * returns null when that section is missing or has another type. ConnectionString is resolved once
 * and cached. It uses the store's connection-string name if one is set and otherwise the section
 * name, and it falls back to an empty string when no matching entry exists.
 */
using System;
using DevExpress.Utils;
using DevExpress.Xpf.Printing.Service.ConfigSections;
using DevExpress.Xpf.Printing.Service.ConfigSections.Native;

namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class ConfigurationService : IConfigurationService {
        PrintingServiceSection configurationSection;
        String connectionString;

        internal IConfigurationSettings ConfigurationSettings { get; private set; }
        protected PrintingServiceSection ConfigurationSection {
            get {
                if(configurationSection == null)
                    configurationSection = ConfigurationSettings.GetSection(ConfigurationDefaultConstants.ConfigSectionGroupName, ConfigurationDefaultConstants.ConfigSectionName) as PrintingServiceSection;
                return configurationSection;
            }
        }

        public ConfigurationService() : this(new ConfigurationSettings()) { }
        internal ConfigurationService(IConfigurationSettings configurationSettings) {
            Guard.ArgumentNotNull(configurationSettings, "configurationSettings");
            ConfigurationSettings = configurationSettings;
        }

        #region Document store settings
        public virtual IDocumentStoreConfiguration DocumentStore {
            get { return (ConfigurationSection != null) ? ConfigurationSection.DocumentStore : null; }
        }

        public virtual String ConnectionString {
            get {
                lock(this) {
                    if(connectionString == null) {
                        // Setting the value to empty before the lookup means a failed lookup is
                        // also cached, so it is not repeated on later calls.
                        connectionString = String.Empty;
                        var name = ((DocumentStore != null) && (DocumentStore.ConnectionStringName != null)) ? DocumentStore.ConnectionStringName : ConfigurationDefaultConstants.ConfigSectionName;
                        if(name != null) {
                            var settings = ConfigurationSettings.ConnectionStrings[name];
                            if(settings != null)
                                connectionString = settings.ConnectionString;
                        }
                    }
                }
                return connectionString;
            }
        }
        #endregion
    }
}
