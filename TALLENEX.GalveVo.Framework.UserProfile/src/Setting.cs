/*
 * Defines the base entity of the SettingsModel hierarchy: a row keyed by Id with a name, a user
 * name, an optional string or binary value, a setting type id, a last-updated time and a row
 * version. Every scalar setter wraps its store in ReportPropertyChanging and
 * ReportPropertyChanged, so the Entity Framework change tracker and any PropertyChanging or
 * PropertyChanged listeners see the edit. Each value also passes through
 * StructuralObject.SetValidValue along with a nullability flag. SettingType and
 * SettingTypeReference reach the related SettingType entity through the relationship manager on
 * the SettingsModel.SettingTypeSetting association. SettingType.Settings is the other end of that
 * association. PageSetting, ControlSetting and FilterSetting derive from this class, and each
 * level names the next as a KnownType for data-contract serialization.
 */
namespace TALLENEX.GalveVo.Framework.UserProfile {
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Data.EntityClient;
    using System.Runtime.Serialization;
    using System.Xml.XPath;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SettingsModel", Name="Setting")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [KnownType(typeof(PageSetting))]
    public class Setting : EntityObject {
        /// <summary>
        /// Create a new Setting object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="settingTypeId">Initial value of the SettingTypeId property.</param>
        /// <param name="lastUpdatedDate">Initial value of the LastUpdatedDate property.</param>
        /// <param name="rowVersion">Initial value of the RowVersion property.</param>
        public static Setting CreateSetting(int id, string name, string userName, int settingTypeId, global::System.DateTime lastUpdatedDate, byte[] rowVersion) {
            // The factory fills only the columns marked IsNullable=false, so StringValue,
            // BinaryValue and the SettingType navigation stay unset. Each assignment runs the
            // property setter rather than the field, so notifications are raised even on this new,
            // unattached object.
            Setting setting = new Setting();
            setting.Id = id;
            setting.Name = name;
            setting.UserName = userName;
            setting.SettingTypeId = settingTypeId;
            setting.LastUpdatedDate = lastUpdatedDate;
            setting.RowVersion = rowVersion;
            return setting;
        }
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
                // Only a different value is stored and reported. For example, CreateSetting(0,
                // ...) assigns 0 over the default 0 and raises no Id notification. The other
                // setters in this class report every assignment, even one that does not change the
                // value.
                if (_Id != value) {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }
        private int _Id;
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
                // The false flag matches IsNullable=false on the attribute and marks Name as a
                // required column, unlike StringValue below.
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private string _StringValue;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string StringValue {
            get {
                return _StringValue;
            }
            set {
                ReportPropertyChanging("StringValue");
                // Passing true allows null here. StringValue and BinaryValue are the only columns
                // whose attribute says IsNullable=true.
                _StringValue = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("StringValue");
            }
        }
        private byte[] _BinaryValue;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public byte[] BinaryValue {
            get {
                // Byte-array properties are read through StructuralObject.GetValidValue rather
                // than by returning the field directly; RowVersion follows the same pattern.
                return StructuralObject.GetValidValue(_BinaryValue);
            }
            set {
                ReportPropertyChanging("BinaryValue");
                _BinaryValue = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("BinaryValue");
            }
        }
        private string _UserName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string UserName {
            get {
                return _UserName;
            }
            set {
                // UserName is required in the same way as Name and is one of the values every
                // factory in the hierarchy takes.
                ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("UserName");
            }
        }
        private int _SettingTypeId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int SettingTypeId {
            get {
                return _SettingTypeId;
            }
            set {
                // This setter has no equality guard, unlike Id, so assigning the current value
                // still raises both notifications.
                ReportPropertyChanging("SettingTypeId");
                _SettingTypeId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SettingTypeId");
            }
        }
        private global::System.DateTime _LastUpdatedDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastUpdatedDate {
            get {
                return _LastUpdatedDate;
            }
            set {
                ReportPropertyChanging("LastUpdatedDate");
                // The setter stores whatever time it is given and never stamps the clock itself,
                // so callers must supply the value, as CreateSetting requires.
                _LastUpdatedDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastUpdatedDate");
            }
        }
        private byte[] _RowVersion;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte[] RowVersion {
            get {
                return StructuralObject.GetValidValue(_RowVersion);
            }
            set {
                ReportPropertyChanging("RowVersion");
                _RowVersion = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("RowVersion");
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SettingsModel", "SettingTypeSetting", "SettingType")]
        public SettingType SettingType {
            get {
                // The getter navigates the SettingsModel.SettingTypeSetting association to its
                // SettingType role. Value is the single related entity, or null when none is
                // attached or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SettingType>("SettingsModel.SettingTypeSetting", "SettingType").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SettingType>("SettingsModel.SettingTypeSetting", "SettingType").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<SettingType> SettingTypeReference {
            get {
                // The EntityReference itself is returned, so callers can check IsLoaded or call
                // Load before reading SettingType.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SettingType>("SettingsModel.SettingTypeSetting", "SettingType");
            }
            set {
                // A null assignment is ignored and keeps the current reference. A non-null one
                // goes to InitializeRelatedReference under the same association and role names
                // that the getters use.
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SettingType>("SettingsModel.SettingTypeSetting", "SettingType", value);
                }
            }
        }
    }
}
