/*
 * Saves and restores a DevExpress ASPxGridView's filter expressions, client layout and column
 * lists as per-user Profile settings. Each Save method builds a setting name from the page name,
 * the grid ID, a kind segment ("/lastFilter", "/layout", "/filter/" or "/columns") and often
 * "|identifier". Each Load or Get method asks Profile.GetAllSettingsByControl for the page, grid
 * and user, then applies the first setting whose name matches that kind. A default layout kept in
 * the application Cache under the grid's UniqueID lets ClearGridSettings reset the saved layout,
 * so StoreDefaultLayoutForClearing must run first.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

using DevExpress.Web.ASPxGridView;

using TALLENEX.GalveVo.Framework.UserProfile;

namespace TALLENEX.GalveVo.Web.Core.Controls.Extensions
{
    public static class GridViewExtensions
    {
        public static void SaveSettings(this ASPxGridView gridView, string pageName, string identifier, string userName)
        {
            // For page "Orders", grid "grid1" and identifier "A", the names written are
            // "Orders/grid1/lastFilter|A" and "Orders/grid1/layout|A".
            Profile.AddSetting(pageName + "/" + gridView.ID + "/lastFilter" + "|" + identifier, gridView.FilterExpression,null, userName, Profile.SettingTypeEnum.Custom);
            Profile.AddSetting(pageName + "/" + gridView.ID + "/layout" + "|" + identifier, gridView.SaveClientLayout(), null, userName, Profile.SettingTypeEnum.Custom);
        }

        /// <summary>
        /// No identifier here, unlike SaveSettings; the Load methods find either form, "/lastFilter"
        /// or "/lastFilter|identifier".
        /// </summary>
        public static void SaveLastFilter(this ASPxGridView gridView, string pageName, string userName)
        {
            Profile.AddSetting(pageName + "/" + gridView.ID + "/lastFilter", gridView.FilterExpression, null, userName, Profile.SettingTypeEnum.Custom);
        }

        public static void SaveLayout(this ASPxGridView gridView, string pageName, string identifier, string userName)
        {
            Profile.AddSetting(pageName + "/" + gridView.ID + "/layout" + "|" + identifier, gridView.SaveClientLayout(), null, userName, Profile.SettingTypeEnum.Custom);
        }

        public static void SaveFilter(this ASPxGridView gridView, string pageName, string filterName, string userName)
        {
            // Named filters are stored with the Shared setting type, unlike the Custom type used
            // for the last filter, layout and columns.
            Profile.AddSetting(pageName + "/" + gridView.ID + "/filter" + "/" + filterName, gridView.FilterExpression, null, userName, Profile.SettingTypeEnum.Shared);
        }

        /// <summary>
        /// Stores the given expression under the named-filter key rather than the grid's current
        /// FilterExpression.
        /// </summary>
        public static void SaveFilter(this ASPxGridView gridView, string pageName, string filterName, string filterExpression, string userName)
        {
            Profile.AddSetting(pageName + "/" + gridView.ID + "/filter" + "/" + filterName, filterExpression, null, userName, Profile.SettingTypeEnum.Shared);
        }

        public static void LoadSettings(this ASPxGridView gridView, string pageName, string userName)
        {
            var settings = Profile.GetAllSettingsByControl(pageName, gridView.ID, userName);
            if (settings == null)
                return;
            // This does not check the identifier, so the first "/layout|" setting returned is
            // applied whichever identifier it was saved under.
            var layout = settings.FirstOrDefault(a => a.Name.Contains("/layout" + "|"));
            if (layout != null)
            {
                gridView.LoadClientLayout(layout.StringValue);
            }
            // EndsWith matches names written by SaveLastFilter, and Contains matches those written
            // by SaveSettings; the first match in the returned order wins.
            var lastFilter = settings.FirstOrDefault(a => a.Name.EndsWith("/lastFilter") || a.Name.Contains("/lastFilter" + "|"));
            if (lastFilter != null)
            {
                gridView.FilterExpression = lastFilter.StringValue;
            }
        }

        public static void LoadFilter(this ASPxGridView gridView, string pageName, string filterName, string userName)
        {
            var settings = Profile.GetAllSettingsByControl(pageName, gridView.ID, userName);
            if (settings == null)
                return;
            // The full "/filter/name" suffix is required, so asking for filter "Open" does not
            // pick up "Open2".
            var filter = settings.FirstOrDefault(a => a.Name.EndsWith("/filter" + "/" + filterName));
            if (filter != null)
            {
                gridView.FilterExpression = filter.StringValue;
            }
        }

        public static void LoadLayout(this ASPxGridView gridView, string pageName, string identifier, string userName)
        {
            var settings = Profile.GetAllSettingsByControl(pageName, gridView.ID, userName);
            if (settings == null)
                return;
            // This is a substring match, so identifier "A" also matches a name ending
            // "/layout|AB".
            var layout = settings.FirstOrDefault(a => a.Name.Contains("/layout" + "|" + identifier));
            if (layout != null)
            {
                gridView.LoadClientLayout(layout.StringValue);
            }
        }

        public static void LoadLastFilter(this ASPxGridView gridView, string pageName,  string userName)
        {
            var settings = Profile.GetAllSettingsByControl(pageName, gridView.ID, userName);
            if (settings == null)
                return;
            var lastFilter = settings.FirstOrDefault(a => a.Name.EndsWith("/lastFilter") || a.Name.Contains("/lastFilter" + "|"));
            if (lastFilter != null)
            {
                gridView.FilterExpression = lastFilter.StringValue;
            }
        }

        public static void SaveSelectedColumns(this ASPxGridView gridView, string pageName, string identifier, string userName)
        {
            // The builder is created before the null check, but it is used only when the grid and
            // its columns exist.
            StringBuilder sColumns = new StringBuilder();

            if (gridView == null || gridView.Columns == null)
            {
                return;
            }

            // All is used only to visit each column, since the lambda always returns true. Columns
            // named "a" and "b" give "a|b|", with a trailing separator.
            gridView.Columns.Cast<GridViewColumn>().All(a =>
            {
                sColumns.Append(a.Name).Append("|");
                return true;
            });
            // A grid with no columns writes nothing, so any earlier columns setting stays as it
            // was.
            if (sColumns.Length > 0)
            {
                Profile.AddSetting(pageName + "/" + gridView.ID + "/columns" + "|" + identifier, sColumns.ToString(), null, userName, Profile.SettingTypeEnum.Custom);
            }

        }

        public static void SaveSelectedColumns(this ASPxGridView gridView, string pageName, string identifier, string columnList, string userName)
        {

            if (gridView == null || gridView.Columns == null)
            {
                return;
            }
            // Only the grid is checked here; the caller's list is stored exactly as given when it
            // is non-empty.
            if (columnList.Length > 0)
            {
                Profile.AddSetting(pageName + "/" + gridView.ID + "/columns" + "|" + identifier, columnList, null, userName, Profile.SettingTypeEnum.Custom);
            }

        }

        public static string GetSelectedColumns(this ASPxGridView gridView, string pageName, string identifier, string userName)
        {
            var settings = Profile.GetAllSettingsByControl(pageName, gridView.ID, userName);
            if (settings == null)
                return null;
            // Returns null when there are no settings or no name ends with "/columns|identifier".
            var columnsSetting = settings.FirstOrDefault(a => a.Name.EndsWith("/columns" + "|" + identifier));
            if (columnsSetting != null)
            {
                return columnsSetting.StringValue;
            }
            return null;
            
        }

        public static void ClearGridSettings(this ASPxGridView gridView, string pageName, string identifier, string userName)
        {
            // Overwrites the saved layout for this identifier with the layout cached under
            // "<UniqueID>_defaultLayout", the entry written by StoreDefaultLayoutForClearing.
            Profile.AddSetting(pageName + "/" + gridView.ID + "/layout" + "|" + identifier, HttpContext.Current.Cache[string.Format("{0}_defaultLayout", gridView.UniqueID)] as string, null, userName, Profile.SettingTypeEnum.Custom);
            // Reloading through LoadLayout applies the restored layout to the grid during the same
            // request.
            gridView.LoadLayout(pageName, identifier, userName);
        }

        public static bool IsDefaultLayout(this ASPxGridView gridView, string pageName, string userName)
        {
            // The result depends only on the cache entry for this grid's UniqueID; pageName and
            // userName do not affect it.
            return !string.IsNullOrEmpty(HttpContext.Current.Cache[string.Format("{0}_defaultLayout", gridView.UniqueID)] as string);
        }

        public static void StoreDefaultLayoutForClearing(this ASPxGridView gridView)
        {
            // The Cache is application-wide, so this one entry per UniqueID is shared by every
            // user's request for that grid.
            HttpContext.Current.Cache[string.Format("{0}_defaultLayout",
                                                       gridView.UniqueID)] = gridView.SaveClientLayout();
        }
    }
}
