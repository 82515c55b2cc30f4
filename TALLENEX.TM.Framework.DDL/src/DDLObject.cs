using System;
using System.Collections.Concurrent;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Clone entry points a collection can call without knowing the row type.
    /// </summary>
    internal interface IDDLCloneable
    {
        IDDLObject CloneObject(bool isDisconnected);
        IDDLObject CloneObject(SchemaTypeCollection schemaTypes, bool isDisconnected);
    }

    /// <summary>
    /// Base of every DDL object: wraps one repository row (_data). A connected object reads and
    /// writes the row, tracked by the manager's data context; a disconnected one copies the row into
    /// its own fields (LoadDisconnected) and keeps no row when it is new.
    /// </summary>
    public abstract class DDLObject<T> : IDDLObject, IDDLCloneable where T : class, IMetadataObject
    {
        protected T _data;
        protected DDLObjectManager _ddl;
        protected bool _isDisconnected;

        public T Data
        {
            get { return _data; }
        }

        public DDLObjectManager DDLObjectManager
        {
            get { return _ddl; }
        }

        public bool IsDisconnected
        {
            get { return _isDisconnected; }
        }

        public abstract long ID { get; }

        public abstract string Name { get; }

        public abstract string Label { get; }

        /// <summary>
        /// Dotted name path from the top of the DDL tree, e.g. "ldm.Customer.Main.Name".
        /// </summary>
        public virtual string FullName
        {
            get { return Name; }
        }

        /// <summary>
        /// Name of the repository object type (mdm._object_type) of this kind of object.
        /// </summary>
        public virtual string RepositoryObjectTypeName
        {
            get { return GetType().Name; }
        }

        public virtual bool IsUserObject
        {
            get { return false; }
        }

        /// <summary>
        /// Binds this object to its row. A row whose key is still 0 is new: connected, it is queued
        /// for insertion (see OnCreateNew); disconnected, no row is kept. A stored row taken
        /// disconnected is copied into the object's fields.
        /// </summary>
        public virtual void Create(IMetadataObject data, DDLObjectManager ddl, bool isDisconnected)
        {
            _ddl = ddl;
            _isDisconnected = isDisconnected;
            _data = (T)data;

            if (data == null)
            {
                return;
            }

            bool isNew = RowKey.Read(data) == 0;
            if (isDisconnected)
            {
                if (isNew)
                {
                    _data = null;
                }
                else
                {
                    LoadDisconnected(data);
                }
            }
            else if (isNew)
            {
                OnCreateNew();
            }
        }

        /// <summary>
        /// Queues a new row for insertion on the next commit.
        /// </summary>
        protected virtual void OnCreateNew()
        {
            _ddl.DataContext.GetTable<T>().InsertOnSubmit(_data);
        }

        public System.Data.Linq.ITable GetTable(MetadataRepositoryDataContext dc)
        {
            return dc.GetTable<T>();
        }

        public virtual void RefreshReferencedCollections()
        {
        }

        public abstract IMetadataObject CreateData();

        public virtual void Delete()
        {
        }

        public abstract DDLObject<T> Clone(bool isDisconnected);

        public abstract void LoadDisconnected(IMetadataObject data);

        IDDLObject IDDLCloneable.CloneObject(bool isDisconnected)
        {
            return Clone(isDisconnected);
        }

        IDDLObject IDDLCloneable.CloneObject(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            return CloneObject(schemaTypes, isDisconnected);
        }

        internal virtual IDDLObject CloneObject(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            return Clone(isDisconnected);
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    /// <summary>
    /// A DDL object that shares its key with an mdm._object row, which carries its extended
    /// properties, and that belongs to schema types.
    /// </summary>
    public abstract class DDLExtendedObject<T> : DDLObject<T>, IDDLExtendedObject where T : class, IMetadataObject
    {
        protected _object _propertyObject;
        protected SchemaTypeCollection _schemaTypes;
        private ExtendedPropertyCollection _extendedProperties;

        public abstract IDDLObject Parent { get; }

        public override string FullName
        {
            get
            {
                IDDLObject parent = Parent;
                return parent == null ? Name : parent.FullName + "." + Name;
            }
        }

        /// <summary>
        /// True when the object carries the extended property "is_user_object" set to True.
        /// </summary>
        public override bool IsUserObject
        {
            get
            {
                return ExtendedProperties.Contains("is_user_object")
                    && ExtendedProperties["is_user_object"].PropertyValue == true.ToString();
            }
        }

        public _object PropertyObject
        {
            get { return _propertyObject; }
            set
            {
                _propertyObject = value;
                _extendedProperties = null;
            }
        }

        public virtual SchemaTypeCollection SchemaTypes
        {
            get { return _schemaTypes; }
            set { _schemaTypes = value; }
        }

        /// <summary>
        /// The extended properties of the object row, built on first use; a disconnected object
        /// holds copies, and a new disconnected object starts with none.
        /// </summary>
        public ExtendedPropertyCollection ExtendedProperties
        {
            get
            {
                if (_extendedProperties == null)
                {
                    _extendedProperties = _propertyObject == null
                        ? new ExtendedPropertyCollection()
                        : new ExtendedPropertyCollection(_propertyObject, _ddl, _isDisconnected);
                }
                return _extendedProperties;
            }
            set { _extendedProperties = value; }
        }

        public override void Create(IMetadataObject data, DDLObjectManager ddl, bool isDisconnected)
        {
            Create(data, ddl, null, isDisconnected);
        }

        public virtual void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            _schemaTypes = schemaTypes;
            base.Create(data, ddl, isDisconnected);
        }

        /// <summary>
        /// A new connected object gets a new _object row (next identifier, default properties of
        /// its schema types) whose key it shares; both rows are queued for insertion.
        /// </summary>
        protected override void OnCreateNew()
        {
            var schemaTypeRows = _schemaTypes == null
                ? Enumerable.Empty<_schema_type>()
                : _schemaTypes.Where(st => st.Data != null).Select(st => st.Data).ToList();
            _object propertyObject = _object.GetNewObject(_ddl.DataContext, schemaTypeRows, RepositoryObjectTypeName);
            _ddl.DataContext._objects.InsertOnSubmit(propertyObject);
            _data._object = propertyObject;
            base.OnCreateNew();
        }

        public abstract DDLExtendedObject<T> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected);

        internal override IDDLObject CloneObject(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            return Clone(schemaTypes, isDisconnected);
        }

        /// <summary>
        /// Copies the values of source's extended properties into this object's properties of the
        /// same name; a disconnected object also takes copies of those it does not have.
        /// </summary>
        public void CopyExtendedProperties(IDDLExtendedObject source)
        {
            foreach (ExtendedProperty property in source.ExtendedProperties)
            {
                if (ExtendedProperties.Contains(property.PropertyName))
                {
                    ExtendedProperties[property.PropertyName].PropertyValue = property.PropertyValue;
                }
                else if (_isDisconnected)
                {
                    ExtendedProperties.Add((ExtendedProperty)property.Clone(true));
                }
            }
        }

        /// <summary>
        /// Queues the object row and its property rows for deletion (connected objects only).
        /// </summary>
        public override void Delete()
        {
            if (!_isDisconnected && _propertyObject != null)
            {
                _ddl.DataContext._object_properties.DeleteAllOnSubmit(_propertyObject._object_properties);
                _ddl.DataContext._objects.DeleteOnSubmit(_propertyObject);
            }
            base.Delete();
        }

        public override void RefreshReferencedCollections()
        {
            base.RefreshReferencedCollections();
            _extendedProperties = null;
        }
    }

    /// <summary>
    /// Reads and finds rows by their primary key column.
    /// </summary>
    internal static class RowKey
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo> s_keys = new ConcurrentDictionary<Type, PropertyInfo>();

        public static PropertyInfo KeyProperty(Type rowType)
        {
            return s_keys.GetOrAdd(rowType, t => t.GetProperties().First(p =>
                p.GetCustomAttributes(typeof(ColumnAttribute), true).Cast<ColumnAttribute>().Any(c => c.IsPrimaryKey)));
        }

        public static long Read(object row)
        {
            return Convert.ToInt64(KeyProperty(row.GetType()).GetValue(row, null));
        }

        /// <summary>
        /// The row of the table whose key is id, or null.
        /// </summary>
        public static IMetadataObject Find(System.Data.Linq.ITable table, long id)
        {
            IQueryable rows = (IQueryable)table;
            PropertyInfo key = KeyProperty(rows.ElementType);
            ParameterExpression row = Expression.Parameter(rows.ElementType, "row");
            LambdaExpression predicate = Expression.Lambda(
                Expression.Equal(Expression.Property(row, key), Expression.Constant(Convert.ChangeType(id, key.PropertyType), key.PropertyType)),
                row);
            IQueryable matches = rows.Provider.CreateQuery(Expression.Call(typeof(Queryable), "Where",
                new[] { rows.ElementType }, rows.Expression, Expression.Quote(predicate)));
            foreach (object match in matches)
            {
                return (IMetadataObject)match;
            }
            return null;
        }
    }
}
