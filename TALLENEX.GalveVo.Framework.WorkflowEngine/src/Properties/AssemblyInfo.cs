using System.Runtime.CompilerServices;

// The tests build the lookups (TaskType, ParameterType) whose ids decide how a task runs; their constructors are
// internal.
[assembly: InternalsVisibleTo("TALLENEX.GalveVo.Framework.WorkflowEngine.Tests")]
