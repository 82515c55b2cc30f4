/*
 * Gives read and write access by name to the property values attached to one _object. On every
 * call it searches that object's _object_properties list by each entry's _property.property_name.
 */
using System;
using System.Linq;

namespace TALLENEX.TM.Framework.Metadata.Repository
{
    public class ExtendedPropertyCollection
    {
        private _object _obj;

        public ExtendedPropertyCollection(_object obj)
        {
            this._obj = obj;
        }

        public bool Contains(string propertyName)
        {
            _object_property object_property = _obj._object_properties.FirstOrDefault(op => op._property.property_name == propertyName);
            return !(object.ReferenceEquals(object_property, null));
        }

        public string this[string name]
        {
            get
            {
                // SingleOrDefault returns null for an unknown name but throws if two entries share
                // the name, whereas Contains takes the first match.
                _object_property object_property = _obj._object_properties.SingleOrDefault(op => op._property.property_name == name);
                if (object_property != null)
                {
                    return object_property.property_value;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Single makes the setter throw for a missing or duplicated name, and it never
                // creates a new entry.
                _object_property object_property = _obj._object_properties.Single(op => op._property.property_name == name);
                object_property.property_value = value;
            }
        }
    }
}
