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
            Start.Plugins plugins = Support.Compose("LanteBex");
            using (Start.Shell shell = new Start.Shell(plugins))
            {
                shell.Show();
                ToolStripMenuItem system = (ToolStripMenuItem)shell.MainMenu.Items["M05"];
                Assert.Equal(new[] { "MI051301", "MI051304", "MI051305", "MI051306" }, system.DropDownItems.Cast<ToolStripItem>().Select(i => i.Name));
                system.DropDownItems["MI051301"].PerformClick();
                Form users = Application.OpenForms.Cast<Form>().Single(f => f is MenuRole.Forms.frm_User);
                Assert.True(users.Visible);
                users.Close();
            }
        }

        [Fact]
        public void AnUnknownOrInvalidUserMayNotStart()
        {
            Support.Compose("LanteBex");
            Assert.True(Start.Program.CheckUser(Support.Config, "LanteBex"));
            Assert.False(Start.Program.CheckUser(Support.Config, "nobody"));
            Support.Execute("insert into t_SYS_User (UserNo, UserName, Password, IsValid) values (@n, @n, @s0, 0)", "@s0", "", "@n", "disabled1");
            Assert.False(Start.Program.CheckUser(Support.Config, "disabled1"));
        }
    }
}
