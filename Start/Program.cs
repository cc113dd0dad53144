using ComponentParts;
using MenuRole.DAL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Start
{
    /// <summary>
    /// 程序入口：读取配置，组合 MenuRole 插件，检查登录用户，显示主窗口
    /// 用法：Start.exe 用户名
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Dictionary<string, string> systemConfig = ReadSystemConfig();
            Plugins plugins = Compose(systemConfig, ReadLanguages(), args.Length > 0 ? args[0] : "");
            if (!CheckUser(systemConfig, plugins.LoginUser["UserName"]))
            {
                Console.Error.WriteLine("Unknown or invalid user: " + plugins.LoginUser["UserName"]);
                return 1;
            }
            Application.Run(new Shell(plugins));
            return 0;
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

        /// <summary>
        /// 界面文字 Xml/Languages.xml：语言 → 单词编码 → 文字
        /// </summary>
        public static Dictionary<string, Hashtable> ReadLanguages()
        {
            Dictionary<string, Hashtable> languages = new Dictionary<string, Hashtable>();
            foreach (XElement language in XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", "Languages.xml")).Root.Elements())
            {
                Hashtable words = new Hashtable();
                foreach (XElement word in language.Elements())
                {
                    words[(string)word.Attribute("Code")] = word.Value;
                }
                languages[(string)language.Attribute("Id")] = words;
            }
            return languages;
        }

        /// <summary>
        /// 用 MEF 组合插件：导出 SystemConfig、Languages、LoginUser、BackEvent（组合 MenuData 时首次启动会初始化权限表）
        /// </summary>
        public static Plugins Compose(Dictionary<string, string> systemConfig, Dictionary<string, Hashtable> languages, string userName)
        {
            Plugins plugins = new Plugins();
            plugins.SystemConfig = systemConfig;
            plugins.Languages = languages;
            plugins.LoginUser = new Dictionary<string, string>() { { "UserName", userName } };
            plugins.BackEvent = args => { };
            CompositionContainer container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "MenuRole.dll"));
            container.ComposeParts(plugins);
            plugins.Action("MenuData");
            return plugins;
        }

        /// <summary>
        /// 有效用户才允许启动
        /// </summary>
        public static bool CheckUser(Dictionary<string, string> systemConfig, string userName)
        {
            using (SqlDataReader reader = new D_Login(systemConfig["connstring"], systemConfig["DBIP"]).GetLoginInfo(userName))
            {
                return reader.Read();
            }
        }
    }

    /// <summary>
    /// 宿主与插件交换的对象
    /// </summary>
    public class Plugins
    {
        [Export("SystemConfig")]
        public Dictionary<string, string> SystemConfig { get; set; }
        [Export("Languages")]
        public Dictionary<string, Hashtable> Languages { get; set; }
        [Export("LoginUser")]
        public Dictionary<string, string> LoginUser { get; set; }
        [Export("BackEvent")]
        public IComposeEvent.ActionParamsEventArgs BackEvent { get; set; }

        [ImportMany]
        public Lazy<IActionCompose, IDictionary<string, object>>[] Actions { get; set; }
        /// <summary>
        /// 每次打开窗体创建新实例
        /// </summary>
        [ImportMany]
        public ExportFactory<IFormManageCompose, IDictionary<string, object>>[] Forms { get; set; }

        public IActionCompose Action(string name)
        {
            return Actions.First(a => (string)a.Metadata["name"] == name).Value;
        }

        public ExportFactory<IFormManageCompose, IDictionary<string, object>> Form(string menuNo)
        {
            return Forms.FirstOrDefault(f => (string)f.Metadata["name"] == menuNo);
        }
    }
}
