using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;

[assembly: EdmSchemaAttribute()]
#region EDM Relationship Metadata

[assembly: EdmRelationshipAttribute("RoleModel", "FK_ui_role_ui_tab", "ui_tab", RelationshipMultiplicity.ZeroOrOne, typeof(TALLENEX.GalveVo.Framework.Membership.Tab), "ui_role", RelationshipMultiplicity.Many, typeof(TALLENEX.GalveVo.Framework.Membership.Role), true)]
[assembly: EdmRelationshipAttribute("RoleModel", "FK_ui_user_role_ui_role", "ui_role", RelationshipMultiplicity.One, typeof(TALLENEX.GalveVo.Framework.Membership.Role), "ui_user_role", RelationshipMultiplicity.Many, typeof(TALLENEX.GalveVo.Framework.Membership.UserRole), true)]

#endregion

namespace TALLENEX.GalveVo.Framework.Membership
{
    #region Contexts
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public class RoleModelContainer : ObjectContext
    {
        #region Constructors
    
        /// <summary>
        /// Initializes a new RoleModelContainer object using the connection string found in the 'RoleModelContainer' section of the application configuration file.
        /// </summary>
        public RoleModelContainer() : base("name=RoleModelContainer", "RoleModelContainer")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new RoleModelContainer object.
        /// </summary>
        public RoleModelContainer(string connectionString) : base(connectionString, "RoleModelContainer")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new RoleModelContainer object.
        /// </summary>
        public RoleModelContainer(EntityConnection connection) : base(connection, "RoleModelContainer")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        
        #endregion
        #region ObjectSet Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Role> Roles
        {
            get
            {
                if ((_Roles == null))
                {
                    _Roles = base.CreateObjectSet<Role>("Roles");
                }
                return _Roles;
            }
        }
        private ObjectSet<Role> _Roles;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Tab> Tabs
        {
            get
            {
                if ((_Tabs == null))
                {
                    _Tabs = base.CreateObjectSet<Tab>("Tabs");
                }
                return _Tabs;
            }
        }
        private ObjectSet<Tab> _Tabs;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<UserRole> UserRoles
        {
            get
            {
                if ((_UserRoles == null))
                {
                    _UserRoles = base.CreateObjectSet<UserRole>("UserRoles");
                }
                return _UserRoles;
            }
        }
        private ObjectSet<UserRole> _UserRoles;

        #endregion
        #region AddTo Methods
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Roles EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToRoles(Role role)
        {
            base.AddObject("Roles", role);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the Tabs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToTabs(Tab tab)
        {
            base.AddObject("Tabs", tab);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the UserRoles EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToUserRoles(UserRole userRole)
        {
            base.AddObject("UserRoles", userRole);
        }

        #endregion
    }

    #endregion
}
