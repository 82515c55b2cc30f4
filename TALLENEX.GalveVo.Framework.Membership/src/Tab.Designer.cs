using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.Membership
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="RoleModel", Name="Tab")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Tab : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Tab object.
        /// </summary>
        /// <param name="tabid">Initial value of the tabid property.</param>
        public static Tab CreateTab(global::System.Int32 tabid)
        {
            Tab tab = new Tab();
            tab.tabid = tabid;
            return tab;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 tabid
        {
            get
            {
                return _tabid;
            }
            set
            {
                if (_tabid != value)
                {
                    OntabidChanging(value);
                    ReportPropertyChanging("tabid");
                    _tabid = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("tabid");
                    OntabidChanged();
                }
            }
        }
        private global::System.Int32 _tabid;
        partial void OntabidChanging(global::System.Int32 value);
        partial void OntabidChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String tabdesc
        {
            get
            {
                return _tabdesc;
            }
            set
            {
                OntabdescChanging(value);
                ReportPropertyChanging("tabdesc");
                _tabdesc = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("tabdesc");
                OntabdescChanged();
            }
        }
        private global::System.String _tabdesc;
        partial void OntabdescChanging(global::System.String value);
        partial void OntabdescChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String tabdetail
        {
            get
            {
                return _tabdetail;
            }
            set
            {
                OntabdetailChanging(value);
                ReportPropertyChanging("tabdetail");
                _tabdetail = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("tabdetail");
                OntabdetailChanged();
            }
        }
        private global::System.String _tabdetail;
        partial void OntabdetailChanging(global::System.String value);
        partial void OntabdetailChanged();

        #endregion
        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("RoleModel", "FK_ui_role_ui_tab", "ui_role")]
        public EntityCollection<Role> ui_role
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Role>("RoleModel.FK_ui_role_ui_tab", "ui_role");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Role>("RoleModel.FK_ui_role_ui_tab", "ui_role", value);
                }
            }
        }

        #endregion
    }
    
    #endregion
    
}
