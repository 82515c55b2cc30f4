using DevExpress.Xpo;
using DevExpress.Xpo.DB;
namespace DevExpress.Xpf.Printing.Service.Native.DAL.DataStoreCreators {
    /// <summary>
    /// For server databases: sessions asking for the pool's option share one connection pool,
    /// built on first use; any other option (the schema update) gets a provider of its own.
    /// </summary>
    public class DataStorePoolCreator : IDataStoreCreator {
        readonly string connectionString;
        readonly AutoCreateOption poolOption;
        IDataStore pool;
        public DataStorePoolCreator(string connectionString, AutoCreateOption poolOption) {
            this.connectionString = connectionString;
            this.poolOption = poolOption;
        }
        public IDataStore GetDataStore(AutoCreateOption option) {
            if(option != poolOption)
                return XpoDefault.GetConnectionProvider(connectionString, option);
            lock(this) {
                if(pool == null)
                    pool = new DataStorePool(poolOption, connectionString);
                return pool;
            }
        }
    }
}
