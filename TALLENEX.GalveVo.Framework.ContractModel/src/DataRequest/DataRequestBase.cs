/*
 * Common abstract base with no members, shared by the data request entity classes.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public abstract class DataRequestBase
	{
		
	}
}
