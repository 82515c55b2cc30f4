/*
 * Declares a contract for applying a state transition, chosen by an optional transition id with a
 * note and a property dictionary, and for asking whether a work item can be updated.
 */
using System;
using System.Collections.Generic;

using TALLENEX.TM.Framework.DDL;

using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Service.StateMachine;


namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public interface IStateMachine
    {
        void ApplyTransition(Nullable<long> toStateTransitionId, string transitionNote, Dictionary<string, object> properties);
        bool IsUpdateable(long workItemId);
    }
}
