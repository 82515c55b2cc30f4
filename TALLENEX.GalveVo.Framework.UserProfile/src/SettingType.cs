/*
 * Defines the entity at the single-valued end of the SettingsModel.SettingTypeSetting association,
 * holding an integer key, a name and a label, all marked non-nullable. Its scalar setters follow
 * the same changing/changed notification pattern as Setting. Settings exposes every Setting linked
 * to this instance through the relationship manager.
 */
namespace TALLENEX.GalveVo.Framework.UserProfile {
    using System;
    using System.Data.Objects.DataClasses;
    using System.Data.EntityClient;
    using System.Runtime.Serialization;
    using System.Xml.XPath;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SettingsModel", Name="SettingType")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class SettingType : EntityObject {
        /// <summary>
        /// Create a new SettingType object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="label">Initial value of the Label property.</param>
        public static SettingType CreateSettingType(int id, string name, string label) {
            // Only the three scalar columns are set here. Settings starts as the empty collection
            // the relationship manager supplies.
            SettingType settingType = new SettingType();
            settingType.Id = id;
            settingType.Name = name;
            settingType.Label = label;
            return settingType;
        }
        private int _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int Id {
            get {
                return _Id;
            }
            set {
                // As in Setting.Id, assigning the current key is a no-op with no notifications.
                // The Name and Label setters report every assignment.
                if (_Id != value) {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }
        private string _Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name {
            get {
                return _Name;
            }
            set {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private string _Label;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Label {
            get {
                return _Label;
            }
            set {
                ReportPropertyChanging("Label");
                // The false flag matches IsNullable=false, so Label is required like Name.
                _Label = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Label");
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SettingsModel", "SettingTypeSetting", "Setting")]
        public EntityCollection<Setting> Settings {
            get {
                // The association and role names must match those in Setting.SettingType, or the
                // two navigation properties would not describe the same link.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Setting>("SettingsModel.SettingTypeSetting", "Setting");
            }
            set {
                // A null assignment is ignored, and a non-null collection is passed to
                // InitializeRelatedCollection rather than replacing the getter's collection
                // directly.
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Setting>("SettingsModel.SettingTypeSetting", "Setting", value);
                }
            }
        }
    }
}
