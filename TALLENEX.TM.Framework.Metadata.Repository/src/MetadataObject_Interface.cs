using System;

namespace TALLENEX.TM.Framework.Metadata.Repository
{
    /// <summary>
    /// Interface to be implemented by any Metadata Object
    /// </summary>
    public interface IMetadataObject
    {
        _object _object
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Enum of MetadataObjectTypes
    /// </summary>
    public enum MetadataObjectType
    {
        /// <summary>
        /// The ids count up from 1 in order: AttributeGroup is 2 and Schema is 5.
        /// </summary>
        Entity = 1,
        AttributeGroup,
        Attribute,
        Relationship,
        Schema
    }
}
