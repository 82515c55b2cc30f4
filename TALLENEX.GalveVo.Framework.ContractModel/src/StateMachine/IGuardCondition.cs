/*
 * Decides, for a user name, whether a work item passes the condition.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
  public interface IGuardCondition
  {
    Boolean CheckCondition(Int64 workItemId, String userName);
  }
}
