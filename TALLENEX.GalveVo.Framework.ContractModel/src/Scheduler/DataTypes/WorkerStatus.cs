/*
 * Worker outcome codes: None is 0, then Success 1, Failed 2 and Inconclusive 3.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
  public enum WorkerStatus
  {
    None = 0,
    Success , 
    Failed ,
    Inconclusive 
  }
}
