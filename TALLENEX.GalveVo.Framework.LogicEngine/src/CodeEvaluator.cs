/*
 * Evaluates JScript expression strings at run time and converts each result to the rule's result
 * type. Each thread, the first time it reads either property, compiles a small JScript wrapper
 * class in memory and creates one instance of it. Run then calls that instance's Eval through
 * reflection and turns the returned value into a bool, a decimal or a string.
 */
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public static class CodeEvaluator
    {
        /// <summary>
        /// The JScript Eval method passes the expression to JScript eval and returns the result
        /// typed as String.
        /// </summary>
        private const string wrapper =
            @"package Evaluator
            {
               class Evaluator
               {
                  public function Eval(expr : String) : String 
                  { 
                     return eval(expr); 
                  }
               }
            }";

        /// <summary>
        /// Because of ThreadStatic, each thread holds its own type, instance and flag, so every new
        /// thread compiles the wrapper again on first use.
        /// </summary>
        [ThreadStatic]
        private static Type _evaluatorType;

        public static Type evaluatorType
        {
            get
            {
                if (!_isInitialized)
                {
                    // The flag is set before configuring because ConfigureCodeEvaluator reads
                    // evaluatorType itself; setting it afterwards would re-enter configuration
                    // without end.
                    _isInitialized = true;
                    ConfigureCodeEvaluator();
                }

                return _evaluatorType;
            }          
        }
        [ThreadStatic]
        private static object _evaluator;

        public static Object evaluator
        {
            get
            {
                if (!_isInitialized)
                {
                    _isInitialized = true;
                    ConfigureCodeEvaluator();
                }

                return _evaluator;
            }            
        }

        [ThreadStatic]
        static bool _isInitialized;

        static void ConfigureCodeEvaluator()
        {
            var compiler = new Microsoft.JScript.JScriptCodeProvider();
            var parameters = new CompilerParameters();
            parameters.GenerateInMemory = true;

            var results = compiler.CompileAssemblyFromSource(parameters, wrapper);

            foreach (CompilerError error in results.Errors)
                Trace.WriteLine(error.ErrorText);

            var compiledAssembly = results.CompiledAssembly;

            _evaluatorType = compiledAssembly.GetType("Evaluator.Evaluator");
            // This reads the property, which now returns the _evaluatorType just assigned because
            // the flag is already set.
            _evaluator     = Activator.CreateInstance(evaluatorType);
        }

        public static Object Run(string code, ResultType resultType)
        {
            // The result is passed through Eval, which returns a String, so each case below parses
            // or converts text.
            var retItem = evaluatorType.InvokeMember("Eval",
                                   BindingFlags.InvokeMethod, null,
                                   evaluator, new object[] { code }, CultureInfo.InvariantCulture);
            decimal number;
            switch (resultType)
            {
                case ResultType.Logical:
                    return Convert.ToBoolean(retItem);
                case ResultType.Number:
                    number = -1;
                    
                    // The text is parsed with invariant Float rules first, so "1.5" and "1e3"
                    // (1000) parse; the current culture is tried next. If both parses fail, an
                    // InvalidCastException is thrown.
                    if (!Decimal.TryParse(retItem.ToString(), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out number) &&
                        !Decimal.TryParse(retItem.ToString(), out number))
                    {
                        throw new InvalidCastException(string.Format("{0} is not valid number.", retItem));
                    }
                   
                    return number;
                default:
                    // Text and any other result type get the string form of the result.
                    return retItem.ToString();
            }
            
        }
    }
}
