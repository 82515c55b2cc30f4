/*
 * Builds ExecutionEngine instances bound to one connection string. Rule caches and parameter
 * memory are loaded through a LogicEngineAdmin that the factory creates once and reuses for every
 * load, while CreateAdminInstance hands out a new admin on each call.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class TMFactory
    {
        private string ConnectionString { get; set; }
        private LogicEngineAdmin Admin { get; set; }

        public TMFactory(string connectionString)
        {
            this.ConnectionString = connectionString;
            this.Admin = new LogicEngineAdmin(this.ConnectionString);
        }

        /// <summary>
        /// A null context skips that load, so the engine receives null for the rules cache or the
        /// parameter memory. The rules cache is keyed by the context's Process and SubProcess.
        /// </summary>
        public ExecutionEngine CreateEngineInstance(GroupingContext rulesCacheContext, List<GroupingContext> parametersContext)
        {
            RulesCache rulesCache = null;
            if (rulesCacheContext != null)
                rulesCache = this.CreateRulesCacheInstance(rulesCacheContext.Process, rulesCacheContext.SubProcess);
            MemoryModule parms = null;
            if (parametersContext != null)
                parms = this.CreateParameterCacheInstance(parametersContext);
            return new ExecutionEngine(rulesCache, parms);
        }

        /// <summary>
        /// Wraps caches the caller already holds, without touching the database.
        /// </summary>
        public ExecutionEngine CreateEngineInstance(RulesCache rulesCache, MemoryModule parameters)
        {
            return new ExecutionEngine(rulesCache, parameters);
        }

        public RulesCache CreateRulesCacheInstance(string process, string subProcess)
        {
            return this.Admin.GetRulesCache(process, subProcess);
        }

        public MemoryModule CreateParameterCacheInstance(List<GroupingContext> cacheContexts)
        {
            return this.Admin.GetParameterCache(cacheContexts);
        }

        public LogicEngineAdmin CreateAdminInstance()
        {
            return new LogicEngineAdmin(this.ConnectionString);
        }
    }
}
