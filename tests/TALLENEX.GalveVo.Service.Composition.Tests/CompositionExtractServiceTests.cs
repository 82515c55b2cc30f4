using System;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;
using Xunit;

namespace TALLENEX.GalveVo.Service.Composition.Tests
{
    public class CompositionExtractServiceTests
    {
        // A request must name a composition view (by name or id) before anything is read; a match set alone is not one.
        [Fact]
        public void RequestWithoutCompositionViewIsRejected()
        {
            GetDataRequest request = GetDataRequestBuilder.Create().Add(new MatchSet { Columns = new Column[0] });

            Assert.Throws<ArgumentException>(() => new CompositionExtractService().GetData(request));
        }
    }
}
