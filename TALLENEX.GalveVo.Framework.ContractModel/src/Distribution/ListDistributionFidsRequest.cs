using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Distribution
{
    [DataContract]
    public class ListDistributionFidsRequest
    {
       /// <summary>
       /// The composition id for which you are retrieving all the associated Fids.
       /// </summary>
       [DataMember]
       public long CompositionId { get; set; }

    }
}
