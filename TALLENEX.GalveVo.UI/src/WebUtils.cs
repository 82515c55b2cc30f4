/*
 * Static helpers for the current ASP.NET request. They set response cache headers for pages and
 * downloads, read the client address and session id, and list the folders under App_Themes. Most
 * members read HttpContext.Current directly. DisableBrowserCache and GetRequestIp check it for
 * null first, and GetThemes turns any failure into a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace TALLENEX.GalveVo.UI
{
	public class WebUtils
	{
        /// <summary>
        /// Matches the trailing run of word or whitespace characters, i.e. the last folder name of
        /// a path. For example, "...\App_Themes\Blue Sky" yields "Blue Sky", but
        /// "...\App_Themes\Dark-Red" yields "Red".
        /// </summary>
        private static readonly Regex __themePattern = new Regex(@"([\w\s\d]+)$", RegexOptions.Compiled);
        
		/// <summary>
		/// Sets expiry one day in the past plus no-cache and no-store. It throws a
		/// NullReferenceException outside a request, since HttpContext.Current is not checked.
		/// </summary>
		public static void DisableCaching()
		{
			HttpContext.Current.Response.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
			HttpContext.Current.Response.Cache.SetValidUntilExpires(false);
			HttpContext.Current.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
			HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			HttpContext.Current.Response.Cache.SetNoStore();
		}
        /// <summary>
        /// This variant sets expiry one day ahead but also no-store and no-cache, and adds the
        /// post-check/pre-check cache-control extension. It does nothing when there is no current
        /// request.
        /// </summary>
        public static void DisableBrowserCache()
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Response.Cache.SetExpires(DateTime.UtcNow.AddDays(1));
                HttpContext.Current.Response.Cache.SetNoStore();
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                HttpContext.Current.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
                HttpContext.Current.Response.Cache.AppendCacheExtension("post-check=0,pre-check=0");
            }
        }
        /// <summary>
        /// Downloads are marked Private with past expiry. The no-store header is skipped when the
        /// lower-cased browser name contains "ie"; this is a plain substring test.
        /// </summary>
        public static void DisableDownloadCache()
        {
            HttpContext.Current.Response.Cache.SetExpires(DateTime.UtcNow.AddYears(-1));
            if (!HttpContext.Current.Request.Browser.Browser.ToLower().Contains("ie"))
            {
                HttpContext.Current.Response.Cache.SetNoStore();
            }
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);
            HttpContext.Current.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
            HttpContext.Current.Response.Cache.AppendCacheExtension("post-check=0,pre-check=0");
        }

        /// <summary>
        /// Returns REMOTE_ADDR, or an empty string when there is no request or the variable is
        /// absent, so callers never get null.
        /// </summary>
        public static string GetRequestIp()
        {
            if (HttpContext.Current != null)
                return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"] ?? "";
            return "";
        }

		/// <summary>
		/// Prefers the live session's id and falls back to the first request cookie named
		/// ASP.NET_SessionId. It returns null when neither is present. The ref parameter is only
		/// read.
		/// </summary>
		public static string GetDotNetSessionId(ref HttpContext current)
		{
			if (current.Session != null && !string.IsNullOrEmpty(current.Session.SessionID))
			{
				return current.Session.SessionID;
			}
			if (current.Request.Cookies != null && current.Request.Cookies.Count > 0)
			{
				for (var i = 0; i < current.Request.Cookies.Count; i++)
				{
					if (current.Request.Cookies[i].Name == "ASP.NET_SessionId")
					{
						return current.Request.Cookies[i].Value;
					}
				}
			}
			return null;
		}

        /// <summary>
        /// Each theme name is used as both key and value. Folders whose name is "svn" are skipped.
        /// Any exception, such as a missing folder, no current request, or two folders reducing to
        /// the same trailing name so Add throws, returns null rather than an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetThemes()
        {
            try
            {
                string[] themeList = Directory.GetDirectories(HttpContext.Current.Server.MapPath("~/App_Themes"));
                Dictionary<string, string> results = new Dictionary<string, string>();

                foreach (string item in themeList)
                {
                    if (__themePattern.IsMatch(item) &&
                        __themePattern.Match(item).Value != "svn")
                    {
                        results.Add(__themePattern.Match(item).Value, __themePattern.Match(item).Value);
                    }
                }
                return results;
            }
            catch (Exception)
            {
                return null;
            }
        }
	}
}
