using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.Metadata.Edm;

[assembly: EdmSchemaAttribute()]
[assembly: EdmRelationshipAttribute("SettingsModel", "SettingTypeSetting", "SettingType", RelationshipMultiplicity.One, typeof(TALLENEX.GalveVo.Framework.UserProfile.SettingType), "Setting", RelationshipMultiplicity.Many, typeof(TALLENEX.GalveVo.Framework.UserProfile.Setting), true)]

namespace TALLENEX.GalveVo.Framework.UserProfile {
    public class SettingsModelContainer : ObjectContext {
        #region Private Fields
        private ObjectSet<Setting> _Settings;

        private ObjectSet<SettingType> _SettingTypes;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new SettingsModelContainer object using the connection string found in the 'SettingsModelContainer' section of the application configuration file.
        /// </summary>
        public SettingsModelContainer() : 
                base("name=SettingsModelContainer", "SettingsModelContainer") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        
        /// <summary>
        /// Initialize a new SettingsModelContainer object.
        /// </summary>
        public SettingsModelContainer(string connectionString) : 
                base(connectionString, "SettingsModelContainer") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        
        /// <summary>
        /// Initialize a new SettingsModelContainer object.
        /// </summary>
        public SettingsModelContainer(EntityConnection connection) : 
                base(connection, "SettingsModelContainer") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        #endregion

        #region ObjectSet Properties
        public ObjectSet<Setting> Settings {
            get {
                if ((_Settings == null)) {
                    _Settings = base.CreateObjectSet<Setting>("Settings");
                }
                return _Settings;
            }
        }
        
        public ObjectSet<SettingType> SettingTypes {
            get {
                if ((_SettingTypes == null)) {
                    _SettingTypes = base.CreateObjectSet<SettingType>("SettingTypes");
                }
                return _SettingTypes;
            }
        }
        #endregion
        #region AddTo Methods
        /// <summary>
        /// Deprecated Method for adding a new object to the Settings EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSettings(Setting setting) {
            base.AddObject("Settings", setting);
        }
        
        /// <summary>
        /// Deprecated Method for adding a new object to the SettingTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSettingTypes(SettingType settingType) {
            base.AddObject("SettingTypes", settingType);
        }
        #endregion
    }
}
