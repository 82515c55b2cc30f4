using DevExpress.Xpo;
using DevExpress.Xpo.DB;
namespace DevExpress.Xpf.Printing.Service.Native.DAL.DataStoreCreators {
    /// <summary>
    /// For file databases (Access, SQL CE, SQLite): a plain provider for every session, no pool.
    /// </summary>
    public class SimpleDataStoreCreator : IDataStoreCreator {
        readonly string connectionString;
        public SimpleDataStoreCreator(string connectionString) {
            this.connectionString = connectionString;
        }
        public IDataStore GetDataStore(AutoCreateOption option) {
            return XpoDefault.GetConnectionProvider(connectionString, option);
        }
    }
}
