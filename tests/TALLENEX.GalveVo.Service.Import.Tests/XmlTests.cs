using System.Xml;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportXML;
using TALLENEX.GalveVo.Service.Import.RDSS;
using Xunit;

namespace TALLENEX.GalveVo.Service.Import.Tests
{
    /// <summary>
    /// The XML imports read the document into a DataSet and go straight on to the staging step, so
    /// without a database only what happens before it can be seen.
    /// </summary>
    public class XmlTests : TestFiles
    {
        // A document that is not well formed fails while it is read, before any staging entity is made.
        [Fact]
        public void XmlFeedThatIsNotWellFormedFailsBeforeStaging()
        {
            string doc = Write("orders.xml", "<orders><order><id>1</id></order>");
            var definition = Definition(new FileFormat { XsltFilePath = "" });

            Assert.ThrowsAny<XmlException>(() => ImportXml.Instance.ImportXmlFile(definition, doc));
        }

        // Only the Header and Data sections of an RDSS file are staged; a missing file or one without them
        // creates nothing.
        [Fact]
        public void RdssFileWithoutHeaderOrDataSectionsCreatesNothing()
        {
            string doc = Write("rdss.xml", "<Rdss><Footer><Row><Count>0</Count></Row></Footer></Rdss>");
            var import = new ImportRdssXml(Definition(new FileFormat()));

            Assert.Empty(import.ImportXmlFile(doc));
            Assert.Empty(import.ImportXmlFile(doc + ".missing"));
        }
    }
}
