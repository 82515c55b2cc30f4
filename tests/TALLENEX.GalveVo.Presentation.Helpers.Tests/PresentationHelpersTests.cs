using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.Visualization3D;
using TALLENEX.GalveVo.Presentation.Helpers;
using Xunit;

namespace TALLENEX.GalveVo.Presentation.Helpers.Tests
{
    // One collection runs its classes in file order: these first, because once Mono's ASP.NET cache
    // has loaded the web configuration, Windsor no longer finds the castle section in App.config.
    [Collection("AppDomain")]
    public class HelperTests
    {
        [Fact]
        public void ExceptionAttributesKeepOnlyNameValuePairs()
        {
            var values = ExceptionAttributeValue.GetListFromString("A=1|B|C=x=y");
            Assert.Equal("A", values.Single().Name);
            Assert.Equal("1", values.Single().Value);
            Assert.Null(ExceptionAttributeValue.GetListFromString(""));
        }

        [Fact]
        public void FixedLengthFormatsOfferOnlyTheFixedLengthFileTypes()
        {
            var types = new AcquisitionHelper().GetFileTypes("FixedLength");
            Assert.Equal(new[] { "ImportFixedLengthFlatFileSingleRecordType", "ImportFixedLengthFlatFileMultipleRecordType" }, types.Select(t => t.Name));
            Assert.Equal(new[] { 7, 8 }, types.Select(t => t.Value));
        }

        [Fact]
        public void WorkItemTypeFollowsTheContextHandler()
        {
            Assert.Equal(StateMachineHelper.ItemObjectEnum.Exception, StateMachineHelper.GetUnderlyingItemType(1));
            Assert.Equal(StateMachineHelper.ItemObjectEnum.Override, StateMachineHelper.GetUnderlyingItemType(2));
            Assert.Equal(StateMachineHelper.ItemObjectEnum.Unknown, StateMachineHelper.GetUnderlyingItemType(99));
        }

        [Fact]
        public void FocusEntityColumnsLeaveOutRelatedEntities()
        {
            var v = new Visualization("Trades", "Trade", "src", true);
            Assert.Null(VisualizationHelper.GetFocusEntityVisualizationColumns(v));
            v.VisualizationColumns.Add(new VisualizationColumn { EntityName = "Trade", AttributeName = "Price" });
            v.VisualizationColumns.Add(new VisualizationColumn { EntityName = "Broker", AttributeName = "Name" });
            Assert.Equal("Price", VisualizationHelper.GetFocusEntityVisualizationColumns(v).Single().AttributeName);
        }

        [Fact]
        public void DistinctCompositionViewsKeepOneViewPerComposition()
        {
            var views = new List<CompositionViewSelection>
            {
                new CompositionViewSelection { CompositionId = 1, CompositionName = "Prices", CompositionViewId = 10 },
                new CompositionViewSelection { CompositionId = 1, CompositionName = "Prices", CompositionViewId = 11 },
                new CompositionViewSelection { CompositionId = 2, CompositionName = "Trades", CompositionViewId = 12 }
            };
            var distinct = views.Distinct(new CompositionViewSelection.CompositionViewComparer()).ToList();
            Assert.Equal(new long[] { 10, 12 }, distinct.Select(v => v.CompositionViewId));
        }
    }

    [Collection("AppDomain")]
    public class SeverityCacheTests : IDisposable
    {
        public SeverityCacheTests()
        {
            // Mono's ASP.NET cache reads the web application's settings, so the test domain names one.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            ExceptionHelper.StoreInCache(ExceptionHelper.EXCEPTION_SEVERITIES, new List<GalveVoExceptionSeverity>
            {
                new GalveVoExceptionSeverity { Id = 0, Name = "None" },
                new GalveVoExceptionSeverity { Id = 1, Name = "High", IsActionable = true },
                new GalveVoExceptionSeverity { Id = 2, Name = "Low" }
            }, ExceptionHelper.EXCEPTION_HELPER_CACHE_KEY);
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            AppDomain.CurrentDomain.SetData(".appVPath", null);
            AppDomain.CurrentDomain.SetData(".appPath", null);
        }

        [Fact]
        public void DashboardSeverityLegendLeavesOutSeverityZero()
        {
            Assert.Equal(new[] { "High", "Low" }, DashBoardHelper.GetLegendTitles(true));
        }

        [Fact]
        public void OnlyActionableSeveritiesAreActionableByNameOrId()
        {
            Assert.True(ExceptionHelper.IsSeverityActionable("High"));
            Assert.False(ExceptionHelper.IsSeverityActionable("high"));
            Assert.False(ExceptionHelper.IsSeverityActionable(2));
        }

        [Fact]
        public void RemovingTheDependencyKeyEvictsTheSeverities()
        {
            ExceptionHelper.RemoveFromCache(new[] { ExceptionHelper.EXCEPTION_HELPER_CACHE_KEY });
            Assert.Null(ExceptionHelper.GetCacheItem(ExceptionHelper.EXCEPTION_SEVERITIES));
        }

        [Fact]
        public void UserCacheItemsAreKeptPerUser()
        {
            Common.AddUserItemToCache("Views", "a-views", null, "alice");
            Assert.Equal("a-views", Common.GetUserItem("Views", "alice"));
            Assert.Null(Common.GetUserItem("Views", "bob"));
        }
    }
}
