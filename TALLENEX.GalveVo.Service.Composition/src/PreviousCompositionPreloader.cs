/*
 * Builds a memory block named "PreviousComposition" that holds the rows of the last composition
 * view for a rule, so logic rules can read earlier results by source row id. PreloadData opens a
 * connection from the DDL service, finds the previous view id and the composition entity in the
 * "cdm_hdm" schema, and runs a stored procedure that returns that view. Each returned row becomes
 * a column-name-to-value dictionary stored under its composition source row id. When there is no
 * previous view or no matching entity, it returns null instead of an empty block. Execute is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;


namespace TALLENEX.GalveVo.Service.Composition
{
    public class PreviousCompositionPreloader : IExtensibleRule
    {
        public string MemoryBlockName
        {
            get { return "PreviousComposition"; }
        }

        public MemoryBlock PreloadData(ILogicRule logicRule)
        {
            DDLService ddlService = new DDLService();
            using (SimpleDataAccess dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                MemoryBlock memoryCacheBlock = new MemoryBlock();
                memoryCacheBlock.Name = MemoryBlockName;
                memoryCacheBlock.PreloadedData = new SortedList<long, Dictionary<string, object>>();

                CompositionRule rule = new CompositionRule((LogicRule)logicRule);
                // The lookup reuses the connection held by dal, so it runs on the same connection
                // as the stored procedure below.
                long previousCompositionViewId = CompositionCore.GetPreviousCompositionViewId(rule.MasterRuleId, false, dal.Connection);

                // A view id of 0 means no earlier composition exists for the master rule, so there
                // is no block to preload.
                if (previousCompositionViewId == 0)
                {
                    return null;
                }

                // The entity is matched by its label against the rule's composition name, but its
                // Name is what goes into the procedure parameter.
                Entity compositionEntity = ddlService.Schemas["cdm_hdm"].Entities.FirstOrDefault(e => e.EntityLabel == rule.CompositionName);

                if (compositionEntity == null)
                {
                    return null;
                }

                string procedureName = "cdm.get_composition_view";

                using (SqlCommand cmd = new SqlCommand(procedureName, dal.Connection))
                {
                    // A timeout of 0 lets the procedure run without a time limit, since a whole
                    // view may be read.
                    cmd.CommandTimeout = 0;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@composition_view_id", SqlDbType.BigInt).Value = previousCompositionViewId;
                    // The entity name is passed already schema-qualified and bracketed, for
                    // example "[cdm_hdm].[orders]" when the entity's Name is "orders".
                    cmd.Parameters.Add("@composition_entity_name", SqlDbType.NVarChar).Value = "[cdm_hdm].[" + compositionEntity.Name + "]";

                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                long compositionSourceRowId = 0;
                                Dictionary<string, object> values = new Dictionary<string, object>();

                                for (int i = 0; i < rdr.FieldCount; i++)
                                {
                                    // Database nulls are stored as null rather than DBNull, so
                                    // readers of the block only need a null check.
                                    values.Add(rdr.GetName(i), rdr.IsDBNull(i) ? null : rdr.GetValue(i));

                                    // The source row id is taken from whichever column carries the
                                    // composition source row id field name; a row without that
                                    // column keeps the key 0.
                                    if (rdr.GetName(i) == CompositionDataModelManager.CompositionSourceRowIdField)
                                    {
                                        compositionSourceRowId = rdr.GetInt64(i);
                                    }
                                }
                                // SortedList.Add throws on a duplicate key, so two rows with the
                                // same source row id, or two rows without one, end the preload
                                // with an exception.
                                memoryCacheBlock.PreloadedData.Add(compositionSourceRowId, values);
                            }
                        }
                    }
                }
                return memoryCacheBlock;
            }
        }

        /// <summary>
        /// This rule only supplies preloaded data and cannot be executed as a rule; any call throws
        /// NotSupportedException.
        /// </summary>
        public string Execute(ILogicRule logicRule, IList<object> parameters, object executionEngine)
        {
            throw new NotSupportedException();
        }
    }
}
