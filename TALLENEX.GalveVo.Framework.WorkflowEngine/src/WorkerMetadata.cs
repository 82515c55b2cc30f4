/*
 * Holds one group and subgroup of a worker's named attributes, the unit that WorkerMetadataAdmin
 * saves and loads. The constructor refuses a null or empty group and a null or empty attribute
 * list; a null subgroup is allowed.
 */
using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    public class WorkerMetadata
    {
        public WorkerMetadata(string group, string subgroup, List<WorkerAttribute> attributes)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (group.Length == 0)
                throw new ArgumentException("The group value cannot be an empty string.");
            if (attributes == null)
                throw new ArgumentNullException("attributes");
            if (attributes.Count == 0)
                throw new ArgumentException("The attributes collection cannot be empty.");

            this.Group = group;
            this.Subgroup = subgroup;
            this.Attributes = attributes;
        }

        public string Group { get; private set; }
        public string Subgroup { get; private set; }
        public List<WorkerAttribute> Attributes { get; private set;}
    }
}
