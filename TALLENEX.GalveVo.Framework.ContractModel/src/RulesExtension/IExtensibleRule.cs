/*
 * Contract for a rule added from outside. PreloadData builds a MemoryBlock from a rule, and
 * Execute runs that rule on positional parameters with an untyped execution engine, returning a
 * string.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesExtension
{
  public interface IExtensibleRule
  {
    string MemoryBlockName { get; }
    MemoryBlock PreloadData(ILogicRule logicRule);
    string Execute(ILogicRule logicRule, IList<object> parameters, Object executionEngine);
  }
}
