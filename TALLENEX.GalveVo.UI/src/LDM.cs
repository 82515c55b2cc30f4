/*
 * Builds the metadata lists that UI pickers show, drawn from the LDM schema and the source
 * schemas. GetBranch wraps one metadata-service call, and its three parameterless variants fix the
 * schema to "LDM" and preset which levels to include. The obsolete helpers read the session's DDL
 * manager and flatten its entities, attribute groups and attributes into SimpleRuleListParent or
 * MetadataObjectView rows. Some lists start with a fixed first row and are then sorted, so that
 * row lands wherever the sort puts it. Apart from the connection string read at type load, no
 * state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.UI;


namespace TALLENEX.GalveVo.UI
{
    public class LDM
    {
        /// <summary>
        /// Evaluated once, when the type is first used; if DDLService throws here, the type
        /// initializer fails and every later use of LDM raises TypeInitializationException.
        /// </summary>
        static readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// Each flag tells the metadata service whether to include that level of the schema &gt;
        /// entity &gt; attribute group &gt; attribute hierarchy. A fresh MetadataService is created
        /// on every call, and only the Nodes list of its response is returned.
        /// </summary>
        public static List<Node> GetBranch(string schema, bool includeSchemaLevel, bool includeEntityLevel, bool includeAttributeGroupLevel, bool includeAttributeLevel)
        {
            GetBranchRequest request = new GetBranchRequest
            {
                SchemaName = schema,
                IncludeSchemaLevel = includeSchemaLevel,
                IncludeEntityLevel = includeEntityLevel,
                IncludeAttributeGroupLevel = includeAttributeGroupLevel,
                IncludeAttributeLevel = includeAttributeLevel
            };

            return new Framework.Metadata.Service.MetadataService().GetBranch(request).Nodes;
        }

        public static List<Node> GetLDMBranchWithoutSchema()
        {
            // The schema level is left out, while the entity, attribute-group and attribute levels
            // are all included.
            return GetBranch("LDM", false, true, true, true);
        }

        public static List<Node> GetLDMBranchWithoutAttributes()
        {
            // Schema and entity levels only, with no attribute groups or attributes.
            return GetBranch("LDM", true, true, false, false);
        }

        public static List<Node> GetBranchWithAttributes()
        {
            return GetBranch("LDM", true, true, true, true);
        }

        /// <summary>
        /// get List of Entities and Attribute Groups  in format Eg. "121 > 41" (structure defined by classes SimpleRuleListParent & SimpleListRenderer)
        /// </summary>
        [Obsolete("Moved to MetadataHelper")]
        public List<SimpleRuleListParent> GetEntitiesAGListAllCustom()
        {
            // Placeholder row with id 0 and name "0" that stands for a custom choice. After the
            // sort it is not guaranteed to stay first.
            SimpleRuleListParent firstOption = new SimpleRuleListParent();
            firstOption.RuleId = 0;
            firstOption.RuleName = "0";
            firstOption.RuleLabel = "<..Custom..>";

            List<SimpleRuleListParent> _entRuleList = new List<SimpleRuleListParent>();
            _entRuleList.Add(firstOption);

            // Unlike the other list builders, this loop takes every LDM entity, including disabled
            // ones.
            foreach (Entity entity in SessionCommon.DdlManagerInstance.LDM.Entities)
            {
                SimpleRuleListParent rule = new SimpleRuleListParent();
                rule.RuleId = (int)entity.EntityID;
                rule.RuleName = entity.EntityID.ToString();
                rule.RuleLabel = entity.EntityName;
                _entRuleList.Add(rule);

                // Each attribute group row gets RuleId set to the group's own ID and RuleName set
                // to the pair, e.g. entity 121 and group 41 give "121 > 41". An entity row and a
                // group row can therefore share a RuleId, and only RuleName tells them apart.
                foreach (AttributeGroup aGroup in entity.AttributeGroups)
                {
                    SimpleRuleListParent strule = new SimpleRuleListParent();
                    strule.RuleId = (int)aGroup.AttributeGroupID;
                    strule.RuleName = entity.EntityID.ToString() + " > " + aGroup.AttributeGroupID.ToString();
                    strule.RuleLabel = entity.EntityName + " > " + aGroup.AttributeGroupName; ;
                    _entRuleList.Add(strule);
                }
            }
            // Orders the whole list by RuleLabel using culture-sensitive string comparison, so the
            // final order follows the labels, not the order in which rows were added.
            if (_entRuleList.Count > 0)
                _entRuleList.Sort(delegate(SimpleRuleListParent a, SimpleRuleListParent b) { return a.RuleLabel.CompareTo(b.RuleLabel); });

            return _entRuleList;
        }

        [Obsolete("Moved to MetadataHelper")]
        public static List<MetadataObjectView> GetEntitiesAGSourceListAllCustom()
        {
            List<MetadataObjectView> result = new List<MetadataObjectView>();
            // Only enabled LDM entities, ordered by label. Each is expanded together with its
            // attribute groups (includeAttributeGroups true, isSource false).
            var ldmEntities = SessionCommon.DdlManagerInstance.LDM.Entities.Where(e => e.Enabled).OrderBy(e => e.EntityLabel);
            foreach (Entity entity in ldmEntities)
            {
                result.AddRange(GetEntitiesView(entity, true, false));
            }
            // Source schemas come after the whole LDM block, each ordered by schema label and then
            // by entity label. Source entities get entity rows only, and the combined list is not
            // sorted again.
            var sourceSchemas = SessionCommon.DdlManagerInstance.SourceSchemas.OrderBy(s => s.SchemaLabel);
            foreach (Schema schema in sourceSchemas)
            {
                var sourceEntities = schema.Entities.Where(e => e.Enabled).OrderBy(e => e.EntityLabel);
                foreach (Entity entity in sourceEntities)
                {
                    result.AddRange(GetEntitiesView(entity, false, true));
                }
            }
            return result;
        }

        [Obsolete("Moved to MetadataHelper")]
        private static List<MetadataObjectView> GetEntitiesView(Entity entity, bool includeAttributeGroups, bool isSource)
        {
            List<MetadataObjectView> result = new List<MetadataObjectView>();
            
            MetadataObjectView entityObject = new MetadataObjectView();
            entityObject.ObjectId = entity.EntityID;
            entityObject.ObjectName = entity.EntityName;
            entityObject.ObjectLabel = entity.EntityLabel;

            entityObject.ObjectFullName = entity.FullName;
            // The LDM case upper-cases the schema label, e.g. "ldm" with "Customer" gives
            // "LDM.Customer". The source case keeps the label as is and inserts ".SOURCE", e.g.
            // "Crm.SOURCE.Customer".
            entityObject.ObjectFullLabel = string.Format("{0}.{1}",
               isSource ? entity.Schema.SchemaLabel + ".SOURCE" : entity.Schema.SchemaLabel.ToUpper(),
               entity.EntityLabel);

            entityObject.ObjectType = ObjectViewType.Entity;

            result.Add(entityObject);

            // Two early returns leave only the entity row: when groups are not requested, and when
            // the entity is a source entity even if groups were requested.
            if (!includeAttributeGroups)
            {
                return result;
            }
            // do not load AGs for source entities
            if (isSource)
            {
                return result;
            }

            // Group rows follow their entity row in the entity's own group order. Their full label
            // has three parts and an upper-cased schema, e.g. "LDM.Customer.Address".
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                MetadataObjectView agObject = new MetadataObjectView();
                agObject.ObjectId = ag.AttributeGroupID;
                agObject.ObjectName = ag.AttributeGroupName;
                agObject.ObjectLabel = ag.AttributeGroupLabel;

                agObject.ObjectFullName = ag.FullName;
                agObject.ObjectFullLabel = string.Format("{0}.{1}.{2}",
                    ag.Entity.Schema.SchemaLabel.ToUpper(),
                    ag.Entity.EntityLabel,
                    ag.AttributeGroupLabel);

                agObject.ObjectType = ObjectViewType.AttributeGroup;

                result.Add(agObject);
            }

            return result;
        }

        /// <summary>
        /// get List of Entities  in format Eg. "121" (structure defined by classes SimpleRuleListParent & SimpleListRenderer)
        /// </summary>
        [Obsolete("Moved to MetadataHelper")]
        public List<SimpleRuleListParent> GetEntitiesListAllCustom()
        {
            SimpleRuleListParent firstOption = new SimpleRuleListParent();
            firstOption.RuleId = 0;
            firstOption.RuleName = "0";
            firstOption.RuleLabel = "<..Custom..>";

            List<SimpleRuleListParent> ent = new List<SimpleRuleListParent>();
            ent.Add(firstOption);

            // Result order is the custom placeholder, then enabled LDM entities labelled
            // "LDM.<label>", then enabled source entities schema by schema. Nothing is sorted
            // afterwards, so the placeholder stays first.
            foreach (Entity entity in SessionCommon.DdlManagerInstance.LDM.Entities.Where(e => e.Enabled))
            {
                SimpleRuleListParent rule = new SimpleRuleListParent();
                rule.RuleId = (int)entity.EntityID;
                rule.RuleName = entity.EntityID.ToString();
                rule.RuleLabel = "LDM." + entity.EntityLabel;
                ent.Add(rule);
            }

            foreach (Schema schema in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                foreach (Entity entity in schema.Entities.Where(e => e.Enabled))
                {
                    SimpleRuleListParent rule = new SimpleRuleListParent();
                    rule.RuleId = (int)entity.EntityID;
                    rule.RuleName = entity.EntityID.ToString();
                    // A schema labelled "Crm" and an entity labelled "Customer" give
                    // "Crm.SOURCE.Customer".
                    rule.RuleLabel = schema.SchemaLabel + ".SOURCE." + entity.EntityLabel.ToString();
                    ent.Add(rule);
                }
            }
            return ent;
        }

        [Obsolete("Moved to MetadataHelper")]
        public List<SimpleRuleListParent> GetLDMAttributesForSelEntity(long selEntityId)
        {
            // Every added row takes the current count as its SortString before count is
            // incremented, so SortString records insertion position: the entity row is "0", its
            // first group "1", and that group's first attribute "2".
            int count = 0;

            List<SimpleRuleListParent> _ent = new List<SimpleRuleListParent>();
            // If the ID is not found among LDM entities, the null check below skips everything and
            // an empty list is returned.
            Entity _dataEntity = SessionCommon.DdlManagerInstance.LDM.Entities.GetByID(selEntityId);
            // Any exception while building rows is swallowed, and the caller receives whatever
            // rows were added before it.
            try
            {
                if (_dataEntity != null)
                {
                    SimpleRuleListParent rule = new SimpleRuleListParent();
                    rule.Schema = "LDM";
                    // ParentName is set on the entity row and on attribute rows. Group rows leave
                    // it unset.
                    rule.ParentName = "LDM";
                    rule.SchemaImage = "images/data.png";
                    rule.ShowSchema = true;
                    rule.SortString = count.ToString();
                    rule.RuleId = Convert.ToInt32(_dataEntity.EntityID);
                    rule.RuleName = rule.Schema + "." + _dataEntity.EntityName.ToString();
                    rule.RuleLabel = _dataEntity.EntityLabel;
                    rule.ImageName = "images/data.png";
                    // RuleType is "X" for entity and group rows and "A" for attribute rows.
                    rule.RuleType = "X";
                    rule.ParamCount = 0;
                    _ent.Add(rule);
                    count++;

                    foreach (AttributeGroup _dataAG in _dataEntity.AttributeGroups)
                    {
                        SimpleRuleListParent ruleAG = new SimpleRuleListParent();
                        ruleAG.Schema = "LDM";
                        ruleAG.SchemaImage = "images/data.png";
                        ruleAG.ShowSchema = true;
                        ruleAG.SortString = count.ToString();
                        ruleAG.RuleId = Convert.ToInt32(_dataAG.AttributeGroupID);
                        ruleAG.RuleName = rule.Schema + "." + _dataEntity.EntityName.ToString() + "." + _dataAG.AttributeGroupName.ToString();
                        ruleAG.RuleLabel = _dataAG.AttributeGroupLabel;
                        ruleAG.ImageName = "images/components.png";
                        ruleAG.RuleType = "X";
                        ruleAG.ParamCount = 0;
                        _ent.Add(ruleAG);
                        count++;

                        // Attributes are ordered by label within each group, while the groups
                        // themselves keep the entity's stored order.
                        foreach (TALLENEX.TM.Framework.DDL.Attribute _dataAttr in _dataAG.Attributes.OrderBy(aga => aga.AttributeLabel))
                        {
                            SimpleRuleListParent ruleAttr = new SimpleRuleListParent();
                            ruleAttr.Schema = "LDM";
                            // An attribute's ParentName and RuleName name the entity, not its
                            // group, e.g. "LDM.Customer" and "LDM.Customer.Email". Two groups
                            // holding attributes with the same name would therefore yield
                            // identical RuleNames.
                            ruleAttr.ParentName = rule.Schema + "." + _dataEntity.EntityName.ToString();
                            ruleAttr.SchemaImage = "images/data.png";
                            ruleAttr.ShowSchema = true;
                            ruleAttr.SortString = count.ToString();
                            ruleAttr.RuleId = Convert.ToInt32(_dataAttr.AttributeID);
                            ruleAttr.RuleName = rule.Schema + "." + _dataEntity.EntityName.ToString() + "." + _dataAttr.AttributeName.ToString();
                            ruleAttr.RuleLabel = _dataAttr.AttributeLabel;
                            ruleAttr.ImageName = "images/component.png";
                            ruleAttr.RuleType = "A";
                            ruleAttr.ParamCount = 0;
                            _ent.Add(ruleAttr);
                            count++;
                        }
                    }
                }
            }
            catch { }
            return _ent;
        }

        [Obsolete("Moved to MetadataHelper")]
        public List<SimpleRuleListParent> GetEntitySchemas()
        {
            int count = 0;
            List<SimpleRuleListParent> _sch = new List<SimpleRuleListParent>();

            // The fixed LDM row is added before the source schemas and is placed by the final sort
            // like any other row.
            SimpleRuleListParent rule0 = new SimpleRuleListParent();
            rule0.RuleId = count;
            rule0.RuleName = "LDM";
            rule0.ImageName = "images/data.png";
            _sch.Add(rule0);
            count++;

            foreach (Schema _schema in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                SimpleRuleListParent rule = new SimpleRuleListParent();
                rule.RuleId = count;
                // Source schema names are upper-cased with the current culture, so they sort
                // alongside the literal "LDM" without case differences deciding the order.
                rule.RuleName = _schema.SchemaName.ToUpper();
                rule.ImageName = "images/data_into.png";
                _sch.Add(rule);
            }

            // Rows are sorted by RuleName, so the LDM row and the source schemas are interleaved
            // alphabetically.
            if (_sch.Count > 0)
                _sch.Sort(delegate(SimpleRuleListParent a, SimpleRuleListParent b) { return a.RuleName.CompareTo(b.RuleName); });
            return _sch;
        }

        [Obsolete("Moved to MetadataHelper")]
        public List<SimpleRuleListParent> GetRuleBuilderSchemas()
        {
            int count = 0;
            List<SimpleRuleListParent> _sch = new List<SimpleRuleListParent>();

            SimpleRuleListParent rule0 = new SimpleRuleListParent();
            rule0.RuleId = count;
            rule0.RuleName = "LDM";
            rule0.ImageName = "images/data.png";
            _sch.Add(rule0);
            count++;

            foreach (Schema _schema in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                SimpleRuleListParent rule = new SimpleRuleListParent();
                rule.RuleId = count;
                rule.RuleName = _schema.SchemaName.ToUpper();
                rule.ImageName = "images/data_into.png";
                _sch.Add(rule);
            }
            count++;

            // A fixed "RULES" entry is added after the schemas. Like the others, it is placed by
            // the sort on RuleName that follows, not by insertion order.
            SimpleRuleListParent ruleRULES = new SimpleRuleListParent();
            ruleRULES.RuleId = count;
            ruleRULES.RuleName = "RULES";
            ruleRULES.ImageName = "images/gears.png";
            _sch.Add(ruleRULES);

            if (_sch.Count > 0)
                _sch.Sort(delegate(SimpleRuleListParent a, SimpleRuleListParent b) { return a.RuleName.CompareTo(b.RuleName); });
            return _sch;
        }
    }
}
