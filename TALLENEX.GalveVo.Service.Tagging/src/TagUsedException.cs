/*
 * An exception that records an entity name and a tag id, both set only through its constructor.
 */
using System;

namespace TALLENEX.GalveVo.Service.Tagging
{
    public class TagUsedException : Exception
    {
        public string EntityName { get; private set; }
        public long TagId { get; private set; }

        public TagUsedException(string entityName, long tagId)
        {
            EntityName = entityName;
            TagId = tagId;
        }
    }
}
