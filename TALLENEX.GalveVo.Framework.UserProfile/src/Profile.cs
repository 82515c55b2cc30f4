using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.UserProfile
{
    /// <summary>
    /// Per-user settings (grid layouts, filters, column lists, theme) kept through the settings model.
    /// Custom settings belong to one user; Shared settings are read by every user.
    /// </summary>
    public static class Profile
    {
        public enum SettingTypeEnum
        {
            Custom,
            Shared
        }

        static SettingsModelContainer CreateContainer()
        {
            var defaultConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;
            return new SettingsModelContainer(string.Format("metadata=res://*/SettingsModel.csdl|res://*/SettingsModel.ssdl|res://*/SettingsModel.msl;provider=System.Data.SqlClient;provider connection string=\"{0}\"", defaultConnectionString));
        }

        /// <summary>
        /// Stores a setting of the user under its name, replacing the user's earlier value of the same name.
        /// </summary>
        public static void AddSetting(string name, string stringValue, byte[] binaryValue, string userName, SettingTypeEnum settingType)
        {
            using (var context = CreateContainer())
            {
                var typeName = settingType.ToString();
                var type = context.SettingTypes.FirstOrDefault(t => t.Name == typeName);
                if (type == null)
                {
                    type = SettingType.CreateSettingType(0, typeName, typeName);
                    context.AddToSettingTypes(type);
                    context.SaveChanges();
                }
                var setting = context.Settings.FirstOrDefault(s => s.Name == name && s.UserName == userName);
                if (setting == null)
                {
                    setting = new Setting { Name = name, UserName = userName, RowVersion = new byte[0] };
                    context.AddToSettings(setting);
                }
                setting.StringValue = stringValue;
                setting.BinaryValue = binaryValue;
                setting.SettingTypeId = type.Id;
                setting.LastUpdatedDate = DateTime.Now;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// The user's setting of that name, else a shared setting of that name; null when neither exists.
        /// </summary>
        public static Setting GetSetting(string name, string userName)
        {
            using (var context = CreateContainer())
            {
                var shared = SettingTypeEnum.Shared.ToString();
                return context.Settings.Where(s => s.Name == name && (s.UserName == userName || s.SettingType.Name == shared))
                    .ToList()
                    .OrderBy(s => s.UserName == userName ? 0 : 1)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// The settings of one control of a page (names starting "page/control/"): the user's own and the
        /// shared ones. Null when there are none.
        /// </summary>
        public static List<Setting> GetAllSettingsByControl(string pageName, string controlName, string userName)
        {
            using (var context = CreateContainer())
            {
                var prefix = pageName + "/" + controlName + "/";
                var shared = SettingTypeEnum.Shared.ToString();
                var settings = context.Settings.Where(s => s.Name.StartsWith(prefix) && (s.UserName == userName || s.SettingType.Name == shared))
                    .OrderByDescending(s => s.LastUpdatedDate)
                    .ToList();
                return settings.Count == 0 ? null : settings;
            }
        }
    }
}
