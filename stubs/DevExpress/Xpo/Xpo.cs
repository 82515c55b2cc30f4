// Stands in for DevExpress XPO (DevExpress.Xpo, .DB, .Metadata): persistent objects kept by sessions in a data
// store. The stand-in's store is in memory (InMemoryDataStore): objects are saved as rows of their public
// read/write properties, keyed by their [Key] property (XPObject: an auto-numbered Oid).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption { DatabaseAndSchema, SchemaOnly, None, SchemaAlreadyExists }

    public interface IDataStore
    {
        AutoCreateOption AutoCreateOption { get; }
    }

    /// <summary>Rows by table and key, in memory.</summary>
    public class InMemoryDataStore : IDataStore
    {
        readonly Dictionary<string, Dictionary<object, Dictionary<string, object>>> tables = new Dictionary<string, Dictionary<object, Dictionary<string, object>>>();
        int lastKey;

        public InMemoryDataStore() : this(AutoCreateOption.DatabaseAndSchema) { }
        public InMemoryDataStore(AutoCreateOption autoCreateOption) { AutoCreateOption = autoCreateOption; }

        public AutoCreateOption AutoCreateOption { get; private set; }

        internal object SyncRoot { get { return tables; } }

        internal Dictionary<object, Dictionary<string, object>> Table(string name, bool create)
        {
            Dictionary<object, Dictionary<string, object>> table;
            if (!tables.TryGetValue(name, out table))
            {
                if (!create)
                {
                    if (AutoCreateOption == AutoCreateOption.SchemaAlreadyExists || AutoCreateOption == AutoCreateOption.None)
                        throw new InvalidOperationException("The table '" + name + "' does not exist in the data store.");
                }
                table = new Dictionary<object, Dictionary<string, object>>();
                tables[name] = table;
            }
            return table;
        }

        internal int NextKey()
        {
            return ++lastKey;
        }
    }

    /// <summary>A data store shared by many sessions for one connection string.</summary>
    public class DataStorePool : IDataStore
    {
        public DataStorePool(AutoCreateOption autoCreateOption, string connectionString)
        {
            AutoCreateOption = autoCreateOption;
            Provider = DevExpress.Xpo.XpoDefault.GetConnectionProvider(connectionString, autoCreateOption);
        }

        public AutoCreateOption AutoCreateOption { get; private set; }
        internal IDataStore Provider { get; private set; }
    }

    public static class AccessConnectionProvider
    {
        /// <summary>The XPO connection string of an Access database file.</summary>
        public static string GetConnectionString(string database)
        {
            return "XpoProvider=MSAccess;Provider=Microsoft.Jet.OLEDB.4.0;Mode=Share Deny None;data source=" + database + ";user id=Admin;password=;";
        }
    }
}

namespace DevExpress.Xpo.Metadata
{
    /// <summary>The persistent shape of a class: its table name, key and stored properties.</summary>
    public class XPClassInfo
    {
        internal XPClassInfo(Type classType)
        {
            ClassType = classType;
            TableName = classType.Name;
            var properties = classType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(NonPersistentAttribute), true))
                .ToList();
            KeyProperty = properties.FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute), true));
            PersistentProperties = properties.Where(p => p != KeyProperty).ToList();
        }

        public Type ClassType { get; private set; }
        public string TableName { get; private set; }
        public PropertyInfo KeyProperty { get; private set; }
        public IList<PropertyInfo> PersistentProperties { get; private set; }

        internal bool AutoGenerateKey
        {
            get
            {
                var key = KeyProperty == null ? null : (KeyAttribute)KeyProperty.GetCustomAttributes(typeof(KeyAttribute), true).FirstOrDefault();
                return key != null && key.AutoGenerate;
            }
        }
    }

    /// <summary>The persistent classes known to a data layer.</summary>
    public abstract class XPDictionary
    {
        readonly Dictionary<Type, XPClassInfo> classes = new Dictionary<Type, XPClassInfo>();

        public ICollection<XPClassInfo> Classes { get { return classes.Values; } }

        public XPClassInfo GetClassInfo(Type classType)
        {
            XPClassInfo info;
            lock (classes)
            {
                if (!classes.TryGetValue(classType, out info))
                {
                    if (!typeof(XPBaseObject).IsAssignableFrom(classType))
                        throw new ArgumentException("The type '" + classType.FullName + "' is not a persistent class.");
                    info = new XPClassInfo(classType);
                    classes[classType] = info;
                }
            }
            return info;
        }

        /// <summary>Registers the persistent classes of the assemblies and returns them.</summary>
        public XPClassInfo[] GetDataStoreSchema(params Assembly[] assemblies)
        {
            return assemblies.SelectMany(LoadableTypes)
                .Where(t => IsPersistent(t) && !t.IsAbstract && !t.ContainsGenericParameters && !t.IsDefined(typeof(NonPersistentAttribute), false))
                .Select(GetClassInfo).ToArray();
        }

        // Types whose base or fields live in assemblies the runtime lacks (WPF under Mono) are passed over.
        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        static bool IsPersistent(Type type)
        {
            try { return typeof(XPBaseObject).IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; }
        }
    }

    public class ReflectionDictionary : XPDictionary { }
}

