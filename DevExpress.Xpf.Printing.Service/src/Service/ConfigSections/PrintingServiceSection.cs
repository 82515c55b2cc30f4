using System.Configuration;
using DevExpress.Xpf.Printing.Service.ConfigSections.Native;
namespace DevExpress.Xpf.Printing.Service.ConfigSections {
    /// <summary>
    /// The configuration section read by ConfigurationService, e.g.
    /// &lt;printingService&gt;&lt;documentStore keepInterval="3600000" connectionStringName="..."/&gt;&lt;/printingService&gt;
    /// inside the section group named by ConfigurationDefaultConstants.
    /// </summary>
    public class PrintingServiceSection : ConfigurationSection {
        [ConfigurationProperty("documentStore")]
        public DocumentStoreElement DocumentStore {
            get { return (DocumentStoreElement)base["documentStore"]; }
        }
    }
    public class DocumentStoreElement : ConfigurationElement, IDocumentStoreConfiguration {
        [ConfigurationProperty("keepInterval", DefaultValue = ConfigurationDefaultConstants.DocumentStoreKeepInterval)]
        public int KeepInterval {
            get { return (int)base["keepInterval"]; }
        }
        /// <summary>
        /// Null when the attribute is absent or empty, so ConfigurationService falls back to the
        /// entry named like the section.
        /// </summary>
        [ConfigurationProperty("connectionStringName")]
        public string ConnectionStringName {
            get {
                var name = (string)base["connectionStringName"];
                return string.IsNullOrEmpty(name) ? null : name;
            }
        }
    }
}
