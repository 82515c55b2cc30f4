using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// A list of DDL objects, loaded from the repository on first use. A collection bound to a
    /// parent (or to the whole repository) and connected deletes what is removed from it and links
    /// what is added to its parent; a free collection (built from items or empty) only holds them.
    /// Objects are found by Name or ID.
    /// </summary>
    public abstract class DDLObjectCollection<TObject> : IEnumerable<TObject> where TObject : class, IDDLObject, new()
    {
        protected DDLObjectManager _ddl;
        protected bool _isDisconnected;
        private List<TObject> _items;
        private readonly bool _isBound;

        /// <summary>
        /// An empty free collection.
        /// </summary>
        protected DDLObjectCollection()
        {
            _isDisconnected = true;
            _items = new List<TObject>();
        }

        /// <summary>
        /// A free collection holding the given objects.
        /// </summary>
        protected DDLObjectCollection(IEnumerable<TObject> items, DDLObjectManager ddl, bool isDisconnected)
        {
            _ddl = ddl;
            _isDisconnected = isDisconnected;
            _items = new List<TObject>(items);
        }

        /// <summary>
        /// A bound collection, loaded through Load on first use.
        /// </summary>
        protected DDLObjectCollection(DDLObjectManager ddl, bool isDisconnected)
        {
            _ddl = ddl;
            _isDisconnected = isDisconnected;
            _isBound = true;
        }

        /// <summary>
        /// The objects of a bound collection, read from the repository.
        /// </summary>
        protected virtual IEnumerable<TObject> Load()
        {
            return Enumerable.Empty<TObject>();
        }

        /// <summary>
        /// Wraps repository rows as DDL objects of this collection's mode.
        /// </summary>
        protected IEnumerable<TObject> Wrap(IEnumerable<TALLENEX.TM.Framework.Metadata.Repository.IMetadataObject> rows)
        {
            return rows.Select(row => _ddl.Wrap<TObject>(row, _isDisconnected)).ToList();
        }

        /// <summary>
        /// Links an object added to a bound connected collection to the collection's parent.
        /// </summary>
        protected virtual void OnAdd(TObject item)
        {
        }

        /// <summary>
        /// Deletes an object removed from a bound connected collection.
        /// </summary>
        protected virtual void OnRemove(TObject item)
        {
            _ddl.Delete(item);
        }

        protected List<TObject> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<TObject>(Load());
                }
                return _items;
            }
        }

        protected bool IsBoundAndConnected
        {
            get { return _isBound && !_isDisconnected && _ddl != null; }
        }

        public DDLObjectManager DDLObjectManager
        {
            get { return _ddl; }
        }

        public bool IsDisconnected
        {
            get { return _isDisconnected; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public TObject this[int index]
        {
            get { return Items[index]; }
        }

        /// <summary>
        /// The object with this name, or null.
        /// </summary>
        public TObject this[string name]
        {
            get { return Items.FirstOrDefault(i => i.Name == name); }
        }

        public bool Contains(string name)
        {
            return Items.Any(i => i.Name == name);
        }

        public bool Contains(TObject item)
        {
            return Items.Contains(item);
        }

        /// <summary>
        /// The object with this ID, or null.
        /// </summary>
        public TObject GetByID(long id)
        {
            return Items.FirstOrDefault(i => i.ID == id);
        }

        public void Add(TObject item)
        {
            if (IsBoundAndConnected)
            {
                OnAdd(item);
            }
            Items.Add(item);
        }

        public void AddRange(IEnumerable<TObject> items)
        {
            foreach (TObject item in items.ToList())
            {
                Add(item);
            }
        }

        public bool Remove(TObject item)
        {
            if (!Items.Remove(item))
            {
                return false;
            }
            if (IsBoundAndConnected)
            {
                OnRemove(item);
            }
            return true;
        }

        public void Clear()
        {
            foreach (TObject item in Items.ToList())
            {
                Remove(item);
            }
        }

        public void Reverse()
        {
            Items.Reverse();
        }

        /// <summary>
        /// Drops the loaded objects so a bound collection reads them again on next use.
        /// </summary>
        public void Refresh()
        {
            if (_isBound)
            {
                _items = null;
            }
        }

        public DDLObjectCollection<TObject> Clone(bool isDisconnected)
        {
            return CloneItems(item => ((IDDLCloneable)item).CloneObject(isDisconnected), isDisconnected);
        }

        public DDLObjectCollection<TObject> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            return CloneItems(item => ((IDDLCloneable)item).CloneObject(schemaTypes, isDisconnected), isDisconnected);
        }

        /// <summary>
        /// A free collection of the same kind holding a clone of each object.
        /// </summary>
        protected virtual DDLObjectCollection<TObject> CloneItems(Func<TObject, IDDLObject> clone, bool isDisconnected)
        {
            DDLObjectCollection<TObject> result = (DDLObjectCollection<TObject>)Activator.CreateInstance(GetType());
            result._ddl = _ddl;
            result._isDisconnected = isDisconnected;
            foreach (TObject item in Items)
            {
                result.Items.Add((TObject)clone(item));
            }
            return result;
        }

        public IEnumerator<TObject> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
