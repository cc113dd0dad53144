using System.Collections.Generic;
using System.Windows.Forms;

namespace Start
{
    /// <summary>
    /// 主窗口：菜单来自 MenuRole 插件
    /// </summary>
    public class Shell : Form
    {
        public MenuStrip MainMenu { get; } = new MenuStrip();
        public Dictionary<string, string> SystemConfig { get; }

        public Shell(Dictionary<string, string> systemConfig)
        {
            SystemConfig = systemConfig;
            Text = "Batching Controller";
            Width = 1024;
            Height = 700;
            MainMenuStrip = MainMenu;
            Controls.Add(MainMenu);
        }
    }
}
