// Stands in for SQL Server Management Objects (SMO): tables with their columns, indexes and
// foreign keys. A table read from the database loads these from the catalog views; Create, Alter
// and Drop send the matching CREATE/ALTER/DROP statements over the connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum IndexKeyType
    {
        None,
        DriPrimaryKey,
        DriUniqueKey
    }

    /// <summary>
    /// A table or view with columns and indexes.
    /// </summary>
    public abstract class TableViewBase : ScriptSchemaObjectBase
    {
        private ColumnCollection _columns;
        private IndexCollection _indexes;

        protected TableViewBase(Database parent, string name, string schema, bool exists) : base(parent, name, schema, exists) { }

        public ColumnCollection Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new ColumnCollection();
                    if (Exists)
                    {
                        LoadColumns(_columns);
                    }
                }
                return _columns;
            }
        }

        public IndexCollection Indexes
        {
            get
            {
                if (_indexes == null)
                {
                    _indexes = new IndexCollection();
                    if (Exists)
                    {
                        LoadIndexes(_indexes);
                    }
                }
                return _indexes;
            }
        }

        protected virtual void LoadColumns(ColumnCollection columns)
        {
        }

        protected virtual void LoadIndexes(IndexCollection indexes)
        {
        }
    }

    public class Table : TableViewBase
    {
        private ForeignKeyCollection _foreignKeys;

        public Table(Database parent, string name, string schema) : this(parent, name, schema, false) { }

        internal Table(Database parent, string name, string schema, bool exists) : base(parent, name, schema, exists) { }

        protected override string ObjectKeyword
        {
            get { return "TABLE"; }
        }

        public ForeignKeyCollection ForeignKeys
        {
            get
            {
                if (_foreignKeys == null)
                {
                    _foreignKeys = new ForeignKeyCollection();
                    if (Exists)
                    {
                        LoadForeignKeys(_foreignKeys);
                    }
                }
                return _foreignKeys;
            }
        }

        /// <summary>
        /// CREATE TABLE with every column and the primary and unique key constraints, then CREATE
        /// INDEX for the other indexes.
        /// </summary>
        public void Create()
        {
            // Only columns and primary and unique keys go into the statement; foreign keys already
            // in ForeignKeys are not sent, unlike SMO, whose Table.Create creates them as well.
            List<string> definitions = Columns.Select(c => c.Definition).ToList();
            definitions.AddRange(Indexes.Where(i => i.IndexKeyType != IndexKeyType.None).Select(i => i.ConstraintDefinition));
            Parent.Execute(string.Format("CREATE TABLE {0} (\r\n    {1}\r\n)", QuotedName, string.Join(",\r\n    ", definitions.ToArray())));
            foreach (Index index in Indexes.Where(i => i.IndexKeyType == IndexKeyType.None))
            {
                Parent.Execute(index.CreateIndexStatement);
            }
            Exists = true;
            foreach (Column column in Columns)
            {
                column.Exists = true;
            }
            foreach (Index index in Indexes)
            {
                index.Exists = true;
            }
            Parent.Tables.Created(this);
        }

        /// <summary>
        /// Adds to the database the columns and indexes added to this table since it was read or
        /// created.
        /// </summary>
        public void Alter()
        {
            // Only columns and indexes not yet in the database are added; changes to existing
            // columns, such as type, nullability or default, are not sent, whereas SMO's Alter
            // also scripts changed properties of existing columns.
            foreach (Column column in Columns.Where(c => !c.Exists).ToList())
            {
                Parent.Execute(string.Format("ALTER TABLE {0} ADD {1}", QuotedName, column.Definition));
                column.Exists = true;
            }
            foreach (Index index in Indexes.Where(i => !i.Exists).ToList())
            {
                Parent.Execute(index.IndexKeyType == IndexKeyType.None
                    ? index.CreateIndexStatement
                    : string.Format("ALTER TABLE {0} ADD {1}", QuotedName, index.ConstraintDefinition));
                index.Exists = true;
            }
        }

        public override void Drop()
        {
            base.Drop();
            Parent.Tables.Dropped(this);
        }

        public void RebuildIndexes(int fillFactor)
        {
            Parent.Execute(string.Format("ALTER INDEX ALL ON {0} REBUILD WITH (FILLFACTOR = {1})", QuotedName, fillFactor));
        }

        private KeyValuePair<string, object> TableParameter
        {
            get { return Sql.Parameter("@table", QuotedName); }
        }

        protected override void LoadColumns(ColumnCollection columns)
        {
            Parent.Query(
                @"SELECT c.name, ty.name, c.max_length, c.precision, c.scale, c.is_nullable, c.is_identity, dc.name, dc.definition,
                    CASE WHEN EXISTS (SELECT 1 FROM sys.index_columns ic JOIN sys.indexes i ON i.object_id = ic.object_id AND i.index_id = ic.index_id
                                      WHERE i.is_primary_key = 1 AND ic.object_id = c.object_id AND ic.column_id = c.column_id) THEN 1 ELSE 0 END,
                    CASE WHEN EXISTS (SELECT 1 FROM sys.foreign_key_columns f
                                      WHERE f.parent_object_id = c.object_id AND f.parent_column_id = c.column_id) THEN 1 ELSE 0 END
                FROM sys.columns c
                JOIN sys.types ty ON ty.user_type_id = c.user_type_id
                LEFT JOIN sys.default_constraints dc ON dc.object_id = c.default_object_id
                WHERE c.object_id = OBJECT_ID(@table)
                ORDER BY c.column_id",
                r =>
                {
                    Column column = new Column(this, r.GetString(0), DataType.FromCatalog(r.GetString(1), Convert.ToInt32(r.GetValue(2)), Convert.ToInt32(r.GetValue(3)), Convert.ToInt32(r.GetValue(4))));
                    column.Nullable = r.GetBoolean(5);
                    column.Identity = r.GetBoolean(6);
                    column.Exists = true;
                    column.LoadedInPrimaryKey = r.GetInt32(9) == 1;
                    column.LoadedIsForeignKey = r.GetInt32(10) == 1;
                    if (!r.IsDBNull(7))
                    {
                        column.SetDefaultConstraint(new DefaultConstraint(column, r.GetString(7)) { Text = r.GetString(8), Exists = true });
                    }
                    columns.Add(column);
                },
                TableParameter);
        }

        protected override void LoadIndexes(IndexCollection indexes)
        {
            Parent.Query(
                @"SELECT i.name, i.is_primary_key, i.is_unique_constraint, i.is_unique, i.type, c.name
                FROM sys.indexes i
                JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
                JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
                WHERE i.object_id = OBJECT_ID(@table) AND i.name IS NOT NULL
                ORDER BY i.index_id, ic.key_ordinal",
                r =>
                {
                    string name = r.GetString(0);
                    Index index = indexes.FirstOrDefault(i => i.Name == name);
                    if (index == null)
                    {
                        index = new Index(this, name)
                        {
                            IndexKeyType = r.GetBoolean(1) ? IndexKeyType.DriPrimaryKey : r.GetBoolean(2) ? IndexKeyType.DriUniqueKey : IndexKeyType.None,
                            IsUnique = r.GetBoolean(3),
                            IsClustered = Convert.ToInt32(r.GetValue(4)) == 1,
                            Exists = true
                        };
                        indexes.Add(index);
                    }
                    index.IndexedColumns.Add(new IndexedColumn(index, r.GetString(5)));
                },
                TableParameter);
        }

        private void LoadForeignKeys(ForeignKeyCollection foreignKeys)
        {
            Parent.Query(
                @"SELECT fk.name, rt.name, rs.name, pc.name, rc.name
                FROM sys.foreign_keys fk
                JOIN sys.tables rt ON rt.object_id = fk.referenced_object_id
                JOIN sys.schemas rs ON rs.schema_id = rt.schema_id
                JOIN sys.foreign_key_columns fkc ON fkc.constraint_object_id = fk.object_id
                JOIN sys.columns pc ON pc.object_id = fkc.parent_object_id AND pc.column_id = fkc.parent_column_id
                JOIN sys.columns rc ON rc.object_id = fkc.referenced_object_id AND rc.column_id = fkc.referenced_column_id
                WHERE fk.parent_object_id = OBJECT_ID(@table)
                ORDER BY fk.name, fkc.constraint_column_id",
                r =>
                {
                    string name = r.GetString(0);
                    ForeignKey foreignKey = foreignKeys.FirstOrDefault(f => f.Name == name);
                    if (foreignKey == null)
                    {
                        foreignKey = new ForeignKey(this, name) { ReferencedTable = r.GetString(1), ReferencedTableSchema = r.GetString(2), Exists = true };
                        foreignKeys.Add(foreignKey);
                    }
                    foreignKey.Columns.Add(new ForeignKeyColumn(foreignKey, r.GetString(3), r.GetString(4)));
                },
                TableParameter);
        }
    }

    public class Column
    {
        private readonly TableViewBase _parent;
        private DefaultConstraint _defaultConstraint;

        public Column(TableViewBase parent, string name) : this(parent, name, null) { }

        public Column(TableViewBase parent, string name, DataType dataType)
        {
            _parent = parent;
            Name = name;
            DataType = dataType;
            Nullable = true;
        }

        public string Name { get; set; }

        public DataType DataType { get; set; }

        public bool Identity { get; set; }

        public bool Nullable { get; set; }

        public TableViewBase Parent
        {
            get { return _parent; }
        }

        internal bool Exists { get; set; }

        internal bool LoadedInPrimaryKey { get; set; }

        internal bool LoadedIsForeignKey { get; set; }

        /// <summary>
        /// True when the column is in the table's primary key.
        /// </summary>
        public bool InPrimaryKey
        {
            get
            {
                return LoadedInPrimaryKey || _parent.Indexes.Any(i => i.IndexKeyType == IndexKeyType.DriPrimaryKey && i.IndexedColumns.Contains(Name));
            }
        }

        /// <summary>
        /// True when the column is in one of the table's foreign keys.
        /// </summary>
        public bool IsForeignKey
        {
            get
            {
                Table table = _parent as Table;
                return LoadedIsForeignKey || (table != null && table.ForeignKeys.Any(f => f.Columns.Any(c => c.Name == Name)));
            }
        }

        public DefaultConstraint DefaultConstraint
        {
            get { return _defaultConstraint; }
        }

        internal void SetDefaultConstraint(DefaultConstraint constraint)
        {
            _defaultConstraint = constraint;
        }

        /// <summary>
        /// A default constraint named DF_table_column, written with the column; set its Text.
        /// </summary>
        public DefaultConstraint AddDefaultConstraint()
        {
            _defaultConstraint = new DefaultConstraint(this, string.Format("DF_{0}_{1}", _parent.Name, Name));
            return _defaultConstraint;
        }

        /// <summary>
        /// Drops the column from the table (at once when the table has it), and from Columns.
        /// </summary>
        public void Drop()
        {
            if (Exists)
            {
                _parent.Parent.Execute(string.Format("ALTER TABLE {0} DROP COLUMN {1}", _parent.QuotedName, Sql.Quote(Name)));
                Exists = false;
            }
            _parent.Columns.Remove(this);
        }

        internal string Definition
        {
            get
            {
                string definition = string.Format("{0} {1}{2} {3}", Sql.Quote(Name), DataType, Identity ? " IDENTITY(1,1)" : string.Empty, Nullable ? "NULL" : "NOT NULL");
                if (_defaultConstraint != null)
                {
                    definition += string.Format(" CONSTRAINT {0} DEFAULT ({1})", Sql.Quote(_defaultConstraint.Name), _defaultConstraint.Text);
                }
                return definition;
            }
        }
    }

    public class ColumnCollection : IEnumerable<Column>
    {
        private readonly List<Column> _columns = new List<Column>();

        public void Add(Column column)
        {
            _columns.Add(column);
        }

        internal void Remove(Column column)
        {
            _columns.Remove(column);
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public Column this[int index]
        {
            get { return _columns[index]; }
        }

        /// <summary>
        /// The column of this name, or null.
        /// </summary>
        public Column this[string name]
        {
            get { return _columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public IEnumerator<Column> GetEnumerator()
        {
            return _columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DefaultConstraint
    {
        private readonly Column _parent;

        internal DefaultConstraint(Column parent, string name)
        {
            _parent = parent;
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// The default expression, e.g. "'1'".
        /// </summary>
        public string Text { get; set; }

        internal bool Exists { get; set; }

        public void Drop()
        {
            if (_parent.Exists)
            {
                _parent.Parent.Parent.Execute(string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", _parent.Parent.QuotedName, Sql.Quote(Name)));
            }
            _parent.SetDefaultConstraint(null);
        }
    }

    public class IndexedColumn
    {
        public IndexedColumn(Index index, string name)
        {
            Parent = index;
            Name = name;
        }

        public Index Parent { get; private set; }

        public string Name { get; set; }
    }

    public class IndexedColumnCollection : IEnumerable<IndexedColumn>
    {
        private readonly List<IndexedColumn> _columns = new List<IndexedColumn>();

        public void Add(IndexedColumn column)
        {
            _columns.Add(column);
        }

        public bool Contains(string name)
        {
            return _columns.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public IEnumerator<IndexedColumn> GetEnumerator()
        {
            return _columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An index, or a primary/unique key constraint (IndexKeyType), over IndexedColumns.
    /// </summary>
    public class Index
    {
        private readonly TableViewBase _parent;
        private readonly IndexedColumnCollection _indexedColumns = new IndexedColumnCollection();
        private bool? _isClustered;

        public Index(TableViewBase parent, string name)
        {
            _parent = parent;
            Name = name;
        }

        public string Name { get; set; }

        public TableViewBase Parent
        {
            get { return _parent; }
        }

        public IndexKeyType IndexKeyType { get; set; }

        public bool IsUnique { get; set; }

        /// <summary>
        /// When never set, the statement leaves clustering to the server's default.
        /// </summary>
        public bool IsClustered
        {
            get { return _isClustered ?? false; }
            set { _isClustered = value; }
        }

        public IndexedColumnCollection IndexedColumns
        {
            get { return _indexedColumns; }
        }

        internal bool Exists { get; set; }

        private string ClusteringText
        {
            get { return _isClustered.HasValue ? (_isClustered.Value ? " CLUSTERED" : " NONCLUSTERED") : string.Empty; }
        }

        private string ColumnList
        {
            get { return string.Join(", ", _indexedColumns.Select(c => Sql.Quote(c.Name)).ToArray()); }
        }

        internal string ConstraintDefinition
        {
            get
            {
                return string.Format("CONSTRAINT {0} {1}{2} ({3})", Sql.Quote(Name),
                    IndexKeyType == IndexKeyType.DriPrimaryKey ? "PRIMARY KEY" : "UNIQUE", ClusteringText, ColumnList);
            }
        }

        internal string CreateIndexStatement
        {
            get
            {
                return string.Format("CREATE{0}{1} INDEX {2} ON {3} ({4})", IsUnique ? " UNIQUE" : string.Empty, ClusteringText,
                    Sql.Quote(Name), _parent.QuotedName, ColumnList);
            }
        }
    }

    public class IndexCollection : IEnumerable<Index>
    {
        private readonly List<Index> _indexes = new List<Index>();

        public void Add(Index index)
        {
            _indexes.Add(index);
        }

        public int Count
        {
            get { return _indexes.Count; }
        }

        public Index this[string name]
        {
            get { return _indexes.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<Index> GetEnumerator()
        {
            return _indexes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ForeignKeyColumn
    {
        public ForeignKeyColumn(ForeignKey foreignKey, string name, string referencedColumn)
        {
            Parent = foreignKey;
            Name = name;
            ReferencedColumn = referencedColumn;
        }

        public ForeignKey Parent { get; private set; }

        public string Name { get; set; }

        public string ReferencedColumn { get; set; }
    }

    /// <summary>
    /// A foreign key of a table to ReferencedTableSchema.ReferencedTable.
    /// </summary>
    public class ForeignKey
    {
        private readonly Table _parent;
        private readonly List<ForeignKeyColumn> _columns = new List<ForeignKeyColumn>();

        public ForeignKey(Table table, string name)
        {
            _parent = table;
            Name = name;
        }

        public string Name { get; set; }

        public Table Parent
        {
            get { return _parent; }
        }

        public List<ForeignKeyColumn> Columns
        {
            get { return _columns; }
        }

        public string ReferencedTable { get; set; }

        public string ReferencedTableSchema { get; set; }

        internal bool Exists { get; set; }

        public void Create()
        {
            _parent.Parent.Execute(string.Format("ALTER TABLE {0} ADD CONSTRAINT {1} FOREIGN KEY ({2}) REFERENCES {3} ({4})",
                _parent.QuotedName,
                Sql.Quote(Name),
                string.Join(", ", _columns.Select(c => Sql.Quote(c.Name)).ToArray()),
                Sql.Quote(ReferencedTableSchema ?? _parent.Schema, ReferencedTable),
                string.Join(", ", _columns.Select(c => Sql.Quote(c.ReferencedColumn)).ToArray())));
            Exists = true;
            if (!_parent.ForeignKeys.Contains(this))
            {
                _parent.ForeignKeys.Add(this);
            }
        }
    }

    public class ForeignKeyCollection : IEnumerable<ForeignKey>
    {
        private readonly List<ForeignKey> _foreignKeys = new List<ForeignKey>();

        public void Add(ForeignKey foreignKey)
        {
            _foreignKeys.Add(foreignKey);
        }

        public bool Contains(ForeignKey foreignKey)
        {
            return _foreignKeys.Contains(foreignKey);
        }

        public int Count
        {
            get { return _foreignKeys.Count; }
        }

        public IEnumerator<ForeignKey> GetEnumerator()
        {
            return _foreignKeys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
