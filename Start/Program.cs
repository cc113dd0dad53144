/*
 * Starts the application. It reads appSettings and the language XML, composes the MenuRole.dll
 * plugins with those values and the user name from the first argument, and exits with code 1
 * unless GetLoginInfo returns a row for that user. It then copies the configuration onto
 * MachineAttribute by reflection, builds the ProcessMachine from the server and alarm XML files,
 * and runs the Shell window, calling SystemStart once the window is shown.
 */
using ControllerLib.Business.Component;
using ControllerLib.Business.Component.AttributeNotify;
using MenuRole.DAL;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Start
{
    /// <summary>
    /// 程序入口：读取配置，组合 MenuRole 插件，检查登录用户，启动控制器，显示主窗口
    /// 用法：Start.exe 用户名
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Dictionary<string, string> systemConfig = ReadSystemConfig();
            Dictionary<string, Hashtable> languages = ReadLanguages();
            // With no argument the user name is empty, and it is still passed to the database
            // check.
            Plugins plugins = Compose(systemConfig, languages, args.Length > 0 ? args[0] : "");
            if (!CheckUser(systemConfig, plugins.LoginUser["UserName"]))
            {
                Console.Error.WriteLine("Unknown or invalid user: " + plugins.LoginUser["UserName"]);
                return 1;
            }
            // Set before StartController, so the user name is in place before the controller is
            // created.
            MachineAttribute.UserName = plugins.LoginUser["UserName"];
            ProcessMachine machine = StartController(systemConfig, languages);
            Shell shell = new Shell(plugins);
            // 主窗口显示后设备已连接，执行系统启动
            shell.Shown += (s, e) => machine.SystemStart();
            Application.Run(shell);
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

        private static string DataFile(string name)
        {
            // Every data file is looked up in the Xml folder under the application base directory,
            // not in the working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", name);
        }

        /// <summary>
        /// 界面文字 Xml/Languages.xml：语言 → 单词编码 → 文字
        /// </summary>
        public static Dictionary<string, Hashtable> ReadLanguages()
        {
            Dictionary<string, Hashtable> languages = new Dictionary<string, Hashtable>();
            foreach (XElement language in XDocument.Load(DataFile("Languages.xml")).Root.Elements())
            {
                Hashtable words = new Hashtable();
                foreach (XElement word in language.Elements())
                {
                    // Example: a language element with Id L1 holding a child with Code W0655 and
                    // text 编辑用户 gives languages["L1"]["W0655"]; a repeated Code keeps the last
                    // text.
                    words[(string)word.Attribute("Code")] = word.Value;
                }
                languages[(string)language.Attribute("Id")] = words;
            }
            return languages;
        }

        /// <summary>
        /// 报警文字 Xml/AlarmLanguage.xml：语言 → 报警编码 → 文字
        /// </summary>
        public static Dictionary<int, Dictionary<string, string>> ReadAlarmLanguage()
        {
            // Unlike ReadLanguages, Id must convert to an integer, and a repeated Id or Code makes
            // ToDictionary throw.
            return XDocument.Load(DataFile("AlarmLanguage.xml")).Root.Elements()
                .ToDictionary(l => (int)l.Attribute("Id"), l => l.Elements().ToDictionary(a => (string)a.Attribute("Code"), a => a.Value));
        }

        /// <summary>
        /// 设备通讯服务器 Xml/OpcServers.xml
        /// </summary>
        public static List<Server> ReadServers()
        {
            using (FileStream stream = File.OpenRead(DataFile("OpcServers.xml")))
            {
                return (List<Server>)new XmlSerializer(typeof(List<Server>)).Deserialize(stream);
            }
        }

        /// <summary>
        /// 设备参数：系统配置中与 MachineAttribute 成员同名的键（Y 为是，多个值用逗号分隔）；
        /// 每台主机秤的设置取自 BlankingWay、MiddleBucket、PL、SamePipeline 的对应字符
        /// </summary>
        public static void SetMachineAttribute(Dictionary<string, string> systemConfig)
        {
            // Only public static members are read; members with no property or field type, and
            // members without a same-named key, are skipped.
            foreach (MemberInfo member in typeof(MachineAttribute).GetMembers(BindingFlags.Public | BindingFlags.Static))
            {
                PropertyInfo property = member as PropertyInfo;
                FieldInfo field = member as FieldInfo;
                Type type = property != null ? property.PropertyType : field != null ? field.FieldType : null;
                string text;
                if (type == null || !systemConfig.TryGetValue(member.Name, out text)) continue;
                // Converts by target type: string[] splits on commas (A,B gives two items), bool
                // is true only for exactly Y, enums go through Enum.Parse, and anything else goes
                // through Convert.ChangeType.
                object value = type == typeof(string[]) ? text.Split(',') : type == typeof(bool) ? (object)(text == "Y")
                    : type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type);
                if (property != null) property.SetValue(null, value); else field.SetValue(null, value);
            }
            // True only when the key exists, its value is longer than i and character i is Y;
            // missing or short strings give false.
            Func<string, int, bool> flag = (key, i) => systemConfig.ContainsKey(key) && systemConfig[key].Length > i && systemConfig[key][i] == 'Y';
            // BlankingWay must exist, and its length sets the scale count. Example: BlankingWay
            // YN, SamePipeline NY and no PL give scale 1 with only BlankingWay set and scale 2
            // with only SamePipeline set.
            MachineAttribute.HostScaleType = Enumerable.Range(0, systemConfig["BlankingWay"].Length).Select(i => new ScaleSettingType()
            {
                ScaleNo = i + 1,
                PL = flag("PL", i),
                BlankingWay = flag("BlankingWay", i),
                MiddleBucket = flag("MiddleBucket", i),
                SamePipeline = flag("SamePipeline", i),
            }).ToList();
        }

        /// <summary>
        /// 设置设备参数，创建控制器（密炼机生产线）
        /// </summary>
        public static ProcessMachine StartController(Dictionary<string, string> systemConfig, Dictionary<string, Hashtable> languages)
        {
            SetMachineAttribute(systemConfig);
            return new ProcessMachine(systemConfig, ReadServers(), ReadAlarmLanguage(), languages);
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
            // An empty handler, so invoking BackEvent does nothing in this host.
            plugins.BackEvent = args => { };
            // The catalog holds only MenuRole.dll from the base directory.
            CompositionContainer container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "MenuRole.dll"));
            container.ComposeParts(plugins);
            // Reading the MenuData action creates that export now; the return value is not kept,
            // the Lazy caches the instance, and a missing export throws here.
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
                // True when the query returns at least one row; the reader is closed by the using
                // block.
                return reader.Read();
            }
        }
    }
}
