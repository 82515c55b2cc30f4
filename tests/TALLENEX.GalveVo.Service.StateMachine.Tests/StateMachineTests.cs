/*
 * Tests the state machine's factories and its argument checks without a database.
 * GuardConditionFactory returns one condition object per guard type, or none for role guards.
 * ActionFactory resolves each context to its handler, reusing one instance per context and
 * throwing for a context without a handler. The manager service refuses transitions without a user
 * and turns bulk calls on no work items into empty successes.
 */
using System;
using System.Collections.Generic;
using Castle.MicroKernel;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Service.ExceptionManager;
using TALLENEX.GalveVo.Service.StateMachine.GuardConditions;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.Service.StateMachine.Tests
{
    // No database here: only what runs before or without a SQL call.
    public class StateMachineTests
    {
        [Fact]
        public void GuardConditionFactoryGivesTheCheckOfEachGuardType()
        {
            Assert.IsType<ForEyesGuardCondition>(GuardConditionFactory.GuardCondtionInstance(GuardConditionType.ForEyes));
            Assert.IsType<DismissOnlyGuardCondition>(GuardConditionFactory.GuardCondtionInstance(GuardConditionType.DismissOnly));
            // Role guards are applied by the transition query, not by a condition object.
            Assert.Null(GuardConditionFactory.GuardCondtionInstance(GuardConditionType.Role));
        }

        [Fact]
        public void ActionFactoryResolvesOneExceptionHandlerPerContext()
        {
            var factory = new ActionFactory();

            // An exception context resolves to ExceptionManagerService.
            IActionable composition = factory.GetInstance((long)ContextType.CompositionExceptionRaised);

            Assert.IsType<ExceptionManagerService>(composition);
            // Asking twice for one context gives the same instance, while another context gives a
            // different one.
            Assert.Same(composition, factory.GetInstance((long)ContextType.CompositionExceptionRaised));
            Assert.NotSame(composition, factory.GetInstance((long)ContextType.MappingExceptionRaised));
        }

        [Fact]
        public void ActionFactoryFailsForAContextWithoutHandler()
        {
            // No handler is registered for the Matching context, so resolution throws the
            // container's ComponentNotFoundException.
            Assert.Throws<ComponentNotFoundException>(() => new ActionFactory().GetInstance((long)ContextType.Matching));
        }

        [Fact]
        public void ApplyTransitionWithoutUserIsRefused()
        {
            // The cast picks the constructor taking a DDLService. The calls below show they return
            // or throw without using it.
            var service = new StateMachineManagerService((DDLService)null);

            var error = Assert.Throws<ArgumentNullException>(() => service.ApplyTransition(new ApplyTransitionRequest { ContextId = 1, StateTransitionId = 1 }));
            // A request that exists but has no user is reported with the parameter name "request".
            Assert.Equal("request", error.ParamName);
            Assert.Throws<ArgumentNullException>(() => service.ApplyTransitions(new ApplyTransitionsRequest { ContextId = 1 }));
        }

        [Fact]
        public void BulkOperationsOnNoWorkItemsChangeAndCountNothing()
        {
            var service = new StateMachineManagerService((DDLService)null);
            var none = new List<long>();

            // Every bulk call gets an empty id list and a user.
            var operations = service.GetAllAvailableBulkOperations(new GetAllAvailableBulkOperationsRequest { WorkitemIds = none, UserId = "u" });
            var counts = service.ApplyBulkTransitionCounts(new ApplyBulkTransitionCountsRequest { WorkitemIds = none, UserId = "u" });
            var applied = service.ApplyBulkTransition(new ApplyBulkTransitionRequest { WorkitemIds = none, UserId = "u" });

            // An empty list is a success with empty operations and counts, not an error.
            Assert.True(operations.Succeeded && counts.Succeeded && applied.Succeeded);
            Assert.Empty(operations.Operations);
            Assert.Empty(counts.ActivityCounts);
        }
    }
}
