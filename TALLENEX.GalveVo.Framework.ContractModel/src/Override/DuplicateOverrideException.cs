/*
 * Carries a fixed message saying the cell already has an override, plus ExistingOverrideId, which
 * is set only in the constructor.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override
{
	public class DuplicateOverrideException : Exception
	{
		public long ExistingOverrideId { get; private set; }

		public DuplicateOverrideException(long existingOverrideId) :
			base("This cell already has an override defined on it.")
		{
			this.ExistingOverrideId = existingOverrideId;
		}
	}
}
