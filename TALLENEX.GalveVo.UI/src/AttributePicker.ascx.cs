/*
 * Provides a DevExpress grid lookup that lists one entity's attributes for selection, plus static
 * helpers that build and cache entity and attribute lists. During pre-render the control first
 * makes sure the entity list is loaded, then applies its public settings to attributeLookup, then
 * binds the attributes of the entity chosen either by EntityId or by SchemaName and EntityName.
 * The lookup methods share _entityList and set _currentEntity, whose name and schema
 * LoadAttributes then passes to client script. Lists are read from and stored in the Common cache
 * under keys built from the string constants, so a later call can skip the DDLService query.
 * Errors in pre-render and in the attribute lookups are logged and swallowed; an error before
 * binding leaves the lookup without data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridLookup;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using DevExpress.Data.Filtering;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.UI
{
    public partial class AttributePicker : BaseControl
    {
        /// <summary>
        /// Source is the default. Ldm only matters in LoadAttributes, where it supplies the schema
        /// name "ldm" when neither EntityId nor SchemaName is set.
        /// </summary>
        public enum AttributeTypeEnum { Source, Ldm }
        public enum FilteringModeEnum { Contains, StartsWith, FilterRow }

        private string _tooltip;
        private int _width;
        /// <summary>
        /// Entity whose attributes were last loaded. GetAttributesByEntityId,
        /// GetAttributesByEntityName and LoadAttributes set it, and LoadAttributes reads its name
        /// and schema for the client properties.
        /// </summary>
        private LightEntity _currentEntity;
        /// <summary>
        /// When EntityId has a value it wins: the schema and entity names are then ignored when
        /// loading attributes.
        /// </summary>
        private long? _entityId, _schemaId;
        private string _entityName, _schemaName;
        private AttributeTypeEnum _attributeType;

        public string Tooltip
        {
            get { return _tooltip; }
            set { _tooltip = value; }
        }


        public AttributeTypeEnum AttributeType
        {
            get { return _attributeType; }
            set { _attributeType = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private DevExpress.Web.ASPxClasses.Paddings _paddings;
        private DevExpress.Web.ASPxClasses.Margins _margins;

        public const string EntityListKey = "EntityListKey";
        public const string EntityListDependencyCacheKey = "EntityListDependencyCacheKey";
        public const string LdmEntityListKey = "LdmEntityListKey";
        /// <summary>
        /// The trailing dot lets callers append "schema.entity" directly, so the key becomes
        /// "EntityAttributesKey.schema.entity", optionally followed by ".True" or ".False".
        /// </summary>
        public const string EntityAttributesKey = "EntityAttributesKey.";
        public const string AttributesDependencyCacheKey = "AttributesDependencyCacheKey";

        /// <summary>
        /// Filled lazily from GetEntityList, both in OnPreRender and in GetAttributesByEntityId,
        /// whenever it is null or empty.
        /// </summary>
        private List<LightEntity> _entityList;
        private DDLService _ddlInstance;
        private string _clientInstanceName;

        //gets the search results from all entities, used to retrieve labels based on name value
        public List<LightEntity> EntityList
        {
            get { return _entityList; }
        }

        public DDLService DdlInstance
        {
            // Creates a DDLService on first read if none was assigned, so every later call in this
            // instance reuses the same service.
            get { return _ddlInstance ?? (_ddlInstance = new DDLService()); }
            set { _ddlInstance = value; }
        }

        public long? EntityId
        {
            get { return _entityId; }
            set { _entityId = value; }
        }

        public long? SchemaId
        {
            get { return _schemaId; }
            set { _schemaId = value; }
        }

        public string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }

        public string SchemaName
        {
            get { return _schemaName; }
            set { _schemaName = value; }
        }

        public string ClientInstanceName
        {
            get { return _clientInstanceName; }
            set { _clientInstanceName = value; }
        }

        public bool IsRequiredField { get; set; }

        public string ClientSideValidationMethod { get; set; }

        /// <summary>
        /// Defaults to Contains, the first enum member; UpdateFilteringMode maps it onto the
        /// lookup.
        /// </summary>
        public FilteringModeEnum IncrementalFiltering { get; set; }

        public ASPxGridLookup GridLookup { get { return attributeLookup; } }

        /// <summary>
        /// Also part of the attribute cache key, so lists with and without primary keys are cached
        /// separately.
        /// </summary>
        public bool ExcludePrimaryKeys { get; set; }

        public string TextFormatString { get; set; }

        public string MultiTextSeparator { get; set; }

        /// <summary>
        /// When false, the grid allows only one selected row (see SetupControl).
        /// </summary>
        public bool IsMultiSelect { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                // The entity list is loaded before SetupControl and LoadAttributes because the
                // name-based path in LoadAttributes searches _entityList directly.
                base.OnPreRender(e);

                // An entity list assigned earlier in the request is kept; only a null or empty one
                // is reloaded. The argument false leaves disabled entities in the list.
                if (_entityList == null || _entityList.Count == 0)
                {
                    _entityList = GetEntityList(DdlInstance, false);
                }

                SetupControl();
                LoadAttributes();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the page still renders; the lookup
                // may be unconfigured or unbound.
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Sets up ASPxGridLookup properties programatically
        /// </summary>
        public void SetupControl()
        {
            //set up styles
            if (_width > 0)
            {
                // A width of 0 or less leaves the lookup's own width unchanged.
                attributeLookup.Width = Unit.Pixel(_width);
            }
            // The grid width is copied from the lookup whether or not Width was set.
            // LoadAttributes copies it again after binding.
            attributeLookup.GridView.Width = attributeLookup.Width;

            attributeLookup.DropDownWindowStyle.Wrap = DevExpress.Utils.DefaultBoolean.True;
            attributeLookup.AllowMouseWheel = true;

            // An empty or null Tooltip falls back to the fixed prompt.
            attributeLookup.ToolTip = !string.IsNullOrEmpty(_tooltip) ? _tooltip : "Please select an attribute.";

            if (!string.IsNullOrEmpty(_clientInstanceName))
            {
                attributeLookup.ClientInstanceName = _clientInstanceName;
            }
            // Single-row selection is on exactly when IsMultiSelect is false.
            attributeLookup.GridViewProperties.SettingsBehavior.AllowSelectSingleRowOnly = !IsMultiSelect;
            
            //set validation properties
            attributeLookup.ValidationSettings.RequiredField.IsRequired = IsRequiredField;
            attributeLookup.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
            attributeLookup.ValidationSettings.RequiredField.ErrorText = "Attribute cannot be empty unless you use an advanced rule/function.";
            attributeLookup.ValidationSettings.Display = Display.Static;
            attributeLookup.ValidationSettings.ErrorFrameStyle.Paddings.Padding = Unit.Pixel(0);
            
            attributeLookup.ValidationSettings.ValidateOnLeave = true;

            if (!string.IsNullOrEmpty(ClientSideValidationMethod))
            {//if defined, use this for client-side validation
                attributeLookup.ValidationSettings.EnableCustomValidation = true;
                attributeLookup.ClientSideEvents.Validation = ClientSideValidationMethod;
            }

            attributeLookup.GridView.KeyboardSupport = true;
              
            // Runs last so that the filtering mode overrides any filter-row setting made earlier.
            UpdateFilteringMode(attributeLookup, IncrementalFiltering);
        }

        protected void UpdateFilteringMode(ASPxGridLookup lookup, FilteringModeEnum filterMode)
        {
            // Only the filter-row mode shows the grid's filter row, and it turns incremental
            // filtering off. The other two modes hide the row.
            switch (filterMode)
            {
                case FilteringModeEnum.StartsWith:
                    lookup.IncrementalFilteringMode = IncrementalFilteringMode.StartsWith;
                    lookup.GridViewProperties.Settings.ShowFilterRow = false;
                    break;
                case FilteringModeEnum.Contains:
                    lookup.IncrementalFilteringMode = IncrementalFilteringMode.Contains;
                    lookup.GridViewProperties.Settings.ShowFilterRow = false;
                    break;

                case FilteringModeEnum.FilterRow:
                    lookup.IncrementalFilteringMode = IncrementalFilteringMode.None;
                    lookup.GridViewProperties.Settings.ShowFilterRow = true;
                    break;
            }
        }

        /// <summary>
        /// Gets the attributes by id when EntityId is set, otherwise by schema and entity name. If
        /// neither yields a list, it returns without touching the lookup. Otherwise it publishes
        /// the entity to client script and binds the list.
        /// </summary>
        public void LoadAttributes()
        {
            List<LightAttribute> lightAttributes = null;
            //load attribute list by id
            if (_entityId.HasValue)
            {
                lightAttributes = GetAttributesByEntityId(_entityId.Value);
            }
            else if (string.IsNullOrEmpty(_schemaName) && _attributeType == AttributeTypeEnum.Ldm)
            {
                // This default applies only when there is no EntityId. It enables the name-based
                // branch below if EntityName is also set.
                _schemaName = "ldm";
            }
            //load attribute list by schema.entity
            if (!_entityId.HasValue && !string.IsNullOrEmpty(_entityName) && !string.IsNullOrEmpty(_schemaName))
            {

                // Resolved here and again inside GetAttributesByEntityName, which overwrites
                // _currentEntity with the same lookup result.
                _currentEntity =
                    _entityList.FirstOrDefault(
                        f => f.Schema.Name == _schemaName && f.Name == _entityName);
                
                lightAttributes = GetAttributesByEntityName(_schemaName, _entityName);
            }

            // A null result covers three cases: neither id nor names were given, the names were
            // incomplete, or the lookup method caught an error.
            if (lightAttributes == null) return; //nothing to see here, bail out.

            // The cp-prefixed keys become client-side properties of the lookup. Each is updated in
            // place if it exists, so repeated loads do not add it twice.
            if (attributeLookup.JSProperties.ContainsKey("cpEntityName"))
                attributeLookup.JSProperties["cpEntityName"] = _currentEntity.Name;
            else
                attributeLookup.JSProperties.Add("cpEntityName", _currentEntity.Name);

            if(attributeLookup.JSProperties.ContainsKey("cpSchemaName"))
                attributeLookup.JSProperties["cpSchemaName"] = _currentEntity.Schema.Name;
            else
                attributeLookup.JSProperties.Add("cpSchemaName", _currentEntity.Schema.Name);
            

            attributeLookup.DataSource = lightAttributes;

            // Without a configured format, the lookup shows "{2}", which in DevExpress format
            // strings is the value of the grid's third column.
            attributeLookup.TextFormatString = TextFormatString ?? "{2}";

            if (!string.IsNullOrEmpty(MultiTextSeparator))
            {
                attributeLookup.MultiTextSeparator = MultiTextSeparator; 
            }

            // Matches LightAttribute.Id, so the selected key values are attribute ids.
            attributeLookup.KeyFieldName = "Id";

            // Binding happens after DataSource and the formatting properties are set, so the bind
            // uses them.
            attributeLookup.DataBind();
            attributeLookup.GridView.Width = attributeLookup.Width;
        }

        protected void attributeLookup_ButtonClick(object source, ButtonEditClickEventArgs e)
        {
        }

        public List<LightEntity> GetLdmEntityList()
        {
            // Cached separately from GetEntityList's key but with the same dependency key. Only
            // enabled LDM entities are cached here.
            var entityList = Common.GetItem(LdmEntityListKey) as List<LightEntity>;

            if (entityList == null)
            {
                entityList = DdlInstance.LDM.Entities.Where(ent => ent.Enabled).Select(s =>
                        new LightEntity
                            {
                                Id = s.ID,
                                Name = s.Name,
                                Label = s.EntityLabel,
                                Schema = new LightSchema
                                {
                                    Id = s.Schema.ID,
                                    Name = s.Schema.Name,
                                    Label = s.Schema.SchemaLabel
                                }
                            }).ToList();

                Common.AddItemToCache(LdmEntityListKey, entityList, EntityListDependencyCacheKey);
            }
            return entityList;
        }

        /// <summary>
        /// A null or false showOnlyEnabled keeps every entity; true keeps only enabled ones.
        /// </summary>
        public static List<LightEntity> GetEntityList(DDLService svc, bool? showOnlyEnabled)
        {
            bool onlyEnabled = showOnlyEnabled ?? false;
            // The flag is concatenated into the key: false gives "EntityListKeyFalse", true gives
            // "EntityListKeyTrue", and null gives "EntityListKey".
            List<LightEntity> entityList = Common.GetItem(EntityListKey + showOnlyEnabled ?? "") as List<LightEntity>;
            if (entityList == null)
            {
                if (svc == null)
                {
                    svc = new DDLService();
                }
                entityList = new List<LightEntity>();

                // All is used as a loop: every lambda returns true, so every schema and every
                // entity in it is visited.
                svc.Schemas.All(
                        s =>
                            {
                                // The filter ent.Enabled || !onlyEnabled passes every entity when
                                // onlyEnabled is false. The parallel query is materialised with
                                // ToList before anything is added to entityList.
                                var entities = s.Entities.AsParallel()
                                         .Where(ent => ent.Enabled || !onlyEnabled)
                                         .ToList();
                                entities.All(
                                    e =>
                                        {
                                            entityList.Add(new LightEntity()
                                                {
                                                    Id = e.EntityID,
                                                    Name = e.EntityName,
                                                    Label = e.EntityLabel,
                                                    Schema = new LightSchema()
                                                        {
                                                            Id = s.SchemaID,
                                                            Name = s.SchemaName,
                                                            Label = s.SchemaLabel
                                                        }
                                                });
                                            // Adding to entityList runs inside the sequential All
                                            // over the materialised list, not inside the parallel
                                            // query.
                                            return true;
                                        });
                                return true;
                            });

                // Stored under the same key expression as the read above, so the next call with
                // the same flag finds it.
                Common.AddItemToCache(EntityListKey + showOnlyEnabled ?? "", entityList, EntityListDependencyCacheKey);
            }
            return entityList;
        }

        private List<LightAttribute> GetAttributesByEntityId(long entityId)
        {
            try
            {
                if (_entityList == null || _entityList.Count == 0)
                {
                    _entityList = GetEntityList(DdlInstance, false);
                }

                // The first entry with a matching Id wins. If none matches, the ArgumentException
                // below is caught by this method's handler, which returns null.
                LightEntity entity = _entityList.AsParallel().FirstOrDefault(f => f.Id == entityId);
                _currentEntity = entity;

                if (entity == null)
                {
                    throw new ArgumentException("Entity is null.");
                }

                // Cache keys are "EntityAttributesKey.<schema>.<entity>.<ExcludePrimaryKeys>",
                // shared with GetAttributesByEntityName, so whichever runs first fills the list
                // the other reads.
                List<LightAttribute> lightAttribs = Common.GetItem(EntityAttributesKey + entity.Schema.Name + "." + entity.Name + "." + ExcludePrimaryKeys) as List<LightAttribute>;

                if (lightAttribs != null)
                {
                    return lightAttribs;
                }

                // Gets the full entity from the service by id, as opposed to the schema and entity
                // name indexers used in GetAttributesByEntityName.
                var attributes = DdlInstance.Get<Entity>(entityId).Attributes.Cast<Attribute>();
                if (attributes.Any())
                {
                    // The predicate reduces to: the attribute group is enabled, and the attribute
                    // is not primary when ExcludePrimaryKeys is true. For example, an enabled
                    // primary-key attribute is kept only when ExcludePrimaryKeys is false.
                    attributes = attributes.Where(a => (ExcludePrimaryKeys &&  !a.IsPrimary && a.AttributeGroup.Enabled) || (!ExcludePrimaryKeys && a.AttributeGroup.Enabled));
                }
                // An empty result is cached as an empty list, not null, so a later call returns it
                // from the cache instead of querying again.
                lightAttribs = !attributes.Any() ? new List<LightAttribute>().ToList() : 
                    attributes
                            .Select(s => new LightAttribute
                                             {
                                                 Id = s.AttributeID,
                                                 Name = s.AttributeName,
                                                 Label = s.AttributeLabel,
                                                 EntityObject = entity
                                             }).ToList();

                Common.AddItemToCache(EntityAttributesKey + entity.Schema.Name + "." + entity.Name + "." + ExcludePrimaryKeys, lightAttribs, AttributesDependencyCacheKey);

                return lightAttribs;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return null;
            }
        }

        public static LightAttribute GetAttributeById(LightEntity entity, long attributeId, DDLService dataService, List<LightEntity> entityList)
        {
            try
            {
                // Callers may pass null for the service; a new DDLService is created for this call
                // only.
                if (dataService == null)
                {
                    dataService = new DDLService();
                }

                if (entity == null)
                {
                    throw new ArgumentException("Entity is null.");
                }

                // The key has no ExcludePrimaryKeys suffix. For example, schema "ldm" and entity
                // "Customer" give "EntityAttributesKey.ldm.Customer".
                var lightAttribs = Common.GetItem(EntityAttributesKey + entity.Schema.Name + "." + entity.Name) as List<LightAttribute>;

                // This path caches every attribute with no primary key or group filter, under a
                // key that the filtered control paths do not use.
                if (lightAttribs == null)
                {
                    // Attributes are mapped straight from the service object, with no Cast and no
                    // filter, and each is tied to the given entity.
                    lightAttribs = dataService.Get<Entity>(entity.Id).Attributes.Select(s => new LightAttribute
                        {
                            Id = s.AttributeID,
                            Name = s.AttributeName,
                            Label = s.AttributeLabel,
                            EntityObject = entity
                        }).ToList();

                    Common.AddItemToCache(EntityAttributesKey + entity.Schema.Name + "." + entity.Name,
                                          lightAttribs,
                                          AttributesDependencyCacheKey);

                    // Returns null when the id is not among the entity's attributes, as the cached
                    // branch below also does.
                    return lightAttribs.FirstOrDefault(f => f.Id == attributeId);
                }
                return lightAttribs.FirstOrDefault(f => f.Id == attributeId);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return null;
            }
        }

        private List<LightAttribute> GetAttributesByEntityName(string schemaName, string entityName)
        {
            try
            {
                // Throws only when both names are empty. With just one name empty, the lookup
                // continues.
                if (string.IsNullOrEmpty(schemaName) && string.IsNullOrEmpty(entityName))
                {
                    throw new ArgumentException("Entity is null or empty.");
                }

                // If no entry in _entityList matches, entity is null and every LightAttribute
                // built below gets a null EntityObject.
                LightEntity entity = _entityList.AsParallel().FirstOrDefault(f =>
                    f.Schema.Name == schemaName && f.Name == entityName);

                _currentEntity = entity;

                // Same key layout as GetAttributesByEntityId, built from the given names rather
                // than from the found entity.
                List<LightAttribute> lightAttribs = 
                    Common.GetItem(EntityAttributesKey + schemaName + "." + entityName + "." + ExcludePrimaryKeys) as List<LightAttribute>;

                if (lightAttribs != null)
                {
                    return lightAttribs;
                }

                // Uses the same group-enabled and primary-key predicate as
                // GetAttributesByEntityId, evaluated as a parallel query and materialised into a
                // list.
                lightAttribs =
                    DdlInstance.Schemas[schemaName].Entities[entityName].Attributes.Cast<Attribute>().AsParallel()
                               .Where(a => 
                    
                    (ExcludePrimaryKeys && !a.IsPrimary && a.AttributeGroup.Enabled) || 
                    
                    (!ExcludePrimaryKeys && a.AttributeGroup.Enabled))
                               .Select(s =>
                                       new LightAttribute
                                           {
                                               Id = s.AttributeID,
                                               Name = s.AttributeName,
                                               Label = s.AttributeLabel,
                                               EntityObject = entity
                                           }
                                      ).ToList();

                // Cached even when the list is empty, under the key that was read above.
                Common.AddItemToCache(EntityAttributesKey + schemaName + "." + entityName + "." + ExcludePrimaryKeys, lightAttribs, AttributesDependencyCacheKey);

                return lightAttribs;
            }
            catch (Exception ex)
            {
                // Returning null makes LoadAttributes skip binding.
                LoggingManager.LogGalveVoSystemError(ex);
                return null;
            }
        }
    }
}
