/*
 * Reads configuration sections and connection strings from ConfigurationManager. A section group
 * and a section name are joined as "group/section", and an empty or null group means the section
 * name is used on its own.
 */
using System.Configuration;

namespace DevExpress.Xpf.Printing.Service.Native.Services {
    class ConfigurationSettings : IConfigurationSettings {
        public object GetSection(string sectionGroupName, string sectionName) {
            var path = string.IsNullOrEmpty(sectionGroupName) ? sectionName : sectionGroupName + '/' + sectionName;
            return ConfigurationManager.GetSection(path);
        }
        public ConnectionStringSettingsCollection ConnectionStrings { get { return ConfigurationManager.ConnectionStrings; } }
    }
}
