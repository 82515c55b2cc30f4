/*
 * Returns the IActionable that handles a given context id.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
	public interface IActionableFactory
	{
		IActionable GetInstance(Int64 contextId);
	}
}
