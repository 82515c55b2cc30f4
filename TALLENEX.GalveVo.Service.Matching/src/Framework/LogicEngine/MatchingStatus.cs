/*
 * Pairs a numeric status id with a name; the constructor alone assigns both, without validating
 * either.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class MatchingStatus
    {
        public MatchingStatus(int statusId, string statusName) 
        {
            Id = statusId;
            Name = statusName;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }

    }
}
