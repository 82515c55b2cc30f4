/*
 * Defines a base holder of id, name and label, and three thin subclasses; an entity links to its
 * schema, and an attribute links to its entity.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Common
{
    public class IdNameLabel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }

        public IdNameLabel()
        {
        }

        public IdNameLabel(long id, string name, string label)
        {
            Id = id;
            Name = name;
            Label = label;
        }
    }
    /// <summary>
    /// Implementing IComparer of its own type lets any instance serve as the comparer, for example
    /// when sorting a List of these objects.
    /// </summary>
    public class LightAttribute : IdNameLabel, IComparer<LightAttribute>
    {
        /// <summary>
        /// Orders by Label through culture-sensitive string.CompareTo: a null x.Label throws
        /// NullReferenceException, while a null y.Label makes x sort after y.
        /// </summary>
        public int Compare(LightAttribute x, LightAttribute y)
        {
            return x.Label.CompareTo(y.Label);
        }

        public LightEntity EntityObject { get; set; }
    }

    public class LightSchema : IdNameLabel
    {
    }

    public class LightEntity:IdNameLabel
    {
        public LightSchema Schema { get; set; }
    }           
}
