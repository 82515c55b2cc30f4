// Stands in for DevExpress.Utils.Serializing: XtraSerializer/XmlXtraSerializer, which write an object's public
// read/write properties (nested objects included) as XML elements and read them back onto an object.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DevExpress.Utils.Serializing
{
    public abstract class XtraSerializer
    {
        public abstract void SerializeObject(object obj, Stream stream, string appName);
        public abstract void DeserializeObject(object obj, Stream stream, string appName);
    }

    /// <summary>
    /// XML form: &lt;XtraSerializer application="appName"&gt;&lt;Property&gt;value&lt;/Property&gt;...&lt;/XtraSerializer&gt;;
    /// a property whose value is an object holds child elements for that object's properties.
    /// </summary>
    public class XmlXtraSerializer : XtraSerializer
    {
        public override void SerializeObject(object obj, Stream stream, string appName)
        {
            var root = new XElement("XtraSerializer", new XAttribute("version", "1.0"), new XAttribute("application", appName ?? string.Empty));
            Write(root, obj);
            new XDocument(root).Save(stream);
        }

        public override void DeserializeObject(object obj, Stream stream, string appName)
        {
            var root = XDocument.Load(stream).Root;
            var application = (string)root.Attribute("application");
            if (!string.IsNullOrEmpty(appName) && !string.IsNullOrEmpty(application) && application != appName)
                throw new InvalidOperationException("The data was written for '" + application + "', not '" + appName + "'.");
            Read(root, obj);
        }

        static PropertyInfo[] Properties(object obj)
        {
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
        }

        static bool IsSimple(Type type)
        {
            return TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string)) || type == typeof(string);
        }

        /// <summary>
        /// Writes every public readable property whose type converts from a string and has a
        /// setter, and recurses into every other non-null property. DevExpress serializes only
        /// properties marked with XtraSerializableProperty.
        /// </summary>
        static void Write(XElement element, object obj)
        {
            foreach (var property in Properties(obj))
            {
                object value = property.GetValue(obj, null);
                if (value == null)
                    continue;
                if (IsSimple(property.PropertyType))
                {
                    if (property.CanWrite)
                        element.Add(new XElement(property.Name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value)));
                }
                else
                {
                    var child = new XElement(property.Name);
                    Write(child, value);
                    element.Add(child);
                }
            }
        }

        static void Read(XElement element, object obj)
        {
            foreach (var child in element.Elements())
            {
                var property = obj.GetType().GetProperty(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                    continue;
                if (IsSimple(property.PropertyType))
                {
                    if (property.CanWrite)
                        property.SetValue(obj, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(child.Value), null);
                }
                else
                {
                    object value = property.GetValue(obj, null);
                    if (value != null)
                        Read(child, value);
                }
            }
        }
    }
}
