/*
 * Keeps the metadata model for composition tables by extending LogicalDataModelManager. AddEntity
 * gives each entity three bookkeeping columns. The AddAttribute override spreads further columns
 * over attribute groups of at most 300 each. CreateLatestView defines a "_latest" view over the
 * table whose name comes from the same normalised composition name.
 */
using TALLENEX.TM.Framework.DDL;
using System;
using System.Linq;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.TM.Framework.Metadata;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    public class CompositionDataModelManager : LogicalDataModelManager
    {
        /// <summary>
        /// Names of the bookkeeping columns that AddEntity adds to each composition entity.
        /// </summary>
        public static readonly string CompositionViewIdRowField = "composition_view_id";
        public static readonly string CompositionSourceRowIdField = "source_row_id";
		public static readonly string CompositionRowHashField = "row_hash";
        /// <summary>
        /// How many attributes a group may hold before the Entity overload of AddAttribute opens a
        /// new group.
        /// </summary>
        private const int COLUMNS_LIMIT_COUNT = 300;
		

        public CompositionDataModelManager(Schema schema) : base(schema)
        {
        }

        public CompositionDataModelManager(TALLENEX.TM.Framework.DDL.Repository repository) : base(repository)
        {
        }
        public CompositionDataModelManager(string schemaName) : base(schemaName)
        {
        }

        /// <summary>
        /// With no arguments, the manager works on the schema named cdm.
        /// </summary>
        public CompositionDataModelManager() : base ("cdm")
        {
        }

        public Entity AddEntity(string entityName)
        {
            // The physical name is normalised while the label keeps the caller's text. The key is an identity: a run's
            // rows are bulk inserted without it (CompositionEntityWriter).
            var entity = base.AddEntity(TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(entityName), true, true, true);
            entity.EntityLabel = entityName;
            // These calls pass a group, so they use the base group overload and skip the limit
            // check below. source_row_id is the only unique one of the three columns.
            AddAttribute(entity.AttributeGroups[0], CompositionSourceRowIdField, true, true, DataTypeEnum.Number, null, null, null);
            AddAttribute(entity.AttributeGroups[0], CompositionViewIdRowField, true, false, DataTypeEnum.Number, null, null, null);
			AddAttribute(entity.AttributeGroups[0], CompositionRowHashField, true, false, DataTypeEnum.Text, null, null, null);
            return entity;
        }
        public override TALLENEX.TM.Framework.DDL.Attribute AddAttribute(
            Entity entity,
            string attributeName,
            bool mandatory,
            bool isUnique,
            DataTypeEnum dataTypeID,
            long? length,
            long? precision,
            long? scale)
        {
            // New attributes always go to the group with the highest Ordinal, so earlier groups
            // are never refilled.
            var targetGroup = entity.AttributeGroups.FirstOrDefault(ag => ag.Ordinal == entity.AttributeGroups.Max(agm => agm.Ordinal));
            if (targetGroup == null)
            {
                targetGroup = AddAttributeGroup(entity, entity.EntityName + "_0");
            }
            if (targetGroup.Attributes.Count >= COLUMNS_LIMIT_COUNT)
            {
                // The suffix is the current group count: with groups sales_0 and sales_1, and
                // sales_1 full, the new group is sales_2.
                targetGroup = AddAttributeGroup(entity, string.Format("{0}_{1}", entity.EntityName, entity.AttributeGroups.Count));
            }
            return base.AddAttribute(targetGroup, attributeName, mandatory, isUnique, dataTypeID, length, precision, scale);
        }

        public void CreateLatestView(string compositionName, List<string> compositionStructure) {
            // Nothing to select means no view is created.
            if (compositionStructure == null || compositionStructure.Count == 0) {
                return;
            }
            var viewName = DBUtils.ToDatabaseObjectName(compositionName + "_latest");
            var q_structure = string.Join("," + Environment.NewLine, compositionStructure);
            // For schema cdm and columns a and b, this gives "select a, b from [cdm].[<normalised
            // name>]", split over lines. The expressions are inserted as given.
            var definition = string.Format("select \r\n {0} \r\n from [{1}].[{2}]",
				q_structure, 
				Schema.SchemaName, 
				DBUtils.ToDatabaseObjectName(compositionName));
            base.CreateView(viewName, definition);
        }
	}
}
