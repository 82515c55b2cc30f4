namespace TALLENEX.GalveVo.Service.Import
{
    /// <summary>
    /// Marks a definition that directs data into the product (import) or out of it
    /// (distribution).
    /// </summary>
    public interface IDataDirectorDefinition
    {
    }
}
