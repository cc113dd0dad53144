using ComponentParts;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace Start
{
    /// <summary>
    /// 主窗口：菜单为 MenuData 插件返回的菜单树，菜单号对应插件窗体时打开该窗体
    /// </summary>
    public class Shell : Form
    {
        public MenuStrip MainMenu { get; } = new MenuStrip();
        private readonly Plugins plugins;

        public Shell(Plugins plugins)
        {
            this.plugins = plugins;
            Text = "Batching Controller - " + plugins.LoginUser["UserName"];
            Width = 1024;
            Height = 700;
            MainMenuStrip = MainMenu;
            Controls.Add(MainMenu);
            AddMenus(MainMenu.Items, (List<MenuParamModel>)plugins.Action("MenuData").Action());
        }

        /// <summary>
        /// 功能项、按钮不是菜单
        /// </summary>
        private void AddMenus(ToolStripItemCollection items, List<MenuParamModel> menus)
        {
            foreach (MenuParamModel menu in menus)
            {
                if (menu.Type >= MenuType.Role) continue;
                ToolStripMenuItem item = new ToolStripMenuItem(menu.MenuText) { Name = menu.MenuNo };
                ExportFactory<IFormManageCompose, IDictionary<string, object>> form = plugins.Form(menu.MenuNo);
                if (form != null)
                {
                    item.Click += (s, e) => OpenForm(form);
                }
                items.Add(item);
                if (menu.menuParamModels != null)
                {
                    AddMenus(item.DropDownItems, menu.menuParamModels);
                }
            }
        }

        public IFormManageCompose OpenForm(ExportFactory<IFormManageCompose, IDictionary<string, object>> form)
        {
            ExportLifetimeContext<IFormManageCompose> export = form.CreateExport();
            export.Value.FormClosed += (s, e) => export.Dispose();
            export.Value.Show(this);
            return export.Value;
        }
    }
}
