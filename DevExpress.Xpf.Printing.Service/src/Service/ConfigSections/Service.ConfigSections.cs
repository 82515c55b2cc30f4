/*
 * Declares read-only access to the document store's keep interval and connection-string name.
 */
namespace DevExpress.Xpf.Printing.Service.ConfigSections {
	public interface IDocumentStoreConfiguration {
		int KeepInterval { get; }
		string ConnectionStringName { get; }
	}
}
