using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.Membership
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="RoleModel", Name="Role")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Role : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Role object.
        /// </summary>
        /// <param name="roleid">Initial value of the roleid property.</param>
        public static Role CreateRole(global::System.Int32 roleid)
        {
            Role role = new Role();
            role.roleid = roleid;
            return role;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 roleid
        {
            get
            {
                return _roleid;
            }
            set
            {
                if (_roleid != value)
                {
                    OnroleidChanging(value);
                    ReportPropertyChanging("roleid");
                    _roleid = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("roleid");
                    OnroleidChanged();
                }
            }
        }
        private global::System.Int32 _roleid;
        partial void OnroleidChanging(global::System.Int32 value);
        partial void OnroleidChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String rolesdesc
        {
            get
            {
                return _rolesdesc;
            }
            set
            {
                OnrolesdescChanging(value);
                ReportPropertyChanging("rolesdesc");
                _rolesdesc = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("rolesdesc");
                OnrolesdescChanged();
            }
        }
        private global::System.String _rolesdesc;
        partial void OnrolesdescChanging(global::System.String value);
        partial void OnrolesdescChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> defaulttab
        {
            get
            {
                return _defaulttab;
            }
            set
            {
                OndefaulttabChanging(value);
                ReportPropertyChanging("defaulttab");
                _defaulttab = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("defaulttab");
                OndefaulttabChanged();
            }
        }
        private Nullable<global::System.Int32> _defaulttab;
        partial void OndefaulttabChanging(Nullable<global::System.Int32> value);
        partial void OndefaulttabChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> roleorder
        {
            get
            {
                return _roleorder;
            }
            set
            {
                OnroleorderChanging(value);
                ReportPropertyChanging("roleorder");
                _roleorder = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("roleorder");
                OnroleorderChanged();
            }
        }
        private Nullable<global::System.Int32> _roleorder;
        partial void OnroleorderChanging(Nullable<global::System.Int32> value);
        partial void OnroleorderChanged();

        #endregion
        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("RoleModel", "FK_ui_role_ui_tab", "ui_tab")]
        public Tab ui_tab
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tab>("RoleModel.FK_ui_role_ui_tab", "ui_tab").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tab>("RoleModel.FK_ui_role_ui_tab", "ui_tab").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Tab> ui_tabReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tab>("RoleModel.FK_ui_role_ui_tab", "ui_tab");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Tab>("RoleModel.FK_ui_role_ui_tab", "ui_tab", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("RoleModel", "FK_ui_user_role_ui_role", "ui_user_role")]
        public EntityCollection<UserRole> ui_user_role
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserRole>("RoleModel.FK_ui_user_role_ui_role", "ui_user_role");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserRole>("RoleModel.FK_ui_user_role_ui_role", "ui_user_role", value);
                }
            }
        }

        #endregion
    }
    
    #endregion
    
}
