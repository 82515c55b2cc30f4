// Stands in for Microsoft.JScript's JScriptCodeProvider (JScript .NET), which Mono does not ship. It "compiles" only
// the source 043's CodeEvaluator hands it: a package holding a class whose members are
// `public function Name(arg : String) : String { return eval(arg); }`. It emits that class in memory; each member
// runs its argument as JavaScript through Jint and returns the value as JScript converts it to a String.
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        private static readonly Regex Package = new Regex(@"^\s*package\s+([\w.]+)\s*\{\s*class\s+(\w+)\s*\{(.*)\}\s*\}\s*$", RegexOptions.Singleline);
        private static readonly Regex Function = new Regex(@"\G\s*public\s+function\s+(\w+)\s*\(\s*(\w+)\s*:\s*String\s*\)\s*:\s*String\s*\{\s*return\s+eval\s*\(\s*\2\s*\)\s*;?\s*\}");
        private static int assemblies;

        public override string FileExtension
        {
            get { return "js"; }
        }

        public override CompilerResults CompileAssemblyFromSource(CompilerParameters options, params string[] sources)
        {
            var results = new CompilerResults(options.TempFiles);
            var name = new AssemblyName("JScriptAssembly" + System.Threading.Interlocked.Increment(ref assemblies));
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            var module = assembly.DefineDynamicModule(name.Name);
            var eval = typeof(JScriptCodeProvider).GetMethod("Eval", new[] { typeof(string) });
            foreach (var source in sources)
            {
                var package = Package.Match(source);
                if (!package.Success)
                {
                    results.Errors.Add(new CompilerError(null, 1, 1, "JS1002", "Expected a package holding one class"));
                    continue;
                }
                var type = module.DefineType(package.Groups[1].Value + "." + package.Groups[2].Value, TypeAttributes.Public | TypeAttributes.Class);
                type.DefineDefaultConstructor(MethodAttributes.Public);
                var members = package.Groups[3].Value;
                var at = 0;
                for (var function = Function.Match(members); function.Success; function = Function.Match(members, at))
                {
                    var method = type.DefineMethod(function.Groups[1].Value, MethodAttributes.Public, typeof(string), new[] { typeof(string) });
                    var il = method.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Call, eval);
                    il.Emit(OpCodes.Ret);
                    at = function.Index + function.Length;
                }
                if (members.Substring(at).Trim().Length > 0)
                {
                    results.Errors.Add(new CompilerError(null, 1, 1, "JS1002", "Only `public function Name(arg : String) : String { return eval(arg); }` members can be read: " + members.Substring(at).Trim()));
                    continue;
                }
                type.CreateType();
            }
            if (!results.Errors.HasErrors)
            {
                results.CompiledAssembly = assembly;
            }
            return results;
        }

        /// <summary>Runs the emitted members' eval: the value of the JavaScript source, as a String.</summary>
        public static string Eval(string source)
        {
            var value = new Jint.Engine().Evaluate(source);
            return Jint.Runtime.TypeConverter.ToString(value);
        }

        [Obsolete]
        public override ICodeGenerator CreateGenerator()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public override ICodeCompiler CreateCompiler()
        {
            throw new NotSupportedException();
        }
    }
}
