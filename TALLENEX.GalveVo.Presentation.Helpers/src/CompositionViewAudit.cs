/*
 * Holds one recorded change to a cell of a composition view: the view id, source row id, column
 * name, user, time and new value. GetAudits resolves the view to its composition and finds the
 * column's composition attribute through the composition rule. It then maps each audit row from
 * the composition service into one of these objects. GetOverrideAudits asks the override service
 * for the override applied to that cell instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.TM.Framework.DDL;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class CompositionViewAudit
    {
        public DateTime DateTime
        {
            get;
            set;
        }

        public long CompositionViewId
        {
            get;
            set;
        }

        public long SourceRowId
        {
            get;
            set;
        }

        public string ColumnName
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string ChangeToValue
        {
            get;
            set;
        }

        public static List<CompositionViewAudit> GetAudits(long compositionViewId, long sourceRowId, string columnName)
        {
            CompositionService cs = new CompositionService();
            DDLService ddl = new DDLService();

            List<CompositionViewAudit> audits = new List<CompositionViewAudit>();
            using (SimpleDataAccess dataAccess = new SimpleDataAccess((SqlConnection)ddl.DataContext.Connection))
            {
                // The view id is first resolved to its composition id on the same connection,
                // because the rule and its columns are looked up by composition.
                long compositionId = cs.GetCompositionId(compositionViewId, dataAccess.Connection);

                TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRuleManager mgr = new TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRuleManager();
                TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRule compositionRule = mgr.GetCompositionRule(Convert.ToInt32(compositionId));

                // The column is matched by exact, case-sensitive name, and the first match wins.
                TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRuleColumn column = compositionRule.Columns.Where(c => c.Name == columnName).FirstOrDefault();

                // A missing column, or one without a composition attribute name, throws instead of
                // returning an empty list, since the audit query needs that attribute name.
                if (column == null || string.IsNullOrEmpty(column.CompositionAttributeName))
                {
                    throw new Exception(string.Format("Column: '{0}' Not found in the composition or invalid.", columnName));
                }

                DataTable dtAudits = cs.GetAudits(compositionRule.CompositionName, compositionViewId, sourceRowId, column.CompositionAttributeName, ddl);

                foreach (DataRow row in dtAudits.Rows)
                {
                    CompositionViewAudit cva = new CompositionViewAudit();
                    // The view, row and column on each audit are copied from the arguments, not
                    // read from the row. A NULL value becomes an empty string through
                    // Convert.ToString.
                    cva.SourceRowId = sourceRowId;
                    cva.ChangeToValue = Convert.ToString(row["value"]);
                    cva.ColumnName = columnName;
                    cva.CompositionViewId = compositionViewId;
                    cva.DateTime = Convert.ToDateTime(row["datetime"]);
                    cva.UserName = Convert.ToString(row["user_id"]);
                    audits.Add(cva);
                }
            }

            return audits;
        }

        /// <summary>
        /// Gets the over ride audits.
        /// </summary>
        /// <param name="compositionViewId">The composition view id.</param>
        /// <param name="sourceRowId">The source row id.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        public static GetColumnOverrideResponse GetOverrideAudits(long compositionViewId, long sourceRowId, string columnName)
        {
            GetColumnOverrideResponse overrides;
            try
            {
                OverrideService overrideService = new OverrideService();
                overrides = overrideService.GetColumnAppliedOverride(new GetColumnOverrideRequest
                {
                    CompositionViewId = compositionViewId,
                    SourceRowId = sourceRowId,
                    CompositionColumnName = columnName
                });
            }
            catch (Exception ex)
            {
                // Any exception from the override service is logged and turned into a null return,
                // so callers must check for null.
                LoggingManager.LogGalveVoSystemError(ex);
                return null;
            }

            return overrides;
        }
    }
}
