/*
 * Describes the sources an extract reads from. The base carries an alias. A composition view adds
 * id, name, timestamp and columns, and a match set adds columns plus inline rows of fields. Both
 * subclasses share one data-contract namespace so that they can appear polymorphically where a
 * DataSource is expected.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    [ DataContract (Namespace=Namespace, Name="data-source") ]
    public class DataSource
    {
        public const string Namespace = "http://contracts.example/api/composition/extract/data-model";

        [DataMember (IsRequired=false)]
        [XmlAttribute (AttributeName="alias")]
        public string Alias { get; set; }
    }

    /// <summary>
    /// Both id and timestamp are optional, and only the name is required by the data contract.
    /// </summary>
    [ DataContract (Namespace=DataSource.Namespace,Name="composition-view") ]
    public class CompositionView : DataSource
    {
        [ DataMember (IsRequired=false) ]
        [ XmlAttribute (AttributeName="id") ]
        public long ID { get; set; }

        [ DataMember (IsRequired=true) ]
        [ XmlAttribute (AttributeName="name") ]
        public string Name { get; set; }

        [ DataMember (IsRequired=false) ]
        [ XmlAttribute (AttributeName="timestamp") ]
        public string TimeStamp { get; set; }

        [ DataMember (IsRequired=false) ]
        [ XmlArray (ElementName="columns") ]
        [ XmlArrayItem (typeof (Column), ElementName="column") ]
        public Column[] Columns { get; set; }
    }

    [ DataContract (Namespace=DataSource.Namespace, Name="match-set") ]
    public class MatchSet : DataSource
    {
        /// <summary>
        /// With IsNullable=false, a null Columns array is left out of the XML instead of being
        /// written as nil.
        /// </summary>
        [ DataMember (IsRequired=true) ]
        [ XmlArray ("columns", IsNullable=false) ]
        [ XmlArrayItem (typeof (Column), ElementName="column") ]
        public Column[] Columns { get; set; }

        /// <summary>
        /// Each NestingLevel 0 item is an "r" row and each NestingLevel 1 item is a "c" cell; for
        /// example, Data = [[a, b]] becomes
        /// &lt;data&gt;&lt;r&gt;&lt;c&gt;a&lt;/c&gt;&lt;c&gt;b&lt;/c&gt;&lt;/r&gt;&lt;/data&gt;,
        /// and a null Data is written as a nil "data" element.
        /// </summary>
        [ DataMember (IsRequired=true) ] // as data can be null, it's required
        [ XmlArray ("data", IsNullable=true) ]
        [ XmlArrayItem (typeof (Field[]), NestingLevel=0, ElementName="r") ]
        [ XmlArrayItem (typeof (Field), NestingLevel=1, ElementName="c") ]
        public Field[][] Data { get; set; }
    }
}
