/*
 * Contract for a DDL object backed by repository metadata: it exposes identity and naming, is
 * built from an IMetadataObject by Create through a DDLObjectManager, maps to a LINQ to SQL table,
 * rebuilds its data and can be deleted.
 */
using System.Data.Linq;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    public interface IDDLObject
    {
        long ID { get; }
        string Name { get; }
        string FullName { get; }
        string Label { get; }
        string RepositoryObjectTypeName { get; }
        bool IsDisconnected { get; }
        void Create(IMetadataObject data, DDLObjectManager ddl, bool isDisconnected);
        System.Data.Linq.ITable GetTable(MetadataRepositoryDataContext dc);
        void RefreshReferencedCollections();
        IMetadataObject CreateData();
        bool IsUserObject { get;}
        void Delete();
    }
}
