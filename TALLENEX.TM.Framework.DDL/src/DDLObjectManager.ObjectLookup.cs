using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    public partial class DDLObjectManager
    {
        /// <summary>
        /// The object with this ID: the cached one when the cache holds one of this type and mode,
        /// else one built from its repository row; default when no row has the ID.
        /// </summary>
        public TObject Get<TObject>(long ID, bool isDisconnected) where TObject : IDDLObject, new()
        {
            IDDLObject cached;
            if (this.ObjectCache.TryGetValue(ID, out cached) && cached is TObject && cached.IsDisconnected == isDisconnected)
            {
                return (TObject)cached;
            }

            IMetadataObject data = RowKey.Find(new TObject().GetTable(this._dataContext), ID);
            if (data == null)
            {
                return default(TObject);
            }
            return Wrap<TObject>(data, isDisconnected);
        }

        /// <summary>
        /// The DDL object for a repository row, taken from the cache when it holds the same kind in
        /// the same mode; extended objects are cached.
        /// </summary>
        internal TObject Wrap<TObject>(IMetadataObject data, bool isDisconnected) where TObject : IDDLObject, new()
        {
            long id = RowKey.Read(data);
            IDDLObject cached;
            if (this.ObjectCache.TryGetValue(id, out cached) && cached is TObject && cached.IsDisconnected == isDisconnected)
            {
                return (TObject)cached;
            }

            // Cached before Create, so objects that load each other while being created (a lookup
            // domain and its values) find this one instead of building it again without end.
            TObject obj = new TObject();
            if (!this.ObjectCache.ContainsKey(id) && obj is IDDLExtendedObject)
            {
                this._objectCache.Add(id, obj);
            }
            obj.Create(data, this, isDisconnected);
            return obj;
        }
    }
}
