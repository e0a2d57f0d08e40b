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

        public static string BarCodeSoaUrl { get { return ConfigurationManager.AppSettings["BarCodeSoaUrl"]; } }
        public static string PrintReportSoaUrl { get { return ConfigurationManager.AppSettings["PrintReportSoaUrl"]; } }
        public static string DataCenterSoaUrl { get { return ConfigurationManager.AppSettings["DataCenterSoaUrl"]; } }

        /// <summary>
        /// 保存一项设置到程序的配置文件，下一次调用即用新值
        /// </summary>
        public static void SaveSetting(string key, string value)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
