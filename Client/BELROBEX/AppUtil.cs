/*
 * Holds the login context (rent, chain and ERP user ids) as process-wide static properties and
 * reads service addresses from the program's own configuration file. Each read reopens the file
 * through OpenConfig, so a value written by SaveSetting is seen by the next Setting call without a
 * restart.
 */
using System;
using System.Configuration;

namespace Client.BELROBEX
{
    /// <summary>
    /// 登录上下文与服务地址（地址读自程序的配置文件）
    /// </summary>
    public static class AppUtil
    {
        public static int RentId { get; set; }
        public static int ChainId { get; set; }
        public static int ErpUserId { get; set; }

        /// <summary>
        /// These address getters reread the configuration file on every access and return null when
        /// the key is absent, so callers must allow for null.
        /// </summary>
        public static string BarCodeSoaUrl { get { return Setting("BarCodeSoaUrl"); } }
        public static string PrintReportSoaUrl { get { return Setting("PrintReportSoaUrl"); } }
        public static string DataCenterSoaUrl { get { return Setting("DataCenterSoaUrl"); } }

        /// <summary>
        /// 程序的配置文件，每次重新读取，设置保存后下一次调用即用新值
        /// </summary>
        public static Configuration OpenConfig()
        {
            // Points at the running domain's configuration file, the same one
            // ConfigurationManager.AppSettings uses, but it is opened fresh on each call rather
            // than taken from the cached copy.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        public static string Setting(string key)
        {
            KeyValueConfigurationElement setting = OpenConfig().AppSettings.Settings[key];
            return setting == null ? null : setting.Value;
        }

        /// <summary>
        /// 保存一项设置到程序的配置文件
        /// </summary>
        public static void SaveSetting(string key, string value)
        {
            Configuration config = OpenConfig();
            // Remove comes before Add because Add on a key that already exists appends to the old
            // value instead of replacing it; Remove on a missing key does nothing.
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            // Modified mode writes back only the entries that changed.
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
