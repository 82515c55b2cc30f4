using System;
using System.Linq;
using System.Web.Caching;
using System.Web;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    /// <summary>
    /// Static methods for retrieving and updating context wide resources
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Joins user name and item key into a per-user cache key, e.g. "jdoe" and "Views" give
        /// "jdoe\Views".
        /// </summary>
        public const string Separator = "\\";

        /// <summary>
        /// Adds to cache a user context specific item with the specified cached key and dependecy.
        /// </summary>
        /// <param name="itemCacheKey">The cache key referencing the item</param>
        /// <param name="item">The item</param>
        /// <param name="dependencyCacheKey">The key that references an item in the cache that will act the item's dependency.</param>
        public static void AddUserItemToCache(string itemCacheKey, object item, string dependencyCacheKey, string userName)
        {
            // A dependency key missing from the cache would evict the item at once, so it is added
            // first, as ExceptionHelper.StoreInCache does; without a key the item has no dependency.
            if (!string.IsNullOrEmpty(dependencyCacheKey) && HttpContext.Current.Cache[dependencyCacheKey] == null)
            {
                HttpContext.Current.Cache[dependencyCacheKey] = new Object();
            }
            HttpContext.Current.Cache.Insert(userName + Separator + itemCacheKey, item,
                string.IsNullOrEmpty(dependencyCacheKey) ? null : new CacheDependency(null, new string[] { dependencyCacheKey }));
        }

        /// <summary>
        /// Gets user context specific item in the Cache.
        /// </summary>
        /// <param name="itemCacheKey">The cache key referencing the item</param>
        public static object GetUserItem(string itemCacheKey, string userName)
        {
            return HttpContext.Current.Cache[userName + Separator + itemCacheKey];
        }

        /// <summary>
        /// Invalidates the specific user context entries in the cache.
        /// </summary>
        /// <param name="itemCacheKey"></param>
        public static void InvalidateUserItemCache(string itemCacheKey, string userName)
        {
            HttpContext.Current.Cache[userName + Separator + itemCacheKey] = new Object();
        }

        /// <summary>
        /// Adds to cache a given item with the specified cached key and dependecy.
        /// </summary>
        /// <param name="itemCacheKey">The cache key referencing the item</param>
        /// <param name="item">The item</param>
        /// <param name="dependencyCacheKey">The key that references an item in the cache that will act the item's dependency.</param>
        public static void AddItemToCache(string itemCacheKey, object item, string dependencyCacheKey)
        {
            HttpContext.Current.Cache.Insert(itemCacheKey, item, new CacheDependency(null, new string[] { dependencyCacheKey }), Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20), CacheItemPriority.High, null);
        }

        /// <summary>
        /// Adds to cache a given item with the specified cached key and dependecy.
        /// </summary>
        /// <param name="itemCacheKey">The cache key referencing the item</param>
        /// <param name="item">The item</param>
        /// <param name="dependencyCacheKeys">The keys that references items in the cache that will all act the item's dependency.</param>
        public static void AddItemToCache(string itemCacheKey, object item, string[] dependencyCacheKeys)
        {
            HttpContext.Current.Cache.Insert(itemCacheKey, item, new CacheDependency(null, dependencyCacheKeys), Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20), CacheItemPriority.High, null);
        }

        /// <summary>
        /// Invalidates the specific entries from the cache.
        /// </summary>
        /// <param name="itemCacheKey"></param>
        public static void InvalidateCache(string itemCacheKey)
        {
            HttpContext.Current.Cache[itemCacheKey] = new Object();
        }

        /// <summary>
        /// Gets an item from the cache associated with the supplied key.
        /// </summary>
        /// <param name="itemCacheKey">Cache key that references the item</param>
        /// <returns></returns>
        public static object GetItem(string itemCacheKey)
        {
            return HttpContext.Current.Cache[itemCacheKey];
        }
    }
}
