/*
 * Checks of ExceptionManagerService that finish before any SQL call. The exception type list
 * mirrors the ExceptionType enum, and work item values leave out fields the exception does not
 * have. A transition without a value returns the object and allows a work item, and an add or
 * update request without an exception is refused.
 */
using System;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using Xunit;

namespace TALLENEX.GalveVo.Service.ExceptionManager.Tests
{
    // No database here: only what runs before or without a SQL call.
    public class ExceptionManagerServiceTests
    {
        [Fact]
        public void ExceptionTypesAreTheMembersOfExceptionType()
        {
            var types = new ExceptionManagerService().ListAllExceptionTypes().GalveVoExceptionTypes;

            // One list entry per enum member, so adding a member to ExceptionType changes the
            // expected count.
            Assert.Equal(Enum.GetValues(typeof(ExceptionType)).Length, types.Count);
            Assert.Equal("Error", types.Single(t => t.Id == (long)ExceptionType.Error).Name);
        }

        [Fact]
        public void WorkItemValuesLeaveOutWhatTheExceptionLacks()
        {
            // The state machine writes each present value with ToString(), so a null must not be passed on.
            var values = ExceptionManagerService.GetWorkItemValues(new GalveVoExceptionCore { ExceptionMessage = "Validation failed", SourceRowPrimaryKey = null });

            Assert.Equal("Validation failed", values[ExceptionManagerService.ExceptionMessageKey]);
            // The null SourceRowPrimaryKey leaves IdentifierKey out of the dictionary altogether,
            // rather than storing it with a null value.
            Assert.False(values.ContainsKey(ExceptionManagerService.IdentifierKey));
        }

        [Fact]
        public void TransitionWithoutValueOnlyMovesTheWorkItemOfTheObject()
        {
            // The request carries no value, so the response is checked only for the object id it
            // echoes and for being allowed to create a work item.
            var response = new ExceptionManagerService().ActionOnTransition(new ActionOnTransitionRequest { ObjectId = 42, Command = "exception_review", UserId = "u" });

            Assert.Equal(42, response.ObjectId);
            Assert.True(response.CanCreateWorkItem);
        }

        [Fact]
        public void UpdateWithoutExceptionIsRefused()
        {
            var service = new ExceptionManagerService();

            // Each request has a user but no exception, and both calls throw before touching the
            // database.
            Assert.Throws<ArgumentNullException>(() => service.UpdateException(new UpdateExceptionRequest { UserId = "u" }));
            Assert.Throws<ArgumentNullException>(() => service.AddException(new AddExceptionRequest { UserId = "u" }));
        }
    }
}
