/*
 * Tests OverrideService without a database. An override value is either a constant or read from an
 * attribute of a row in the engine's local memory. The request has to carry a real
 * ExecutionEngine. Saving with no rows, or expiring with process id 0, is refused before any SQL.
 * The state machine's ActionFactory resolves the composition-override context to OverrideService.
 * Request builds a one-child rule whose child holds the text and its parameter type.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Service.StateMachine;
using Xunit;

namespace TALLENEX.GalveVo.Service.Matching.Tests
{
    // No database here: only what runs before or without a SQL call.
    public class OverrideTests
    {
        [Fact]
        public void OverrideValueIsTheConstantOrTheCurrentAttributeValue()
        {
            var engine = new ExecutionEngine(new RulesCache(), new MemoryModule());
            // The row is stored under "ldm.security.row", so the attribute reference
            // "ldm.security.row.price" reads "101.5" from it.
            engine.LocalMemory.SetElement("ldm.security.row", ResultType.Data, new Dictionary<string, string> { { "price", "101.5" } });
            var service = new OverrideService();

            // A Static child gives its text back unchanged, "99".
            var constant = service.CalculateOverrideValue(Request(engine, "Price", ParameterType.Static, "99"));
            var attribute = service.CalculateOverrideValue(Request(engine, "Price", ParameterType.AttributeDataXPath, "ldm.security.row.price"));

            Assert.Equal("99", constant.Value);
            Assert.Equal("101.5", attribute.Value);
        }

        [Fact]
        public void OverrideCalculationNeedsTheLogicEngineTypes()
        {
            // ExecutionEngine is given a string here, not an engine.
            var request = new CalculateOverrideValueRequest { ExecutionEngine = "engine", LogicRule = new LogicRule("Price", ResultType.String, RuleType.SingleValue, "Override") };

            var error = Assert.Throws<ArgumentException>(() => new OverrideService().CalculateOverrideValue(request));

            // The failed cast surfaces as an ArgumentException with the InvalidCastException
            // inside it.
            Assert.IsType<InvalidCastException>(error.InnerException);
        }

        [Fact]
        public void OverridesWithoutRowsOrProcessAreRefusedBeforeTheDatabase()
        {
            var service = new OverrideService();
            // An empty SourceRowIds list is refused just as a missing one would be.
            var save = new SaveOverrideRequest { OverrideDefinition = new OverrideDefinition(), SourceEntityId = 5, SourceRowIds = new List<long>() };
            var expireAll = new ExpireOverridesByProcessIdRequest { Activity = ActivityType.Matching, ProcessId = 0, UserId = "tester" };

            Assert.Throws<ArgumentNullException>(() => service.SaveOverride(save));
            // A process id of 0 would expire the overrides of every process.
            Assert.Equal("request.ProcessId", Assert.Throws<ArgumentNullException>(() => service.ExpireOverridesByProcessId(expireAll)).ParamName);
        }

        [Fact]
        public void StateMachineFindsOverrideServiceAsTheOverrideContextHandler()
        {
            // The handler is found through the state machine's factory, by context id.
            IActionable handler = new ActionFactory().GetInstance((long)ContextType.CompositionOverrideCreated);

            Assert.IsType<OverrideService>(handler);
        }

        private static CalculateOverrideValueRequest Request(ExecutionEngine engine, string name, ParameterType type, string text)
        {
            // A single child carries the value text and says whether it is a constant or an
            // attribute reference.
            var rule = new LogicRule(0, name, ResultType.String, RuleType.SingleValue,
                new List<IRuleChild> { new RuleChild(text, type) }, null, "Override", "", false, null, null, null, true, 0);
            return new CalculateOverrideValueRequest { ExecutionEngine = engine, LogicRule = rule };
        }
    }
}
