using System.Data.SqlClient;

/// <summary>
/// Any class which contains a functional dependency class to a Replace import will promise a string with corresponding SQL to execute.
/// The replace parms will contain, for instance, the year the replace was made on (necessary for both import purposes as well as data kits)
/// </summary>
namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    /// <summary>
    /// Implementations return SQL text to run for a Replace import, built from parms such as the
    /// year of the replace.
    /// </summary>
    public interface IImportReplaceDependency
    {
        string Execute(object[] parms, SqlConnection conn);
    }
}
