using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Tests
{
    internal static class EngineFactory
    {
        /// <summary>
        /// An engine over the built-in rules plus the given ones, with empty local memory.
        /// </summary>
        public static ExecutionEngine Create(params LogicRule[] rules)
        {
            var cache = new RulesCache();
            foreach (var rule in rules)
            {
                cache.AddRule(rule.Name, rule);
            }
            return new ExecutionEngine(cache, new MemoryModule());
        }

        public static LogicRule BuiltIn(string name, ResultType resultType)
        {
            return new LogicRule(name, resultType, RuleType.BuiltIn, "Internal");
        }
    }
}
