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
    [EdmEntityTypeAttribute(NamespaceName="SettingsModel", Name="PageSetting")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [KnownType(typeof(ControlSetting))]
    public class PageSetting : Setting {
        /// <summary>
        /// Create a new PageSetting object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="settingTypeId">Initial value of the SettingTypeId property.</param>
        /// <param name="lastUpdatedDate">Initial value of the LastUpdatedDate property.</param>
        /// <param name="rowVersion">Initial value of the RowVersion property.</param>
        /// <param name="pageName">Initial value of the PageName property.</param>
        public static PageSetting CreatePageSetting(int id, string name, string userName, int settingTypeId, global::System.DateTime lastUpdatedDate, byte[] rowVersion, string pageName) {
            // PageSetting extends Setting with the page the value belongs to, and ControlSetting
            // and FilterSetting narrow it further. KnownType on each class names its direct
            // subclass, so a derived setting can be deserialized where the base type is declared.
            PageSetting pageSetting = new PageSetting();
            pageSetting.Id = id;
            pageSetting.Name = name;
            pageSetting.UserName = userName;
            pageSetting.SettingTypeId = settingTypeId;
            pageSetting.LastUpdatedDate = lastUpdatedDate;
            pageSetting.RowVersion = rowVersion;
            pageSetting.PageName = pageName;
            return pageSetting;
        }
        private string _PageName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string PageName {
            get {
                return _PageName;
            }
            set {
                ReportPropertyChanging("PageName");
                // PageName is required, so a null page name throws here and every PageSetting,
                // including every subclass, must carry one.
                _PageName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("PageName");
            }
        }
    }
}
