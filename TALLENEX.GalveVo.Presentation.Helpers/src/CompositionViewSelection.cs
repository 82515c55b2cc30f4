/*
 * Builds selection items for composition views. Each view row from the composition service is
 * joined with its composition rule to get the name and alternate id. Rows whose rule cannot be
 * loaded are dropped. The filtered and distinct lookups both rebuild this full list and then work
 * on it in memory, costing one rule lookup per view row on every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Service.Composition;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class CompositionViewSelection
    {
        private static LogicEngineAdmin s_lea;
        private static LogicEngineAdmin Lea
        {
            get
            {
                // Created on first read and shared through the static field. Setting it to null
                // makes the next read build a fresh instance.
                return s_lea ?? (s_lea = new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));
            }

            set { s_lea = value; }
        }

        public static List<CompositionViewSelection> GetAllCompositionViews()
        {
            var vdps = new List<CompositionViewSelection>();

            using (SimpleDataAccess simpleDataAcces = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                CompositionService cmd = new CompositionService();
                var vdpDatatable = cmd.GetCompositionViews(null, simpleDataAcces);

                foreach (DataRow row in vdpDatatable.Rows)
                {
                    // The unboxing casts below need composition_version_id and composition_view_id
                    // to hold bigint and create_date to hold datetime. A nullable note or label
                    // goes through DBUtils instead.
                    int compositionId = Convert.ToInt32(row["composition_id"]);
                    var mgr = new CompositionRuleManager();
                    var compositionRule = mgr.GetCompositionRule(compositionId);

                    if (compositionRule != null)
                    {
                        // CompositionId comes from the rule's AlternateId, not from the
                        // composition_id column. Both the filter and the comparer below match on
                        // this value.
                        var vdp = new CompositionViewSelection
                        {
                            VersionedCompositionId = (long)row["composition_version_id"],
                            ViewCreationDate = (DateTime)row["create_date"],
                            CompositionViewId = (long)row["composition_view_id"],
                            CompositionName = compositionRule.CompositionName,
                            RunNote = DBUtils.GetDBNullableValueString(row["note"]),
                            Label = DBUtils.GetDBNullableValueString(row["label"]),
                            CompositionId = compositionRule.AlternateId
                        };
                        vdps.Add(vdp);
                    }
                }
                Lea = null; //have to terminate connection
            }
            return vdps;
        }

        public static List<CompositionViewSelection> GetAllCompositionViewsByCompositionId(long compositionId)
        {
            var vdps = GetAllCompositionViews();
            // Keeps only views whose alternate id matches and orders them newest first. Of two
            // views created on different days, the later one ends up at index 0.
            var filteredVdps = from comp in vdps.Cast<CompositionViewSelection>() where comp.CompositionId == compositionId orderby comp.ViewCreationDate descending select comp;
            return filteredVdps.ToList();
        }
        
        public static List<CompositionViewSelection> GetAllDistinctCompositionViews()
        {
            var distinctCompositions = GetAllCompositionViews().Distinct(new CompositionViewComparer());
            return distinctCompositions.ToList();
        }

        /// <summary>
        /// A wrapper to compare by the compositions name and id 
        /// </summary>
        public class CompositionViewComparer : IEqualityComparer<CompositionViewSelection>
        {
            // Compositions are equal if their names and ids are equal.
            public bool Equals(CompositionViewSelection x, CompositionViewSelection y)
            {
                // All views of one composition share its name and id, so Distinct keeps the first
                // view it meets for each composition.
                return x.CompositionId == y.CompositionId && x.CompositionName == y.CompositionName;
            }

            // If Equals() returns true for a pair of objects 
            // then GetHashCode() must return the same value for these objects.

            public int GetHashCode(CompositionViewSelection obj)
            {
                // This returns the comparer instance's own hash, which is identical for every
                // argument. Every item therefore lands in one bucket, and Equals alone decides
                // which items are duplicates.
                return base.GetHashCode();
            }
        }

        public long CompositionId
        {
            get;
            set;
        }

        public long VersionedCompositionId
        {
            get;
            set;
        }

        public string CompositionName
        {
            get;
            set;
        }

        public DateTime ViewCreationDate
        {
            get;
            set;
        }

        public long CompositionViewId
        {
            get;
            set;
        }

        public string RunNote
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }
    }
}
