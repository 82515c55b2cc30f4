using System;
using System.ComponentModel;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#region EDM Relationship Metadata

[assembly: EdmRelationshipAttribute("MembershipModel", "FK_aspnet_Membership_aspnet_Users", "aspnet_Users", RelationshipMultiplicity.One, typeof(TALLENEX.GalveVo.Framework.Membership.aspnet_Users), "aspnet_Membership", RelationshipMultiplicity.ZeroOrOne, typeof(TALLENEX.GalveVo.Framework.Membership.MembershipEntity), true)]

#endregion

namespace TALLENEX.GalveVo.Framework.Membership
{
    #region Contexts

    /// <summary>
    /// The membership model: login audits and the membership rows of the ASP.NET users.
    /// </summary>
    public class MembershipModelContainer : ObjectContext
    {
        #region Constructors

        /// <summary>
        /// Initialize a new MembershipModelContainer object.
        /// </summary>
        public MembershipModelContainer(string connectionString) : base(connectionString, "MembershipModelContainer")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        #endregion
        #region ObjectSet Properties

        /// <summary>
        /// One row per sign-in attempt.
        /// </summary>
        public ObjectSet<LoginAudit> LoginAudits
        {
            get
            {
                if ((_LoginAudits == null))
                {
                    _LoginAudits = base.CreateObjectSet<LoginAudit>("LoginAudits");
                }
                return _LoginAudits;
            }
        }
        private ObjectSet<LoginAudit> _LoginAudits;

        /// <summary>
        /// The membership rows of the local (default provider) users.
        /// </summary>
        public ObjectSet<MembershipEntity> MembershipEntities
        {
            get
            {
                if ((_MembershipEntities == null))
                {
                    _MembershipEntities = base.CreateObjectSet<MembershipEntity>("MembershipEntities");
                }
                return _MembershipEntities;
            }
        }
        private ObjectSet<MembershipEntity> _MembershipEntities;

        #endregion
    }

    #endregion

    #region Entities

    /// <summary>
    /// A sign-in attempt.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="MembershipModel", Name="LoginAudit")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class LoginAudit : EntityObject
    {
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Int32 _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                ReportPropertyChanging("IpAddress");
                _IpAddress = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("IpAddress");
            }
        }
        private global::System.String _IpAddress;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Url
        {
            get
            {
                return _Url;
            }
            set
            {
                ReportPropertyChanging("Url");
                _Url = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Url");
            }
        }
        private global::System.String _Url;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LoginDate
        {
            get
            {
                return _LoginDate;
            }
            set
            {
                ReportPropertyChanging("LoginDate");
                _LoginDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LoginDate");
            }
        }
        private global::System.DateTime _LoginDate;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Status
        {
            get
            {
                return _Status;
            }
            set
            {
                ReportPropertyChanging("Status");
                _Status = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Status");
            }
        }
        private global::System.String _Status;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String HostName
        {
            get
            {
                return _HostName;
            }
            set
            {
                ReportPropertyChanging("HostName");
                _HostName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("HostName");
            }
        }
        private global::System.String _HostName;

        #endregion
    }

    /// <summary>
    /// The membership row (adm.aspnet_Membership) of a local user.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="MembershipModel", Name="MembershipEntity")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class MembershipEntity : EntityObject
    {
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                if (_UserId != value)
                {
                    ReportPropertyChanging("UserId");
                    _UserId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("UserId");
                }
            }
        }
        private global::System.Guid _UserId;

        #endregion
        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("MembershipModel", "FK_aspnet_Membership_aspnet_Users", "aspnet_Users")]
        public aspnet_Users aspnet_Users
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<aspnet_Users>("MembershipModel.FK_aspnet_Membership_aspnet_Users", "aspnet_Users").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<aspnet_Users>("MembershipModel.FK_aspnet_Membership_aspnet_Users", "aspnet_Users").Value = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// The ASP.NET user row (adm.aspnet_Users) a membership row belongs to.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="MembershipModel", Name="aspnet_Users")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class aspnet_Users : EntityObject
    {
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                if (_UserId != value)
                {
                    ReportPropertyChanging("UserId");
                    _UserId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("UserId");
                }
            }
        }
        private global::System.Guid _UserId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;

        #endregion
    }

    #endregion
}
