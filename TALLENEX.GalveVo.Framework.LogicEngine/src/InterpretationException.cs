/*
 * Message-only exception, raised when a script's token sequence is unexpected.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	using System;
	public class InterpretationException: Exception
	{
		public InterpretationException(string message)
			: base(message)
		{
		}
	}
}
