/*
 * Small wire types for extract data: column descriptors, single cell values, and rows of cells
 * with short XML element names.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    public class Column
    {
        [ DataMember (IsRequired=true) ]
        [ XmlAttribute (AttributeName="id") ]
        public int ID { get; set; }

        [ DataMember (IsRequired=true) ]
        [ XmlAttribute (AttributeName="name") ]
        public string Name { get; set; }

        [ DataMember (IsRequired=true) ]
        [ XmlAttribute (AttributeName="match-type") ]
        public string MatchType { get; set; }
    }

    public class Field
    {
        [ DataMember (IsRequired=true) ]
        [ XmlAttribute (AttributeName="id") ]
        public int ID { get; set; }

        /// <summary>
        /// XmlText writes Value as the element's text content, so a field serializes as something
        /// like &lt;c id="3"&gt;text&lt;/c&gt;.
        /// </summary>
        [ DataMember (IsRequired=true) ]
        [ XmlText () ]
        public string Value { get; set; }
    }

    public class Row
    {
        /// <summary>
        /// Serializes as an "r" element that wraps one "c" element per Field.
        /// </summary>
        [ DataMember (IsRequired=true) ]
        [ XmlArray ("r") ]
        [ XmlArrayItem (typeof (Field), ElementName="c") ]
        public Field[] Fields { get; set; }
    }

}
