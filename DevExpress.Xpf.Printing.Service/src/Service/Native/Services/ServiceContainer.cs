/*
 * Holds one instance per service interface and hands it out to the rest of the service. Each
 * interface type T gets its own static slot in Singleton<T>, so lookups need no dictionary or
 * casting. The static constructor fills every slot with a default implementation. The named
 * properties are shortcuts over Get and Set, so a host can swap an implementation by assigning it.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Printing.Native;
using DevExpress.Xpf.Printing.Service.Native.Services;
namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public static class ServiceContainer {
        /// <summary>
        /// C# runs this before any other static member is used, so a replacement set through Set or
        /// a property is applied after the defaults and is not overwritten.
        /// </summary>
        static ServiceContainer() {
            Set<IDocumentStoreService, DocumentStoreService>();
            Set<IDocumentExportService, DocumentExportService>();
            Set<ITimeoutService, TimeoutService>();
            Set<ISessionUtilityService, SessionUtilityService>();
            Set<IConfigurationService, ConfigurationService>();
            Set<ICleanService, CleanService>();
            Set<ILoggingService, LoggingService>();
            Set<ILoggingService, LoggingService>();
            Set<IRestUtilityService, RestUtilityService>();
        }
        public static T Get<T>() {
            // Returns null for an interface that was never registered.
            return Singleton<T>.Instance;
        }
        public static void Set<T>(T service) {
            Singleton<T>.Instance = service;
        }
        internal static void Set<T, V>() where V : T, new() {
            Set<T>(new V());
        }
        /// <summary>
        /// Only fills an empty slot; for interfaces registered in the static constructor the slot
        /// is already filled, so this does nothing.
        /// </summary>
        internal static void SetDefault<T, V>() where V : T, new() {
            var current = Get<T>();
            if(current == null)
                Set<T, V>();
        }
        static class Singleton<T> {
            static T instance;
            public static T Instance {
                get {
                    return instance;
                }
                set {
                    // Null is refused, so a filled slot can never become empty again.
                    Guard.ArgumentNotNull(value, "value");
                    instance = value;
                }
            }
        }
        public static IDocumentStoreService Store {
            get { return Get<IDocumentStoreService>(); }
            set { Set(value); }
        }
        public static IDocumentExportService Exporter {
            get { return Get<IDocumentExportService>(); }
            set { Set(value); }
        }
        public static ITimeoutService TimeoutWorker {
            get { return Get<ITimeoutService>(); }
            set { Set(value); }
        }
        public static ISessionUtilityService SessionUtility {
            get { return Get<ISessionUtilityService>(); }
            set { Set(value); }
        }
        public static IConfigurationService ConfigurationContainer {
            get { return Get<IConfigurationService>(); }
            set { Set(value); }
        }
        public static ICleanService Cleaner {
            get { return Get<ICleanService>(); }
            set { Set(value); }
        }
        public static ILoggingService Logger {
            get { return Get<ILoggingService>(); }
            set { Set(value); }
        }
        public static IRestUtilityService RestUtility {
            get { return Get<IRestUtilityService>(); }
            set { Set(value); }
        }
    }
}
