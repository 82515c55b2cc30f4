/*
 * Exception raised when no item with the given id exists in the named entity; it carries both
 * values.
 */
namespace TALLENEX.GalveVo.Service.Tagging
{
    using System;

    public class ItemNotFoundException : Exception
    {
        public long ItemId { get; set; }

        public string EntityName { get; set; }

        public ItemNotFoundException(string entityName, long itemId)
        {
            ItemId = itemId;
            EntityName = entityName;
        }
    }
}
