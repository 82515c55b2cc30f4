/*
 * Two list actions numbered from 1, so the default value 0 matches neither member.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public enum InputListActions
	{
		Append = 1,
		Replace = 2,
	}
}
