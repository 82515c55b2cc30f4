/*
 * Exception raised when a named entity cannot be found; it carries only that entity's name.
 */
namespace TALLENEX.GalveVo.Service.Tagging
{
    using System;

    public class EntityNotFoundException : Exception
    {
        public string EntityName { get; private set; }

        public EntityNotFoundException(string entityName)
        {
            EntityName = entityName;
        }
    }
}
