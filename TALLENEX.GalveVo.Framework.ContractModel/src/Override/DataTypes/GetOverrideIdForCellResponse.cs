/*
 * Returns the id of the override found for the cell.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class GetOverrideIdForCellResponse
    {
        public long OverrideId { get; set; }
    }
}
