/*
 * Returns the id under which the override was saved.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class SaveOverrideResponse
    {
        public long OverrideId { get; set; }
    }
}
