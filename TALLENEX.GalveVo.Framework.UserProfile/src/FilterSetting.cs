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
    [EdmEntityTypeAttribute(NamespaceName="SettingsModel", Name="FilterSetting")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class FilterSetting : ControlSetting {
        /// <summary>
        /// Create a new FilterSetting object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="settingTypeId">Initial value of the SettingTypeId property.</param>
        /// <param name="lastUpdatedDate">Initial value of the LastUpdatedDate property.</param>
        /// <param name="rowVersion">Initial value of the RowVersion property.</param>
        /// <param name="pageName">Initial value of the PageName property.</param>
        /// <param name="controlName">Initial value of the ControlName property.</param>
        /// <param name="filterName">Initial value of the FilterName property.</param>
        public static FilterSetting CreateFilterSetting(int id, string name, string userName, int settingTypeId, global::System.DateTime lastUpdatedDate, byte[] rowVersion, string pageName, string controlName, string filterName) {
            // This is the deepest level of the hierarchy and nothing derives from it, so it lists
            // no known type. The values name, userName, pageName, controlName and filterName must
            // all be non-null, or the first failing setter throws before the object is returned.
            FilterSetting filterSetting = new FilterSetting();
            filterSetting.Id = id;
            filterSetting.Name = name;
            filterSetting.UserName = userName;
            filterSetting.SettingTypeId = settingTypeId;
            filterSetting.LastUpdatedDate = lastUpdatedDate;
            filterSetting.RowVersion = rowVersion;
            filterSetting.PageName = pageName;
            filterSetting.ControlName = controlName;
            filterSetting.FilterName = filterName;
            return filterSetting;
        }
        private string _FilterName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string FilterName {
            get {
                return _FilterName;
            }
            set {
                ReportPropertyChanging("FilterName");
                // Changing comes before the store and Changed after it, so the tracker records the
                // old and new filter name in that order. A null filter name is rejected.
                _FilterName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("FilterName");
            }
        }
    }
}
