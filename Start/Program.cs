using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;

namespace Start
{
    /// <summary>
    /// 程序入口：读取系统配置，显示主窗口
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Dictionary<string, string> systemConfig = ReadSystemConfig();
            Application.Run(new Shell(systemConfig));
        }

        /// <summary>
        /// SystemConfig：Start.exe.config 的 appSettings
        /// </summary>
        public static Dictionary<string, string> ReadSystemConfig()
        {
            Dictionary<string, string> systemConfig = new Dictionary<string, string>();
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                systemConfig[key] = ConfigurationManager.AppSettings[key];
            }
            return systemConfig;
        }
    }
}
