/*
 * Resolves version tokens for the site's script and theme references, and reads web.config app
 * settings through the ASP.NET cache. Each public property first checks whether the current
 * request runs with debugging enabled; if so, it returns a GUID token stored in the application
 * cache, and otherwise it asks GetSetting, which hands off to GetAppSetting. GetAppSetting tries a
 * cached copy of the single value, then a cached copy of the whole AppSettings collection, and
 * only then reads WebConfigurationManager. It caches what it finds so later calls skip the
 * configuration read. All properties use HttpContext.Current without a null check, so they need a
 * live request.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Caching;
using System.Web.Hosting;
using System.Collections.Specialized;
namespace TALLENEX.GalveVo.UI
{
    public class SystemConfiguration
    {
        /// <summary>
        /// Cache key under which the whole AppSettings NameValueCollection is stored after the
        /// first configuration read.
        /// </summary>
        private const string SysConfigAppSettingKeys = "_APP.SysACIAppSettingConfig";
        /// <summary>
        /// Format for per-setting cache keys; for example, the setting "jQuery" is cached under
        /// "Web.Config|jQuery".
        /// </summary>
        private const string SysConfigItemBaseKey = "Web.Config|{0}";

        #region Javascript settings

        /// <summary>
        /// Returns the "commonJS" app setting, or a GUID-based token when debugging is enabled; the
        /// other script properties follow the same pattern with their own key.
        /// </summary>
        public static string CommonJs
        {
            get
            {
                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {

                    // Looks up the token in the application cache, which is shared across
                    // requests, so once stored, one token is returned until the cache entry is
                    // dropped or the application restarts.
                    object o = System.Web.HttpContext.Current.Cache["commonJS"];
                    if (o == null)
                    {
                        // The "D" format gives 32 hex digits in hyphenated groups, such as
                        // xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.
                        o = Guid.NewGuid().ToString("D");
                        System.Web.HttpContext.Current.Items["commonJS"] = o;
                    }

                    return o as string;
                }
                else return GetSetting("commonJS", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        public static string JQuery
        {
            get
            {

                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {
                    object o = System.Web.HttpContext.Current.Cache["jQuery"];
                    if (o == null)
                    {
                        o = Guid.NewGuid().ToString("D");
                        // Storing the token in the application cache keeps the same value for
                        // later requests until the entry is evicted, at which point a new GUID is
                        // generated.
                        System.Web.HttpContext.Current.Cache["jQuery"] = o;
                    }

                    return o as string;
                }

                else return GetSetting("jQuery", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        public static string JQueryUi
        {
            get
            {
                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {
                    object o = System.Web.HttpContext.Current.Cache["jQueryUi"];
                    if (o == null)
                    {
                        o = Guid.NewGuid().ToString("D");
                        System.Web.HttpContext.Current.Cache["jQueryUi"] = o;
                    }

                    return o as string;
                }

                else return GetSetting("jQueryUi", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        public static string JQueryLayout
        {
            get
            {
                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {

                    object o = System.Web.HttpContext.Current.Cache["jQueryLayout"];
                    if (o == null)
                    {
                        o = Guid.NewGuid().ToString("D");
                        System.Web.HttpContext.Current.Cache["jQueryLayout"] = o;
                    }

                    return o as string;
                }
                else return GetSetting("jQueryLayout", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        public static string JQueryClueTip
        {
            get
            {
                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {
                    object o = System.Web.HttpContext.Current.Cache["jQueryClueTip"];
                    if (o == null)
                    {
                        o = Guid.NewGuid().ToString("D");
                        System.Web.HttpContext.Current.Cache["jQueryClueTip"] = o;
                    }

                    return o as string;
                }
                else return GetSetting("jQueryClueTip", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        public static string JQueryHoverIntent
        {
            get
            {
                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {
                    object o = System.Web.HttpContext.Current.Cache["jQueryHoverIntent"];
                    if (o == null)
                    {
                        o = Guid.NewGuid().ToString("D");
                        System.Web.HttpContext.Current.Cache["jQueryHoverIntent"] = o;
                    }

                    return o as string;
                }
                else return GetSetting("jQueryHoverIntent", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        public static string JQueryPlugins
        {
            get
            {
                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {
                    object o = System.Web.HttpContext.Current.Cache["jQueryPlugins"];
                    if (o == null)
                    {
                        o = Guid.NewGuid().ToString("D");
                        System.Web.HttpContext.Current.Cache["jQueryPlugins"] = o;
                    }

                    return o as string;
                }
                else return GetSetting("jQueryPlugins", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        public static string ThemeUtilities
        {
            get
            {

                //added for debugging mode - get latest js
                if (System.Web.HttpContext.Current.IsDebuggingEnabled)
                {
                    object o = System.Web.HttpContext.Current.Cache["themeUtilities"];
                    if (o == null)
                    {
                        o = Guid.NewGuid().ToString("D");
                        System.Web.HttpContext.Current.Cache["themeUtilities"] = o;
                    }

                    return o as string;
                }
                else return GetSetting("themeUtilities", SystemConfiguration.AciSectionsEnum.AppSettings);
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Private constructor keeps the class from being instantiated; every member is static.
        /// </summary>
        private SystemConfiguration()
        {
        }

        /// <summary>
        /// Returns the cached string for one setting, or null when there is no current request or
        /// no entry under the formatted key.
        /// </summary>
        private static string GetConfigCacheItem(string key)
        {
            //Check HttpCache first...
            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Cache[String.Format(SysConfigItemBaseKey, key)] != null)
                return (System.Web.HttpContext.Current.Cache[String.Format(SysConfigItemBaseKey, key)] as String);
            else
                return null;
        }

        /// <summary>
        /// Chooses the configuration section to read; any exception raised while reading is
        /// swallowed and turned into a null return.
        /// </summary>
        private static string GetSetting(string settingName, AciSectionsEnum section)
        {
            try
            {
                // Start with empty settingsValue, get the data from AppSettings
                string settingsValue = String.Empty;
                // Only AppSettings has a case here, so AciProtected and ConnectionStrings fall
                // through and return String.Empty rather than null.
                switch (section)
                {
                    // Get the data from the Application Settings section.
                    case AciSectionsEnum.AppSettings:
                        settingsValue = GetAppSetting(settingName);
                        break;
                }
                return settingsValue;
            }
            catch
            {
                // Callers therefore get null on failure and may get an empty string for sections
                // this switch does not handle.
                return null;
            }
        }

        /// <summary>
        /// Three-level lookup: the per-setting cache entry, then the cached AppSettings collection,
        /// then the web.config file itself, with the result written back to the per-setting entry.
        /// </summary>
        private static string GetAppSetting(string settingName)
        {
            // Check Cache first...
            String settingValue = GetConfigCacheItem(settingName);
            // An empty cached value counts as a miss, so empty settings are looked up again on
            // every call instead of being served from the cache.
            if (!string.IsNullOrEmpty(settingValue))
                return settingValue;
            else
                //Then check AppSettings Collection cache...
                if (HttpContext.Current != null && HttpContext.Current.Cache[SysConfigAppSettingKeys] != null)
                {
                    // Reads from the collection cached earlier; a name missing from that
                    // collection yields null.
                    var cachedSettings = HttpContext.Current.Cache[SysConfigAppSettingKeys] as NameValueCollection;
                    settingValue = cachedSettings[settingName];
                }
                else
                {
                    //Find the setting and cache...
                    settingValue = WebConfigurationManager.AppSettings[settingName];

                    // Caches the whole collection on the first read, so later lookups of other
                    // names avoid WebConfigurationManager until the cache entry is removed.
                    if (HttpContext.Current != null)
                        HttpContext.Current.Cache[SysConfigAppSettingKeys] = WebConfigurationManager.AppSettings;
                }

            //Cache value...
            if (HttpContext.Current != null)
                HttpContext.Current.Cache[String.Format(SysConfigItemBaseKey, settingName)] = settingValue;

            // Returns the value from whichever level found it, and null if the name exists at none
            // of them.
            return settingValue;
        }

        #endregion Private Methods

        #region Private Enumerations

        /// <summary>
        /// Sections GetSetting can be asked for; only AppSettings currently returns configured
        /// data.
        /// </summary>
        private enum AciSectionsEnum
        {
            AppSettings,
            AciProtected,
            ConnectionStrings,
        }
        #endregion
    }
}
