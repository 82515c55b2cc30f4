#pragma warning disable 1591

namespace TALLENEX.GalveVo.Framework.Membership
{
    #region Entities

    #region UserRole

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="RoleModel", Name="UserRole")]
    public class UserRole : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new UserRole object.
        /// </summary>
        /// <param name="userroleid">Initial value of the userroleid property.</param>
        /// <param name="roleid">Initial value of the roleid property.</param>
        public static UserRole CreateUserRole(global::System.Int32 userroleid, global::System.Int32 roleid)
        {
            UserRole userRole = new UserRole();
            userRole.userroleid = userroleid;
            userRole.roleid = roleid;
            return userRole;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int32 userroleid
        {
            get
            {
                return _userroleid;
            }
            set
            {
                if (_userroleid != value)
                {
                    this.ReportPropertyChanging("userroleid");
                    _userroleid = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("userroleid");
                }
            }
        }
        private global::System.Int32 _userroleid;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 roleid
        {
            get
            {
                return _roleid;
            }
            set
            {
                this.ReportPropertyChanging("roleid");
                _roleid = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("roleid");
            }
        }
        private global::System.Int32 _roleid;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String username
        {
            get
            {
                return _username;
            }
            set
            {
                this.ReportPropertyChanging("username");
                _username = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("username");
            }
        }
        private global::System.String _username;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("RoleModel", "FK_ui_user_role_ui_role", "ui_role")]
        public Role ui_role
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Role>("RoleModel.FK_ui_user_role_ui_role", "ui_role").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Role>("RoleModel.FK_ui_user_role_ui_role", "ui_role").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Role> ui_roleReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Role>("RoleModel.FK_ui_user_role_ui_role", "ui_role");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Role>("RoleModel.FK_ui_user_role_ui_role", "ui_role", value);
                }
            }
        }

        #endregion
    
    }

    #endregion

    #endregion

}

#pragma warning restore 1591
