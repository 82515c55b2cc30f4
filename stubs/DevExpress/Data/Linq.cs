// Stands in for DevExpress.Data.Linq: LinqServerModeDataSource, a data source control whose rows come from
// the IQueryable its Selecting handler supplies (or from the ContextTypeName/TableName pair); the bound control
// reads the query's rows.
using System;
using System.Collections;
using System.Linq;
using System.Web.UI;

namespace DevExpress.Data.Linq
{
    public class LinqServerModeDataSourceSelectEventArgs : EventArgs
    {
        public IQueryable QueryableSource { get; set; }
        public string KeyExpression { get; set; }
        public string DefaultSorting { get; set; }
    }

    public class LinqServerModeDataSource : DataSourceControl
    {
        LinqServerModeDataSourceView view;

        public event EventHandler<LinqServerModeDataSourceSelectEventArgs> Selecting;

        public string ContextTypeName { get; set; }
        public string TableName { get; set; }
        public string DefaultSorting { get; set; }
        public bool EnableDelete { get; set; }
        public bool EnableInsert { get; set; }
        public bool EnableUpdate { get; set; }

        protected override DataSourceView GetView(string viewName)
        {
            return view ?? (view = new LinqServerModeDataSourceView(this));
        }

        protected override System.Collections.ICollection GetViewNames()
        {
            return new[] { "DefaultView" };
        }

        /// <summary>The query: from Selecting, else the TableName property of a new ContextTypeName instance.</summary>
        internal IQueryable GetQuery()
        {
            var args = new LinqServerModeDataSourceSelectEventArgs { DefaultSorting = DefaultSorting };
            if (Selecting != null)
                Selecting(this, args);
            if (args.QueryableSource != null)
                return args.QueryableSource;
            if (string.IsNullOrEmpty(ContextTypeName) || string.IsNullOrEmpty(TableName))
                return Enumerable.Empty<object>().AsQueryable();
            var type = System.Web.Compilation.BuildManager.GetType(ContextTypeName, true);
            var context = Activator.CreateInstance(type);
            var table = type.GetProperty(TableName).GetValue(context, null);
            return ((IEnumerable)table).AsQueryable();
        }
    }

    sealed class LinqServerModeDataSourceView : DataSourceView
    {
        readonly LinqServerModeDataSource owner;

        public LinqServerModeDataSourceView(LinqServerModeDataSource owner) : base(owner, "DefaultView")
        {
            this.owner = owner;
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            return owner.GetQuery();
        }
    }
}

namespace DevExpress.Data.Linq.Helpers
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}
