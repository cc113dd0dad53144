/*
 * MEF exchange object: the host fills the four exported properties, composition fills Actions and
 * Forms, and both lookups match on the export metadata entry name.
 */
using ComponentParts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Start
{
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
            // First throws InvalidOperationException when no action has this name; reading Value
            // creates the export on first use.
            return Actions.First(a => (string)a.Metadata["name"] == name).Value;
        }

        public ExportFactory<IFormManageCompose, IDictionary<string, object>> Form(string menuNo)
        {
            // Returns null when no form export has this name, so callers must check the result.
            return Forms.FirstOrDefault(f => (string)f.Metadata["name"] == menuNo);
        }
    }
}