namespace DevExpress.Xpo.Metadata.Helpers
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Xpo
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute
    {
        public KeyAttribute() { }
        public KeyAttribute(bool autoGenerate) { AutoGenerate = autoGenerate; }
        public bool AutoGenerate { get; private set; }
    }

    /// <summary>On a property: not stored. On a class: no table of its own (a base class).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonPersistentAttribute : Attribute { }

    /// <summary>Pairs a reference property with the collection property of the same association name.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute
    {
        public AssociationAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>The collection's objects are saved and deleted with their owner.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AggregatedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SizeAttribute : Attribute
    {
        public const int Unlimited = -1;
        public SizeAttribute(int size) { Size = size; }
        public int Size { get; private set; }
    }

    public interface IDataLayer : IDisposable
    {
        XPDictionary Dictionary { get; }
        IDataStore DataStore { get; }
    }

    public class SimpleDataLayer : IDataLayer
    {
        public SimpleDataLayer(IDataStore dataStore) : this(new ReflectionDictionary(), dataStore) { }

        public SimpleDataLayer(XPDictionary dictionary, IDataStore dataStore)
        {
            Dictionary = dictionary;
            DataStore = dataStore;
        }

        public XPDictionary Dictionary { get; private set; }
        public IDataStore DataStore { get; private set; }

        public void Dispose()
        {
            var disposable = DataStore as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }
    }

    public static class XpoDefault
    {
        static readonly Dictionary<string, InMemoryDataStore> memoryStores = new Dictionary<string, InMemoryDataStore>();

        /// <summary>
        /// The data store of a connection string. The stand-in serves "XpoProvider=InMemoryDataStore" only;
        /// connections with the same string share one store for the life of the process.
        /// </summary>
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
        {
            var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
            object provider;
            if (builder.TryGetValue("XpoProvider", out provider) && string.Equals((string)provider, "InMemoryDataStore", StringComparison.OrdinalIgnoreCase))
            {
                lock (memoryStores)
                {
                    InMemoryDataStore store;
                    if (!memoryStores.TryGetValue(connectionString, out store))
                        memoryStores[connectionString] = store = new InMemoryDataStore(autoCreateOption);
                    return store;
                }
            }
            // Any provider other than InMemoryDataStore throws here, including the MSAccess string
            // that AccessConnectionProvider builds. XPO instead creates a provider for each
            // database it supports.
            throw new NotSupportedException("The XPO stand-in has no provider for '" + connectionString + "'; use XpoProvider=InMemoryDataStore.");
        }
    }

    /// <summary>Base of persistent classes: belongs to a session, saved and deleted through it.</summary>
    public abstract class XPBaseObject
    {
        protected XPBaseObject(Session session)
        {
            Session = session ?? throw new ArgumentNullException("session");
            if (!session.IsLoading)
                AfterConstruction();
        }

        [NonPersistent]
        public Session Session { get; private set; }

        [NonPersistent]
        public bool IsDeleted { get; internal set; }

        public virtual void AfterConstruction() { }
        protected internal virtual void OnSaving() { }
        protected internal virtual void OnDeleting() { }

        public void Save() { Session.Save(this); }
        public void Delete() { Session.Delete(this); }

        readonly Dictionary<string, object> collections = new Dictionary<string, object>();

        /// <summary>
        /// The objects of an association collection property: the T objects whose reference property
        /// of the same [Association] name points at this object. Adding an object sets that reference.
        /// </summary>
        protected XPCollection<T> GetCollection<T>(string propertyName) where T : XPBaseObject
        {
            object collection;
            if (!collections.TryGetValue(propertyName, out collection))
            {
                var property = GetType().GetProperty(propertyName);
                var association = property == null ? null : (AssociationAttribute)property.GetCustomAttributes(typeof(AssociationAttribute), true).FirstOrDefault();
                if (association == null)
                    throw new InvalidOperationException("The property '" + propertyName + "' of '" + GetType().Name + "' has no Association attribute.");
                var reference = typeof(T).GetProperties().FirstOrDefault(p => p.PropertyType.IsAssignableFrom(GetType())
                    && p.GetCustomAttributes(typeof(AssociationAttribute), true).Cast<AssociationAttribute>().Any(a => a.Name == association.Name));
                if (reference == null)
                    throw new InvalidOperationException("The class '" + typeof(T).Name + "' has no reference property of the association '" + association.Name + "'.");
                collection = new XPCollection<T>(Session, this, reference);
                collections[propertyName] = collection;
            }
            return (XPCollection<T>)collection;
        }

        /// <summary>The association collections marked [Aggregated], as loaded objects.</summary>
        internal IEnumerable<XPBaseObject> AggregatedObjects()
        {
            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(AggregatedAttribute), true)))
            {
                var items = property.GetValue(this, null) as IEnumerable;
                if (items != null)
                    foreach (var item in items.Cast<XPBaseObject>().ToList())
                        yield return item;
            }
        }

        /// <summary>Sets a property's backing field; true when the value changed.</summary>
        protected bool SetPropertyValue<T>(string propertyName, ref T field, T value)
        {
            // Only the backing field is set. Unlike XPO, no OnChanged notification is raised when
            // the value changes.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            return true;
        }
    }

    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject(Session session) : base(session) { }
    }

    /// <summary>A persistent object with an auto-numbered integer key.</summary>
    public abstract class XPObject : XPCustomObject
    {
        protected XPObject(Session session) : base(session) { }

        [Key(true)]
        public int Oid { get; set; }
    }

    /// <summary>The objects of a class that fit a criterion, loaded from the session's data store.</summary>
    public class XPCollection<T> : IList<T>, ICollection where T : XPBaseObject
    {
        readonly List<T> items;

        public XPCollection(Session session) : this(session, null) { }

        public XPCollection(Session session, CriteriaOperator criteria)
        {
            Session = session;
            Criteria = criteria;
            items = session.GetObjects(typeof(T), criteria).Cast<T>().ToList();
        }

        readonly XPBaseObject owner;
        readonly PropertyInfo ownerReference;

        /// <summary>An association collection: the objects whose reference property points at owner.</summary>
        internal XPCollection(Session session, XPBaseObject owner, PropertyInfo ownerReference)
        {
            Session = session;
            this.owner = owner;
            this.ownerReference = ownerReference;
            items = session.GetObjects(typeof(T), null).Cast<T>().Where(o => ReferenceEquals(ownerReference.GetValue(o, null), owner)).ToList();
        }

        void Attach(T item, bool attach)
        {
            if (owner != null)
                ownerReference.SetValue(item, attach ? owner : null, null);
        }

        public Session Session { get; private set; }
        public CriteriaOperator Criteria { get; private set; }

        public T this[int index] { get { return items[index]; } set { items[index] = value; } }
        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return items; } }

        public void Add(T item) { Attach(item, true); items.Add(item); }
        public void Clear() { foreach (var item in items) Attach(item, false); items.Clear(); }
        public bool Contains(T item) { return items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
        public int IndexOf(T item) { return items.IndexOf(item); }
        public void Insert(int index, T item) { Attach(item, true); items.Insert(index, item); }
        public bool Remove(T item) { Attach(item, false); return items.Remove(item); }
        public void RemoveAt(int index) { Attach(items[index], false); items.RemoveAt(index); }
    }

    /// <summary>
    /// Loads and stores persistent objects in the data layer's store; a plain session writes at once,
    /// a UnitOfWork when its changes are committed.
    /// </summary>
    public class Session : IDisposable
    {
        readonly Dictionary<Tuple<Type, object>, XPBaseObject> identityMap = new Dictionary<Tuple<Type, object>, XPBaseObject>();

        /// <summary>
        /// Each parameterless Session gets its own new, empty in-memory store, whereas XPO's
        /// parameterless Session uses XpoDefault.DataLayer.
        /// </summary>
        public Session() : this(new SimpleDataLayer(new InMemoryDataStore())) { }

        public Session(IDataLayer dataLayer)
        {
            DataLayer = dataLayer;
        }

        public IDataLayer DataLayer { get; private set; }
        public XPDictionary Dictionary { get { return DataLayer.Dictionary; } }
        internal bool IsLoading { get; private set; }

        InMemoryDataStore Store
        {
            get
            {
                var pool = DataLayer.DataStore as DataStorePool;
                var store = (pool != null ? pool.Provider : DataLayer.DataStore) as InMemoryDataStore;
                // XPO works over any IDataStore, but this stub throws unless the store, or the
                // pool's provider, is an InMemoryDataStore.
                if (store == null)
                    throw new NotSupportedException("The XPO stand-in stores objects in an InMemoryDataStore only.");
                return store;
            }
        }

        public XPClassInfo GetClassInfo(Type classType)
        {
            return Dictionary.GetClassInfo(classType);
        }

        /// <summary>Creates the tables of the persistent classes of the assemblies.</summary>
        public void UpdateSchema(params Assembly[] assemblies)
        {
            var store = Store;
            lock (store.SyncRoot)
                foreach (var info in Dictionary.GetDataStoreSchema(assemblies))
                    store.Table(info.TableName, true);
        }

        /// <summary>Registers the persistent classes of the assemblies with the dictionary.</summary>
        public void CreateObjectTypeRecords(params Assembly[] assemblies)
        {
            // This only registers the classes with the dictionary, whereas XPO also writes their
            // object type records to the data store.
            Dictionary.GetDataStoreSchema(assemblies);
        }

        public virtual void Save(object theObject)
        {
            WriteObject((XPBaseObject)theObject);
        }

        public virtual void Delete(object theObject)
        {
            RemoveObject((XPBaseObject)theObject);
        }

        public void Delete(ICollection objects)
        {
            foreach (var item in objects.Cast<object>().ToList())
                Delete(item);
        }

        protected void WriteObject(XPBaseObject obj)
        {
            var info = GetClassInfo(obj.GetType());
            obj.OnSaving();
            foreach (var reference in info.PersistentProperties.Where(p => typeof(XPBaseObject).IsAssignableFrom(p.PropertyType)))
            {
                var target = reference.GetValue(obj, null) as XPBaseObject;
                if (target != null && KeyOf(target) == null || target != null && Equals(KeyOf(target), 0))
                    WriteObject(target);
            }
            var store = Store;
            lock (store.SyncRoot)
            {
                var table = store.Table(info.TableName, false);
                object key = info.KeyProperty == null ? null : info.KeyProperty.GetValue(obj, null);
                if (info.KeyProperty != null && info.AutoGenerateKey && (key == null || Equals(key, 0)))
                {
                    key = store.NextKey();
                    info.KeyProperty.SetValue(obj, Convert.ChangeType(key, info.KeyProperty.PropertyType), null);
                }
                if (key == null)
                    throw new InvalidOperationException("The object of class '" + info.ClassType.Name + "' has no key value.");
                var row = new Dictionary<string, object>();
                foreach (var property in info.PersistentProperties)
                {
                    object value = property.GetValue(obj, null);
                    var reference = value as XPBaseObject;
                    row[property.Name] = reference != null ? (object)new ObjectReference(reference.GetType(), KeyOf(reference)) : value;
                }
                table[key] = row;
                identityMap[Tuple.Create(info.ClassType, key)] = obj;
            }
            foreach (var child in obj.AggregatedObjects())
                WriteObject(child);
        }

        protected void RemoveObject(XPBaseObject obj)
        {
            var info = GetClassInfo(obj.GetType());
            obj.OnDeleting();
            foreach (var child in obj.AggregatedObjects())
                RemoveObject(child);
            var store = Store;
            lock (store.SyncRoot)
            {
                object key = KeyOf(obj);
                if (key != null)
                {
                    // The row is removed outright, whereas XPO by default defers the deletion of
                    // XPObject rows by setting their GCRecord column.
                    store.Table(info.TableName, false).Remove(key);
                    identityMap.Remove(Tuple.Create(info.ClassType, key));
                }
            }
            obj.IsDeleted = true;
        }

        object KeyOf(XPBaseObject obj)
        {
            var info = GetClassInfo(obj.GetType());
            return info.KeyProperty == null ? null : info.KeyProperty.GetValue(obj, null);
        }

        public T GetObjectByKey<T>(object key) where T : XPBaseObject
        {
            return (T)GetObjectByKey(typeof(T), key);
        }

        public object GetObjectByKey(Type classType, object key)
        {
            var info = GetClassInfo(classType);
            var store = Store;
            lock (store.SyncRoot)
            {
                Dictionary<string, object> row;
                if (info.KeyProperty != null)
                    key = Convert.ChangeType(key, info.KeyProperty.PropertyType);
                if (!store.Table(info.TableName, false).TryGetValue(key, out row))
                    return null;
                return Materialize(info, key, row);
            }
        }

        public T FindObject<T>(CriteriaOperator criteria) where T : XPBaseObject
        {
            return GetObjects(typeof(T), criteria).Cast<T>().FirstOrDefault();
        }

        /// <summary>The stored objects of a class (and its subclasses' tables are not searched) that fit the criterion.</summary>
        public ICollection GetObjects(Type classType, CriteriaOperator criteria)
        {
            var info = GetClassInfo(classType);
            var store = Store;
            var result = new List<object>();
            lock (store.SyncRoot)
            {
                foreach (var pair in store.Table(info.TableName, false).ToList())
                {
                    var obj = Materialize(info, pair.Key, pair.Value);
                    if (CriteriaOperator.Fit(criteria, name => ReadPath(obj, name)))
                        result.Add(obj);
                }
            }
            return result;
        }

        static object ReadPath(object obj, string path)
        {
            foreach (var part in path.Split('.'))
            {
                if (obj == null)
                    return null;
                var property = obj.GetType().GetProperty(part);
                obj = property == null ? null : property.GetValue(obj, null);
            }
            return obj;
        }

        XPBaseObject Materialize(XPClassInfo info, object key, Dictionary<string, object> row)
        {
            XPBaseObject obj;
            var id = Tuple.Create(info.ClassType, key);
            if (identityMap.TryGetValue(id, out obj))
                return obj;
            IsLoading = true;
            try
            {
                obj = (XPBaseObject)Activator.CreateInstance(info.ClassType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
            }
            finally
            {
                IsLoading = false;
            }
            identityMap[id] = obj;
            info.KeyProperty.SetValue(obj, key, null);
            foreach (var property in info.PersistentProperties)
            {
                object value;
                if (!row.TryGetValue(property.Name, out value))
                    continue;
                var reference = value as ObjectReference;
                property.SetValue(obj, reference != null ? GetObjectByKey(reference.Type, reference.Key) : value, null);
            }
            return obj;
        }

        sealed class ObjectReference
        {
            public ObjectReference(Type type, object key) { Type = type; Key = key; }
            public Type Type { get; private set; }
            public object Key { get; private set; }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                identityMap.Clear();
        }
    }

    /// <summary>A session whose saves and deletes wait until CommitChanges.</summary>
    public class UnitOfWork : Session
    {
        readonly List<KeyValuePair<XPBaseObject, bool>> pending = new List<KeyValuePair<XPBaseObject, bool>>();

        public UnitOfWork() { }
        public UnitOfWork(IDataLayer dataLayer) : base(dataLayer) { }

        public override void Save(object theObject)
        {
            pending.Add(new KeyValuePair<XPBaseObject, bool>((XPBaseObject)theObject, true));
        }

        public override void Delete(object theObject)
        {
            var obj = (XPBaseObject)theObject;
            pending.Add(new KeyValuePair<XPBaseObject, bool>(obj, false));
            obj.IsDeleted = true;
        }

        public void CommitChanges()
        {
            foreach (var change in pending.ToList())
            {
                if (change.Value)
                    WriteObject(change.Key);
                else
                    RemoveObject(change.Key);
            }
            pending.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                pending.Clear();
            base.Dispose(disposing);
        }
    }
}
