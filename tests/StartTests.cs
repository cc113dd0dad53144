/*
 * Drives the Start shell and its plug-ins end to end. It checks the System menu's items, their
 * text and order, and the form an item opens. It checks how a user group's permission rows decide
 * which items appear and which are enabled. It also checks which users Program.CheckUser lets
 * start.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheShellMenuIsTheMenuDataTreeAndOpensThePlugInForms()
        {
            // Copies the shared configuration with Language overridden, so Support.Config stays
            // unchanged for other tests.
            Dictionary<string, string> english = new Dictionary<string, string>(Support.Config) { ["Language"] = "2" };
            Start.Plugins plugins = Support.Compose("LanteBex", english);
            using (Start.Shell shell = new Start.Shell(plugins))
            {
                shell.Show();
                ToolStripMenuItem system = (ToolStripMenuItem)shell.MainMenu.Items["M05"];
                Assert.Equal("System", system.Text);
                Assert.Equal(new[] { "MI051301", "MI051304", "MI051305", "MI051306" }, system.DropDownItems.Cast<ToolStripItem>().Select(i => i.Name));
                system.DropDownItems["MI051301"].PerformClick();
                Form users = Application.OpenForms.Cast<Form>().Single(f => f is MenuRole.Forms.frm_User);
                Assert.True(users.Visible);
                users.Close();
            }
        }

        [Fact]
        public void TheShellMenuFollowsThePermissionRowsOfTheUser()
        {
            // Builds a fresh shell for level-1 and returns each System drop-down item's name and
            // Enabled flag, disposing the shell before returning.
            Dictionary<string, bool> Menus()
            {
                using (Start.Shell shell = new Start.Shell(Support.Compose("level-1")))
                {
                    return ((ToolStripMenuItem)shell.MainMenu.Items["M05"]).DropDownItems.Cast<ToolStripItem>().ToDictionary(i => i.Name, i => i.Enabled);
                }
            }
            Dictionary<string, bool> menus = Menus();
            List<string> granted = Support.Db.ExecuteDataTable("select AuthNo from t_SYS_UserGroupPermission where UserGroupNo = @g and AuthType = 1 and IsDisplay = @d order by AuthNo",
                new SqlParameter("@g", "level-1"), new SqlParameter("@d", "1")).AsEnumerable().Select(r => r.Field<string>("AuthNo")).ToList();
            Assert.DoesNotContain("MI051305", granted);
            // Item names must equal the granted AuthNo list in order, so only rows with AuthType 1
            // and IsDisplay "1" become menu items.
            Assert.Equal(granted, menus.Keys);

            // 在角色权限管理中给 level-1 勾选新增角色：显示但未启用
            using (MenuRole.Forms.frm_GroupAuthUser form = Support.Open<MenuRole.Forms.frm_GroupAuthUser>(Support.Compose("LanteBex"), "MI051304"))
            {
                // No save step follows, so checking the node alone must store the permission for a
                // new shell to see it.
                Support.Get<ComboBox>(form, "cbRoles").SelectedValue = "level-1";
                Support.Get<TreeView>(form, "atMenu").Nodes.Find("MI051305", true).Single().Checked = true;
            }
            // Indexing throws if MI051305 is missing, so this also asserts that the item now
            // appears.
            Assert.False(Menus()["MI051305"]);
        }

        [Fact]
        public void AnUnknownOrInvalidUserMayNotStart()
        {
            Support.Compose("LanteBex");
            Assert.True(Start.Program.CheckUser(Support.Config, "LanteBex"));
            Assert.False(Start.Program.CheckUser(Support.Config, "nobody"));
            Support.Execute("insert into t_SYS_User (UserNo, UserName, Password, IsValid) values (@n, @n, @s0, 0)", "@s0", "", "@n", "disabled1");
            // A stored user with IsValid 0 is refused just like a name with no row.
            Assert.False(Start.Program.CheckUser(Support.Config, "disabled1"));
        }
    }
}
