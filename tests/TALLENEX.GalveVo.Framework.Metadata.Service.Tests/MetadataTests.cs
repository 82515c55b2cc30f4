/*
 * Checks how MetadataManager splits four-part attribute names, and that MetadataService refuses a
 * request without a tag rule type.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using Xunit;

namespace TALLENEX.GalveVo.Framework.Metadata.Service.Tests
{
    public class MetadataTests
    {
        [Fact]
        public void FourPartAttributeNamesSplitIntoAttributeAndEntityNames()
        {
            Assert.Equal("Price", MetadataManager.GetAttributeNameFromFourPartsName("src.v1.Orders.Price"));
            // The entity's full name is made of the first and third parts, without the second; the
            // three-part name keeps the first three parts.
            Assert.Equal("src.Orders", MetadataManager.GetEntityFullNameFromAttributeFourPartsName("src.v1.Orders.Price"));
            Assert.Equal("src.v1.Orders", MetadataManager.GetEntityThreePartsNameFromAttributeFourPartsName("src.v1.Orders.Price"));
        }

        [Fact]
        public void AttributeNameWithoutFourPartsIsRejected()
        {
            // A three-part name throws ArgumentException instead of being read as a shorter form.
            Assert.Throws<ArgumentException>(() => MetadataManager.GetAttributeNameFromFourPartsName("src.Orders.Price"));
        }

        [Fact]
        public void EntitiesByTagRuleTypeRejectsAMissingRuleType()
        {
            var service = new MetadataService();

            // A TagRuleTypeId of 0 counts as missing and gives ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => service.GetEntitiesByTagRuleType(new GetEntitiesByTagRuleTypeRequest { TagRuleTypeId = 0 }));
        }
    }
}
