// Stands in for the embedded resources of System.Data.Entity that Mono 6.8 does not ship (System.Data.Resources.*):
// when System.Data.Entity asks for one of them and finds none, this assembly answers with its own copy.
using System;
using System.Reflection;
using System.Web;

namespace GalveVo.Stubs.EntitySchemas
{
    /// <summary>Registered in Web.config (system.web/httpModules): adds the resource handler once per application domain.</summary>
    public class EntitySchemaModule : IHttpModule
    {
        private static readonly object Lock = new object();
        private static bool _registered;

        public void Init(HttpApplication context)
        {
            Register();
        }

        public void Dispose()
        {
        }

        public static void Register()
        {
            lock (Lock)
            {
                if (!_registered)
                {
                    AppDomain.CurrentDomain.ResourceResolve += ResolveResource;
                    _registered = true;
                }
            }
        }

        private static Assembly ResolveResource(object sender, ResolveEventArgs args)
        {
            var own = typeof(EntitySchemaModule).Assembly;
            return args.Name.StartsWith("System.Data.Resources.", StringComparison.Ordinal) && own.GetManifestResourceInfo(args.Name) != null ? own : null;
        }
    }
}
