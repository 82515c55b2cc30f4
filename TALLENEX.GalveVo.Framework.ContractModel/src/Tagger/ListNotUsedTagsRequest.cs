/*
 * Plain request pairing a rule id with an entity name.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
    using System.ServiceModel;

    public class ListNotUsedTagsRequest
    {
        public long RuleId { get; set; }

        public string EntityName { get; set; }
    }
}
