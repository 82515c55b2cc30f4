/*
 * Tests presentation helpers directly: exception attribute parsing, file types, work item types,
 * visualization columns and composition views. The severity and user cache helpers run inside a
 * separate AppDomain created by WebCacheDomain. Each public method of WebCacheDomain first seeds
 * an HttpContext and the severity list there, then returns plain values that the tests in the
 * default domain assert on.
 */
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
    public class HelperTests
    {
        [Fact]
        public void ExceptionAttributesKeepOnlyNameValuePairs()
        {
            // Only A=1 is kept: B has no "=" and C=x=y has two.
            var values = ExceptionAttributeValue.GetListFromString("A=1|B|C=x=y");
            Assert.Equal("A", values.Single().Name);
            Assert.Equal("1", values.Single().Value);
            // An empty text gives null rather than an empty list.
            Assert.Null(ExceptionAttributeValue.GetListFromString(""));
        }

        [Fact]
        public void FixedLengthFormatsOfferOnlyTheFixedLengthFileTypes()
        {
            var types = new AcquisitionHelper().GetFileTypes("FixedLength");
            Assert.Equal(new[] { "ImportFixedLengthFlatFileSingleRecordType", "ImportFixedLengthFlatFileMultipleRecordType" }, types.Select(t => t.Name));
            // The names and their values come back in the order shown.
            Assert.Equal(new[] { 7, 8 }, types.Select(t => t.Value));
        }

        [Fact]
        public void WorkItemTypeFollowsTheContextHandler()
        {
            Assert.Equal(StateMachineHelper.ItemObjectEnum.Exception, StateMachineHelper.GetUnderlyingItemType(1));
            Assert.Equal(StateMachineHelper.ItemObjectEnum.Override, StateMachineHelper.GetUnderlyingItemType(2));
            // Any id other than 1 or 2 maps to Unknown.
            Assert.Equal(StateMachineHelper.ItemObjectEnum.Unknown, StateMachineHelper.GetUnderlyingItemType(99));
        }

        [Fact]
        public void FocusEntityColumnsLeaveOutRelatedEntities()
        {
            var v = new Visualization("Trades", "Trade", "src", true);
            // With no columns the helper returns null, not an empty list.
            Assert.Null(VisualizationHelper.GetFocusEntityVisualizationColumns(v));
            v.VisualizationColumns.Add(new VisualizationColumn { EntityName = "Trade", AttributeName = "Price" });
            v.VisualizationColumns.Add(new VisualizationColumn { EntityName = "Broker", AttributeName = "Name" });
            // Only columns of the entity Trade are kept; the Broker column is left out.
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
            // The comparer treats views of the same composition as equal, and Distinct keeps the
            // first, so view 11 is dropped.
            var distinct = views.Distinct(new CompositionViewSelection.CompositionViewComparer()).ToList();
            Assert.Equal(new long[] { 10, 12 }, distinct.Select(v => v.CompositionViewId));
        }
    }

    public class SeverityCacheTests
    {
        // Mono's ASP.NET cache switches its domain's configuration to the web application's, after
        // which App.config (Windsor, connection strings) is no longer read, so the cache runs in a
        // domain of its own.
        private static readonly WebCacheDomain Web = WebCacheDomain.Create();

        [Fact]
        public void DashboardSeverityLegendLeavesOutSeverityZero()
        {
            // The seeded list has None (id 0), High and Low; the legend keeps the last two in
            // order.
            Assert.Equal(new[] { "High", "Low" }, Web.LegendTitles());
        }

        [Fact]
        public void OnlyActionableSeveritiesAreActionableByNameOrId()
        {
            // The name "High" is actionable but "high" is not, so names are matched with case. Id
            // 2 (Low) is not actionable.
            Assert.Equal(new[] { true, false, false }, Web.Actionable("High", "high", 2));
        }

        [Fact]
        public void RemovingTheDependencyKeyEvictsTheSeverities()
        {
            // The severities were stored with the helper's cache key as their dependency, so
            // removing that key evicts them as well.
            Assert.Null(Web.SeveritiesAfterRemove());
        }

        [Fact]
        public void UserCacheItemsAreKeptPerUser()
        {
            // An item stored for one user is not visible to another, who gets null.
            Assert.Equal(new object[] { "a-views", null }, Web.UserItems());
        }
    }

    /// <summary>
    /// Deriving from MarshalByRefObject makes the caller hold a proxy, so every method runs inside
    /// the new domain and only its return values cross back.
    /// </summary>
    public class WebCacheDomain : MarshalByRefObject
    {
        public static WebCacheDomain Create()
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            // The new domain copies the current setup, so it loads the same assemblies from the
            // same base directory.
            var domain = AppDomain.CreateDomain("web", null, setup);
            // These two values give the ASP.NET runtime in the new domain an application root:
            // virtual path "/" mapped to the test directory.
            domain.SetData(".appVPath", "/");
            domain.SetData(".appPath", setup.ApplicationBase);
            // The instance is created in the new domain and unwrapped to a proxy.
            return (WebCacheDomain)domain.CreateInstanceAndUnwrap(typeof(WebCacheDomain).Assembly.FullName, typeof(WebCacheDomain).FullName);
        }

        private static void Seed()
        {
            // Each method seeds again because every call runs on a fresh HttpContext. The request
            // only needs to exist, not to be served.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            // Only the severity with id 1 is actionable, which the Actionable and legend tests
            // rely on.
            ExceptionHelper.StoreInCache(ExceptionHelper.EXCEPTION_SEVERITIES, new List<GalveVoExceptionSeverity>
            {
                new GalveVoExceptionSeverity { Id = 0, Name = "None" },
                new GalveVoExceptionSeverity { Id = 1, Name = "High", IsActionable = true },
                new GalveVoExceptionSeverity { Id = 2, Name = "Low" }
            }, ExceptionHelper.EXCEPTION_HELPER_CACHE_KEY);
        }

        public string[] LegendTitles()
        {
            Seed();
            return DashBoardHelper.GetLegendTitles(true).ToArray();
        }

        public bool[] Actionable(string name, string otherCase, long notActionableId)
        {
            Seed();
            return new[] { ExceptionHelper.IsSeverityActionable(name), ExceptionHelper.IsSeverityActionable(otherCase), ExceptionHelper.IsSeverityActionable(notActionableId) };
        }

        public object SeveritiesAfterRemove()
        {
            Seed();
            // Removal goes through the dependency key, not the severities' own key.
            ExceptionHelper.RemoveFromCache(new[] { ExceptionHelper.EXCEPTION_HELPER_CACHE_KEY });
            return ExceptionHelper.GetCacheItem(ExceptionHelper.EXCEPTION_SEVERITIES);
        }

        public object[] UserItems()
        {
            Seed();
            // The third argument is null here; only the user name keeps the two items apart.
            Common.AddUserItemToCache("Views", "a-views", null, "alice");
            return new[] { Common.GetUserItem("Views", "alice"), Common.GetUserItem("Views", "bob") };
        }
    }
}
