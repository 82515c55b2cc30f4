using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// The extended properties of one DDL object, found by property name.
    /// </summary>
    public class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        private readonly List<ExtendedProperty> _properties;

        public ExtendedPropertyCollection()
        {
            _properties = new List<ExtendedProperty>();
        }

        /// <summary>
        /// Wraps the property rows of an object row, connected or as disconnected copies.
        /// </summary>
        public ExtendedPropertyCollection(_object propertyObject, DDLObjectManager ddl, bool isDisconnected)
        {
            _properties = new List<ExtendedProperty>();
            foreach (_object_property row in propertyObject._object_properties)
            {
                ExtendedProperty property = new ExtendedProperty();
                property.Create(row, ddl, isDisconnected);
                _properties.Add(property);
            }
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        public bool Contains(string propertyName)
        {
            return _properties.Any(p => p.PropertyName == propertyName);
        }

        /// <summary>
        /// The property with this name, or null when the object has none.
        /// </summary>
        public ExtendedProperty this[string propertyName]
        {
            get { return _properties.FirstOrDefault(p => p.PropertyName == propertyName); }
        }

        public void Add(ExtendedProperty property)
        {
            _properties.Add(property);
        }

        public IEnumerator<ExtendedProperty> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
