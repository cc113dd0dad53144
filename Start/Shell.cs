/*
 * Builds the main window's menu bar from the plugin menu tree, showing only the menus the
 * logged-in user is authorised for. The constructor first loads the user's authority rows into a
 * case-insensitive dictionary keyed by AuthNo. It then walks the tree recursively, so a child menu
 * is added only under a parent that was shown. A menu whose number maps to a plugin form opens
 * that form through OpenForm, which ties the export's lifetime to the window.
 */
using ComponentParts;
using MenuRole.BLL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Windows.Forms;

namespace Start
{
    /// <summary>
    /// 主窗口：菜单为 MenuData 插件返回的菜单树中登录用户有权限的菜单，菜单号对应插件窗体时打开该窗体
    /// </summary>
    public class Shell : Form
    {
        public MenuStrip MainMenu { get; } = new MenuStrip();
        private readonly Plugins plugins;
        /// <summary>
        /// 登录用户的权限行（权限编号 → 行）
        /// </summary>
        private readonly Dictionary<string, DataRow> auth = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);

        public Shell(Plugins plugins)
        {
            this.plugins = plugins;
            Text = "Batching Controller - " + plugins.LoginUser["UserName"];
            Width = 1024;
            Height = 700;
            MainMenuStrip = MainMenu;
            Controls.Add(MainMenu);
            // This must run before AddMenus, which skips any menu missing from auth; if an AuthNo
            // repeats, the last row wins.
            foreach (DataRow row in new B_Menu(plugins.SystemConfig).GetAuthorityMenu(plugins.LoginUser["UserName"]).Rows) auth[row["AuthNo"].ToString()] = row;
            AddMenus(MainMenu.Items, (List<MenuParamModel>)plugins.Action("MenuData").Action());
        }

        /// <summary>
        /// 功能项、按钮不是菜单；没有权限或不显示的菜单不加入，停用的菜单不可用
        /// </summary>
        private void AddMenus(ToolStripItemCollection items, List<MenuParamModel> menus)
        {
            foreach (MenuParamModel menu in menus)
            {
                DataRow row;
                // Types at or above Role are skipped, and so is their whole subtree, as is any
                // menu that has no authority row or whose IsDisplay is not "1".
                if (menu.Type >= MenuType.Role || !auth.TryGetValue(menu.MenuNo, out row) || row["IsDisplay"].ToString() != "1") continue;
                ToolStripMenuItem item = new ToolStripMenuItem(Word(menu)) { Name = menu.MenuNo, Enabled = row["IsEnable"].ToString() == "1" };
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

        /// <summary>
        /// 菜单文字：配置语言中 WordCode 对应的单词，没有时为 MenuText
        /// </summary>
        private string Word(MenuParamModel menu)
        {
            Hashtable words;
            // Falls back to MenuText when the configured language has no word table or the table
            // has no entry for WordCode.
            return plugins.Languages.TryGetValue(plugins.SystemConfig["Language"], out words) && words[menu.WordCode] != null ? words[menu.WordCode].ToString() : menu.MenuText;
        }

        public IFormManageCompose OpenForm(ExportFactory<IFormManageCompose, IDictionary<string, object>> form)
        {
            // Each click creates a new export, so every click opens a new form; the export is
            // disposed when that form closes.
            ExportLifetimeContext<IFormManageCompose> export = form.CreateExport();
            export.Value.FormClosed += (s, e) => export.Dispose();
            export.Value.Show(this);
            return export.Value;
        }
    }
}
