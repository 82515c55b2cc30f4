/*
 * Holds the workflow engine's single application-scoped setting, the GalveVo connection string,
 * which is read through one shared instance.
 */
namespace TALLENEX.GalveVo.Framework.WorkflowEngine.Properties
{
    /// <summary>
    /// Settings of the workflow engine: the connection string the parameterless
    /// ActivityEventsModelDataContext uses (connectionStrings entry
    /// "TALLENEX.GalveVo.Framework.WorkflowEngine.Properties.Settings.GalveVoConnectionString").
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that every thread reading through Default shares one
        /// thread-safe settings object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The value in the configuration file takes precedence over this default. The setting is
        /// application-scoped, so it has no setter and is read-only at run time.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=127.0.0.1;Initial Catalog=GalveVo;Integrated Security=True")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string GalveVoConnectionString
        {
            get
            {
                return ((string)(this["GalveVoConnectionString"]));
            }
        }
    }
}
