/*
 * Stands in for an entity's history in a generated query, rendering as a call to one of the
 * entity's history table functions followed by the alias. The date pair picks the function: equal
 * dates give a point-in-time call, a MaxValue end gives a from-date call and a MaxValue start
 * gives a to-date call. Any other range gives a range call for a focus entity. A non-focus entity
 * instead calls the point-in-time function with the focus entity's log_date column, so each joined
 * row is read as of the focus row's log date.
 */
using System;
using System.Linq;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.IO;
using TALLENEX.TM.Framework.DDL.History;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    public class HistoryQueryEntity : QueryEntity
    {
        #region Properties

        /// <summary>
        /// This is the start of the history range represented by this entity
        /// </summary>
        protected DateTime _fromDate;

        /// <summary>
        /// This is the end of the history range represented by this entity
        /// </summary>
        protected DateTime _toDate;

        /// <summary>
        /// This is whether or not this history entity represents a snapshot
        /// </summary>
        public bool IsSnapshot
        {
            get
            {
                // Equal bounds mean a single instant; the point-in-time constructors pass the same
                // date twice.
                return (_fromDate == _toDate);
            }
        }

        /// <summary>
        /// Gets the from date
        /// </summary>
        public DateTime FromDate
        {
            get
            {
                return _fromDate;
            }
        }

        /// <summary>
        /// Gets the to date
        /// </summary>
        public DateTime ToDate
        {
            get
            {
                return _toDate;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// No focus entity is given, so IsFocus is true and a closed range renders as a range call.
        /// </summary>
        public HistoryQueryEntity(Entity entity, string alias, DateTime fromDate, DateTime toDate)
            : this(entity, alias, null, fromDate, toDate) { }

        public HistoryQueryEntity(Entity entity, string alias, QueryEntity focusQueryEntity, DateTime fromDate, DateTime toDate)
            : base(entity, alias, focusQueryEntity)
        {
            _fromDate = fromDate;

            _toDate = toDate;
        }

        public HistoryQueryEntity(Entity entity, DateTime fromDate, DateTime toDate)
            : this(entity, entity.EntityLabel, null, fromDate, toDate) { }

        public HistoryQueryEntity(Entity entity, DateTime atDate)
            : this(entity, entity.EntityLabel, null, atDate, atDate) { }

        public HistoryQueryEntity(Entity entity, string alias, DateTime atDate)
            : this(entity, alias, null, atDate, atDate) { }

        public HistoryQueryEntity(Entity entity, string alias, QueryEntity focusQueryEntity, DateTime atDate)
            : this(entity, alias, focusQueryEntity, atDate, atDate) { }
        #endregion

        #region Methods

        /// <summary>
        /// This is an implementation of IOutputable. This allows you to call ToString
        /// on this object to get the expression representation.
        /// </summary>
        /// <param name="output">The string buffer that will be appended during ToString / Write</param>
        public override void Write(Output output)
        {
            // Snapshot is tested first, so MaxValue for both dates renders a point-in-time call at
            // MaxValue rather than a from-date call.
            if (IsSnapshot)
            {
                output.Print(String.Format("[{0}].{1}('{2}') [{3}]",
                                            _entity.Schema.FullyQualifiedDatabaseObjectName, 
                                            _entity.HistoryByDateFunctionName,
                                            DBUtils.GetISODateTimeString(_toDate),
                                            this.Alias));
            }
            else
            {
                // An open end passes only the start date to the from-date function.
                if (_toDate == DateTime.MaxValue)
                {
                    output.Print(string.Format("[{0}].{1}('{2}') [{3}]", 
                                                _entity.Schema.FullyQualifiedDatabaseObjectName, 
                                                _entity.HistoryFromDateFunctionName,
                                                DBUtils.GetISODateTimeString(_fromDate), 
                                                this.Alias));
                }
                else if (_fromDate == DateTime.MaxValue)
                {
                    // Reached when the start is MaxValue and the end is not; only the end date is
                    // passed.
                    output.Print(string.Format("[{0}].{1}('{2}') [{3}]", 
                                                _entity.Schema.FullyQualifiedDatabaseObjectName, 
                                                _entity.HistoryToDateFunctionName, 
                                                DBUtils.GetISODateTimeString(_toDate), 
                                                this.Alias));
                }
                else
                {
                    // IsFocus is true when no focus entity was given, and only then are both dates
                    // written into a range call.
                    if (this.IsFocus)
                    {
                        output.Print(String.Format("[{0}].{1}('{2}', '{3}') [{4}]",
                                                    _entity.Schema.FullyQualifiedDatabaseObjectName, 
                                                    _entity.HistoryByRangeFunctionName, 
                                                    DBUtils.GetISODateTimeString(_fromDate),
                                                    DBUtils.GetISODateTimeString(_toDate), 
                                                    this.Alias));
                    }
                    else
                    {
                        // Here the focus entity is set, since IsFocus is false only when it is.
                        // Its alias qualifies log_date, for example "[f].log_date" for alias f, so
                        // the function is evaluated per focus row.
                        output.Print(String.Format("[{0}].{1}({2}) [{3}]",
                                                    _entity.Schema.FullyQualifiedDatabaseObjectName,
                                                    _entity.HistoryByDateFunctionName,
                                                    String.Format("[{0}].log_date", this._focusQueryEntity.Alias),
                                                    this.Alias));
                    }
                }
            }
        }

        #endregion
    }
}
