/*
 * Collects extra types for WCF serialization. IExportService names GetKnownTypes in its
 * ServiceKnownType attribute, so the registered types are offered to its data contract serializer.
 * Registration skips duplicates, and GetKnownTypes ignores its provider and returns the same list,
 * not a copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
namespace DevExpress.Xpf.Printing.Service {
    public static class PrintingServiceKnownTypeContainer {
        static readonly List<Type> knownTypes = new List<Type>();
        public static void RegisterKnownType<T>() {
            RegisterKnownType(typeof(T));
        }
        public static void RegisterKnownType(params Type[] types) {
            foreach(var type in types) {
                if(!knownTypes.Contains(type))
                    knownTypes.Add(type);
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider) {
            return knownTypes;
        }
    }
}
