/*
 * Wraps a single where-clause string, which XmlSerializer writes as the text of its element.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    public class Where
    {
        [ DataMember (IsRequired=true) ] 
        [ XmlText () ]
        public string Clause { get; set; }
    }
}
