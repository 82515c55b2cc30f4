/*
 * Service contract with one operation that lists distribution fids; implementations must also
 * provide Dispose.
 */
using System;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Distribution
{
  [ServiceContract]
  public interface IDistribution : IDisposable
  {
    [OperationContract]
    ListDistributionFidsResponse ListDistributionFids(ListDistributionFidsRequest request);
  }
}
