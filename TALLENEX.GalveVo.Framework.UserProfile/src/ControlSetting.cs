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
    [EdmEntityTypeAttribute(NamespaceName="SettingsModel", Name="ControlSetting")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [KnownType(typeof(FilterSetting))]
    public class ControlSetting : PageSetting {
        /// <summary>
        /// Create a new ControlSetting object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="settingTypeId">Initial value of the SettingTypeId property.</param>
        /// <param name="lastUpdatedDate">Initial value of the LastUpdatedDate property.</param>
        /// <param name="rowVersion">Initial value of the RowVersion property.</param>
        /// <param name="pageName">Initial value of the PageName property.</param>
        /// <param name="controlName">Initial value of the ControlName property.</param>
        public static ControlSetting CreateControlSetting(int id, string name, string userName, int settingTypeId, global::System.DateTime lastUpdatedDate, byte[] rowVersion, string pageName, string controlName) {
            // A control setting is also a page setting, so this factory needs the page name as
            // well as the control name, and both are required. Dropping the KnownType link on
            // PageSetting would stop ControlSetting and FilterSetting instances from being
            // deserialized under a PageSetting or Setting declaration.
            ControlSetting controlSetting = new ControlSetting();
            controlSetting.Id = id;
            controlSetting.Name = name;
            controlSetting.UserName = userName;
            controlSetting.SettingTypeId = settingTypeId;
            controlSetting.LastUpdatedDate = lastUpdatedDate;
            controlSetting.RowVersion = rowVersion;
            controlSetting.PageName = pageName;
            controlSetting.ControlName = controlName;
            return controlSetting;
        }
        private string _ControlName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ControlName {
            get {
                return _ControlName;
            }
            set {
                ReportPropertyChanging("ControlName");
                // A null control name throws, so a ControlSetting cannot exist without naming both
                // its page and its control.
                _ControlName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ControlName");
            }
        }
    }
}
