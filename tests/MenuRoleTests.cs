/*
 * Drives the user, role and menu-permission forms and checks each action against the permission
 * tables and the menu XML files. Each test builds plugins for a login with Support.Compose and
 * opens a form by its menu number with Support.Open. It then clicks menu items or buttons inside
 * Support.Modal, which fills any dialog through the given handler and returns the message texts
 * the test compares. Tests that change menu.xml or menuAuth.xml read the file first and write it
 * back in a finally block, so later tests see the original content.
 */
using ComponentParts;
using MenuRole.Forms;
using MenuRole.Model;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 用户、角色、菜单权限插件，按启动程序的方式组合并打开窗体
    /// </summary>
    public class MenuRoleTests
    {
        /// <summary>
        /// Builds the path of a file in the Xml folder beside the MenuRole assembly, where menu.xml
        /// and menuAuth.xml are read and rewritten.
        /// </summary>
        private static string XmlFile(string name)
        {
            return Path.Combine(MenuRole.Common.Mtd.AssemblyDirectory, "Xml", name);
        }

        private static void Click(object form, string item)
        {
            // Finds the menu item by its control name and fires its Click as a user would. Callers
            // wrap it in Support.Modal when the click opens a dialog or message box.
            Support.Get<ToolStripMenuItem>(form, item).PerformClick();
        }

        private static DataGridViewRow Select(DataGridView grid, string userName)
        {
            // Single throws when no row or more than one row has this UserName, so a missing or
            // duplicated user fails here instead of acting on the wrong row. ClearSelection leaves
            // this row as the only selected one for the edit, reset or delete click that follows.
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["UserName"].Value.ToString() == userName);
            grid.ClearSelection();
            row.Selected = true;
            return row;
        }

        /// <summary>
        /// 新增/编辑用户对话框：填写后确定
        /// </summary>
        private static System.Action<Form> UserDialog(string userName, string nickName, string password, string groupNo, bool close = true)
        {
            // The handler returns at once for any form other than frm_UserAUser, so only the user
            // dialog is filled.
            return d =>
            {
                if (!(d is frm_UserAUser)) return;
                // A null userName leaves the login box as it is, which the edit test relies on.
                if (userName != null) Support.Get<TextBox>(d, "txtUserName").Text = userName;
                Support.Get<TextBox>(d, "txtUserNickName").Text = nickName;
                // The edit test passes an empty password, and the stored hash still equals
                // MD5("pw1") afterwards.
                Support.Get<TextBox>(d, "txtPassword").Text = password;
                // The role is chosen by value, so groupNo must be one of the combo's bound role
                // numbers; the tests pass level-1, level-2 or level-3.
                Support.Get<ComboBox>(d, "cbUserGroup").SelectedValue = groupNo;
                Support.Get<Button>(d, "btnOK").PerformClick();
                // Passing close as false keeps the dialog open after OK, so a second call can add
                // another user from the same dialog.
                if (close) d.Close();
            };
        }

        [Fact]
        public void FirstStartSeedsThePermissionTablesAndMenuDataReturnsTheTreeOfTheFeatures()
        {
            // On first start the login must be mapped to role sa, three users named
            // level-something must exist, exactly one default role must be marked IsDefault, and
            // sa's permission MI05130101 must have MI051301 as its parent.
            Start.Plugins plugins = Support.Compose("LanteBex");
            Assert.Equal("sa", Support.Scalar("select UserGroupNo from t_SYS_UserGroupMapping where UserName = @s0", "@s0", "LanteBex"));
            Assert.Equal(3, System.Convert.ToInt32(Support.Scalar("select count(*) from t_SYS_User where UserName like @s0", "@s0", "level-%")));
            Assert.Equal(1, System.Convert.ToInt32(Support.Scalar("select count(*) from t_SYS_UserGroup where UserGroupNo = @s0 and IsDefault = 1", "@s0", "default")));
            Assert.Equal("MI051301", Support.Scalar("select ParentAuthNo from t_SYS_UserGroupPermission where UserGroupNo = @s0 and AuthNo = @s1", "@s0", "sa", "@s1", "MI05130101"));

            // The MenuData action returns the menu tree. Under M05 exactly these four children are
            // expected, in this order.
            List<MenuParamModel> menus = (List<MenuParamModel>)plugins.Action("MenuData").Action();
            Assert.Equal(new[] { "MI051301", "MI051304", "MI051305", "MI051306" }, menus.Single(m => m.MenuNo == "M05").menuParamModels.Select(m => m.MenuNo));

            // 只有系统配置打开的功能才有对应菜单：给菜单加一个风机供料（B）的菜单项
            string menu = File.ReadAllText(XmlFile("menu.xml"));
            try
            {
                // Inserts two items before the closing Menus tag: M08 without IsValid, and M09
                // marked valid and tied to feature B.
                File.WriteAllText(XmlFile("menu.xml"), menu.Replace("</Menus>", "<Item MenuNo=\"M08\" MenuText=\"x\" Type=\"0\" Sort=\"8\" /><Item MenuNo=\"M09\" MenuText=\"风机\" Type=\"0\" Sort=\"9\" IsValid=\"1\" Features=\"B\" /></Menus>"));
                // The copy constructor copies the shared config, so setting FanSupplySystem here
                // leaves Support.Config unchanged for other tests.
                Dictionary<string, string> fan = new Dictionary<string, string>(Support.Config) { ["FanSupplySystem"] = "Y" };
                // The plugins composed earlier use the default config, so M09 must be missing
                // there but present from a MenuData built with the copied config.
                Assert.DoesNotContain(((List<MenuParamModel>)plugins.Action("MenuData").Action()), m => m.MenuNo == "M09");
                Assert.Contains(((List<MenuParamModel>)new MenuRole.Menu.MenuData(fan).Action()), m => m.MenuNo == "M09");
                // 全部菜单：没有 IsValid 的菜单项及其后的菜单项都在
                Assert.Equal(new[] { "M08", "M09" }, new MenuRole.Menu.MenuCommon().GetAllMenus().Select(m => m.MenuNo).Where(n => n == "M08" || n == "M09"));
            }
            finally
            {
                // Writes back the original text even when an assert fails, so other tests read the
                // unmodified menu.
                File.WriteAllText(XmlFile("menu.xml"), menu);
            }
        }

        [Fact]
        public void AddEditAndDeleteAUserAndResetItsPassword()
        {
            Start.Plugins plugins = Support.Compose("LanteBex");
            // Removes any op1 left by an earlier run so the add starts with no such user;
            // otherwise the duplicate-name check shown in a later test would refuse it.
            Support.Execute("delete from t_SYS_User where UserName = @s0", "@s0", "op1");
            using (frm_User form = Support.Open<frm_User>(plugins, "MI051301"))
            {
                DataGridView grid = Support.Get<DataGridView>(form, "dgvUser");
                List<string> messages = Support.Modal(() => Click(form, "tsmiUserAdd"), dialog: UserDialog("op1", "Operator 1", "pw1", "level-2"));
                Assert.Equal(new[] { "新增成功" }, messages);
                // The password is stored as the MD5 hash of the plain text, not as the text
                // itself.
                Assert.Equal(CryptionCommon.MD5("pw1"), Support.Scalar("select Password from t_SYS_User where UserName = @s0", "@s0", "op1"));
                Assert.Equal("level-2", Support.Scalar("select UserGroupNo from t_SYS_UserGroupMapping where UserName = @s0", "@s0", "op1"));
                // Start.Program.CheckUser with the shared config must accept the new login.
                Assert.True(Start.Program.CheckUser(Support.Config, "op1"));

                Select(grid, "op1");
                // Edit gets a null name and an empty password. The nickname and role change, while
                // the hash asserted below stays that of pw1.
                Support.Modal(() => Click(form, "tsmiUserEdit"), dialog: UserDialog(null, "Operator One", "", "level-3"));
                Assert.Equal("Operator One", Support.Scalar("select UserNickName from t_SYS_User where UserName = @s0", "@s0", "op1"));
                Assert.Equal(CryptionCommon.MD5("pw1"), Support.Scalar("select Password from t_SYS_User where UserName = @s0", "@s0", "op1"));
                Assert.Equal("level-3", Support.Scalar("select UserGroupNo from t_SYS_UserGroupMapping where UserName = @s0", "@s0", "op1"));

                Select(grid, "op1");
                // Reset needs no dialog and one message box; the stored hash becomes MD5("1234").
                Assert.Equal(new[] { "密码重设成功" }, Support.Modal(() => Click(form, "tsmiUserResetPwd")));
                Assert.Equal(CryptionCommon.MD5("1234"), Support.Scalar("select Password from t_SYS_User where UserName = @s0", "@s0", "op1"));

                Select(grid, "op1");
                // DialogResult.Yes answers the confirmation, so two texts come back: the question
                // naming op1 and the success message. The user row, its role mapping and its grid
                // row must all be gone.
                Assert.Equal(new[] { "确定删除用户[op1]?", "删除成功" }, Support.Modal(() => Click(form, "tsmiUserDelete"), DialogResult.Yes));
                Assert.Null(Support.Scalar("select id from t_SYS_User where UserName = @s0", "@s0", "op1"));
                Assert.Null(Support.Scalar("select id from t_SYS_UserGroupMapping where UserName = @s0", "@s0", "op1"));
                Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => r.Cells["UserName"].Value.ToString() == "op1");
            }
        }

        [Fact]
        public void EveryUserAddedFromOneDialogGetsItsRole()
        {
            Start.Plugins plugins = Support.Compose("LanteBex");
            using (frm_User form = Support.Open<frm_User>(plugins, "MI051301"))
            {
                // The first handler call keeps the dialog open and the second closes it, so one
                // Add click yields two success messages.
                Assert.Equal(new[] { "新增成功", "新增成功" }, Support.Modal(() => Click(form, "tsmiUserAdd"), dialog: d =>
                {
                    UserDialog("op2", "Operator 2", "pw2", "level-1", false)(d);
                    UserDialog("op3", "Operator 3", "pw3", "level-1")(d);
                }));
            }
            // Each of the two users must have its own mapping to level-1, not only the first one
            // added.
            Assert.Equal("level-1", Support.Scalar("select UserGroupNo from t_SYS_UserGroupMapping where UserName = @s0", "@s0", "op2"));
            Assert.Equal("level-1", Support.Scalar("select UserGroupNo from t_SYS_UserGroupMapping where UserName = @s0", "@s0", "op3"));
        }

        [Fact]
        public void AnExistingUserNameOrRoleNumberAndTheLoggedInUserAreRefused()
        {
            // Composed as level-3, so that user is the logged-in user for the delete refusal
            // below.
            Start.Plugins plugins = Support.Compose("level-3");
            using (frm_User form = Support.Open<frm_User>(plugins, "MI051301"))
            {
                // level-1 already exists as a user name, so the add is refused and the count of
                // that name stays 1.
                Assert.Equal(new[] { "该用户名已存在，请重新输入" }, Support.Modal(() => Click(form, "tsmiUserAdd"), dialog: UserDialog("level-1", "x", "pw", "level-1")));
                Assert.Equal(1, System.Convert.ToInt32(Support.Scalar("select count(*) from t_SYS_User where UserName = @s0", "@s0", "level-1")));

                Select(Support.Get<DataGridView>(form, "dgvUser"), "level-3");
                // Even when the confirmation is answered Yes, deleting the logged-in user is
                // refused and its row remains.
                Assert.Equal(new[] { "[level-3]为当前登录用户，不允许删除！" }, Support.Modal(() => Click(form, "tsmiUserDelete"), DialogResult.Yes));
                Assert.NotNull(Support.Scalar("select id from t_SYS_User where UserName = @s0", "@s0", "level-3"));
            }
            using (frm_UserAGroup form = Support.Open<frm_UserAGroup>(plugins, "MI051305"))
            {
                // level-2 already exists as a role number, so saving is refused and that role's
                // stored name text stays level-2.
                Support.Get<TextBox>(form, "txtGroupNo").Text = "level-2";
                Support.Get<TextBox>(form, "txtGroupNameText").Text = "x";
                Assert.Equal(new[] { "该角色编号已存在，请重新输入" }, Support.Modal(() => Support.Get<Button>(form, "btnOK").PerformClick()));
                Assert.Equal("level-2", Support.Scalar("select UserGroupNameText from t_SYS_UserGroup where UserGroupNo = @s0", "@s0", "level-2"));
            }
        }

        [Fact]
        public void CreateAndEditARole()
        {
            Start.Plugins plugins = Support.Compose("LanteBex");
            // Gives the default role a display- and enable-flagged permission MI051301 under M05,
            // so the new role can be checked for a copy of it.
            Support.Execute("insert into t_SYS_UserGroupPermission (UserGroupNo, MenuNo, AuthNo, ParentAuthNo, AuthType, IsDisplay, IsEnable) values (@s0, @s1, @s1, @s2, 1, @s3, @s4)", "@s0", "default", "@s1", "MI051301", "@s2", "M05", "@s3", "1", "@s4", "1");
            using (frm_UserAGroup form = Support.Open<frm_UserAGroup>(plugins, "MI051305"))
            {
                Support.Get<TextBox>(form, "txtGroupNo").Text = "shift-a";
                Support.Get<TextBox>(form, "txtGroupNameText").Text = "早班";
                Assert.Equal(new[] { "新增成功" }, Support.Modal(() => Support.Get<Button>(form, "btnOK").PerformClick()));
            }
            Assert.Equal("早班", Support.Scalar("select UserGroupNameText from t_SYS_UserGroup where UserGroupNo = @s0", "@s0", "shift-a"));
            // 新角色带有默认角色的权限
            Assert.Equal("M05", Support.Scalar("select ParentAuthNo from t_SYS_UserGroupPermission where UserGroupNo = @s0 and AuthNo = @s1", "@s0", "shift-a", "@s1", "MI051301"));
            // The copied row keeps MenuNo as well as ParentAuthNo.
            Assert.Equal("MI051301", Support.Scalar("select MenuNo from t_SYS_UserGroupPermission where UserGroupNo = @s0 and AuthNo = @s1", "@s0", "shift-a", "@s1", "MI051301"));

            // 在角色权限管理的角色框中修改角色，保存后角色框重新加载（停用的角色不再列出）
            using (frm_GroupAuthUser form = Support.Open<frm_GroupAuthUser>(plugins, "MI051304"))
            {
                ComboBox roles = Support.Get<ComboBox>(form, "cbRoles");
                // Selecting shift-a in the role box makes Edit open that role. The dialog must
                // show its number as read-only and its current name.
                roles.SelectedValue = "shift-a";
                Assert.Equal(new[] { "编辑成功" }, Support.Modal(() => Click(form, "tsmiGroupEdit"), dialog: d =>
                {
                    Assert.True(Support.Get<TextBox>(d, "txtGroupNo").ReadOnly);
                    Assert.Equal("早班", Support.Get<TextBox>(d, "txtGroupNameText").Text);
                    Support.Get<TextBox>(d, "txtGroupNameText").Text = "白班";
                    Support.Get<TextBox>(d, "txtNotes").Text = "8-16";
                    // Unchecking IsValid deactivates the role; the column reads back as a bool
                    // false after the save.
                    Support.Get<CheckBox>(d, "chkIsValid").Checked = false;
                    Support.Get<Button>(d, "btnOK").PerformClick();
                    d.Close();
                }));
                // After the save the role box is bound to a reloaded DataTable, which no longer
                // lists shift-a.
                Assert.DoesNotContain(((DataTable)roles.DataSource).AsEnumerable(), r => r.Field<string>("UserGroupNo") == "shift-a");
            }
            Assert.Equal("白班", Support.Scalar("select UserGroupNameText from t_SYS_UserGroup where UserGroupNo = @s0", "@s0", "shift-a"));
            Assert.Equal("8-16", Support.Scalar("select Notes from t_SYS_UserGroup where UserGroupNo = @s0", "@s0", "shift-a"));
            Assert.Equal(false, Support.Scalar("select IsValid from t_SYS_UserGroup where UserGroupNo = @s0", "@s0", "shift-a"));
        }

        [Fact]
        public void TickAndUntickAMenuAndAFunctionItemOfARole()
        {
            Start.Plugins plugins = Support.Compose("LanteBex");
            using (frm_GroupAuthUser form = Support.Open<frm_GroupAuthUser>(plugins, "MI051304"))
            {
                TreeView menus = Support.Get<TreeView>(form, "atMenu");
                TreeView functions = Support.Get<TreeView>(form, "tvAuth");
                // Selecting level-1 loads that role's permissions into both trees.
                Support.Get<ComboBox>(form, "cbRoles").SelectedValue = "level-1";
                // Nodes.Find searches every level by key; Single fails if the number is missing or
                // repeated. Every node is cast to TreeNodeModel.
                TreeNodeModel Node(TreeView tree, string menuNo) => (TreeNodeModel)tree.Nodes.Find(menuNo, true).Single();
                // Reads IsDisplay of the role's permission row as a string, or null when there is
                // no row.
                string Display(string authNo) => (string)Support.Scalar("select IsDisplay from t_SYS_UserGroupPermission where UserGroupNo = @s0 and AuthNo = @a", "@s0", "level-1", "@a", authNo);

                Assert.False(Node(menus, "MI051306").Checked);
                // Ticking writes at once: the row appears with IsDisplay "1" without any save
                // click.
                Node(menus, "MI051306").Checked = true;
                Assert.Equal("1", Display("MI051306"));
                Assert.True(Node(menus, "MI051306").Checked);

                // Selecting menu MI051301 fills tvAuth with that menu's function items.
                menus.SelectedNode = Node(menus, "MI051301");
                Assert.False(Node(functions, "MI05130103").Checked);
                Node(functions, "MI05130103").Checked = true;
                Assert.Equal("1", Display("MI05130103"));
                // The function's row records its menu, MI051301, as ParentAuthNo.
                Assert.Equal("MI051301", Support.Scalar("select ParentAuthNo from t_SYS_UserGroupPermission where UserGroupNo = @s0 and AuthNo = @s1", "@s0", "level-1", "@s1", "MI05130103"));
                Assert.True(Node(functions, "MI05130103").Checked);
                Node(functions, "MI05130103").Checked = false;
                // Unticking deletes the row, so Display gives null rather than "0".
                Assert.Null(Display("MI05130103"));

                // 取消菜单时其下的功能项一并取消
                Node(functions, "MI05130101").Checked = true;
                // MI05130101 was ticked just before, so unticking the menu has a function row to
                // remove along with its own.
                Node(menus, "MI051301").Checked = false;
                Assert.Null(Display("MI051301"));
                Assert.Null(Display("MI05130101"));
                Assert.False(Node(menus, "MI051301").Checked);
            }

            // 非开发者的权限无法筛选时（菜单行没有 AuthNo）不列出任何菜单
            Support.Execute("insert into t_SYS_UserGroupPermission (UserGroupNo, MenuNo, CreateTime) values (@s0, @s1, getdate())", "@s0", "level-3", "@s1", "M05");
            try
            {
                // Composed as level-3, whose extra M05 row has no AuthNo.
                using (frm_GroupAuthUser form = Support.Open<frm_GroupAuthUser>(Support.Compose("level-3"), "MI051304"))
                {
                    Assert.Empty(Support.Get<TreeView>(form, "atMenu").Nodes);
                }
            }
            finally
            {
                // Deletes only level-3 rows with a null AuthNo, which is the row inserted above,
                // leaving the role's other permissions in place.
                Support.Execute("delete from t_SYS_UserGroupPermission where UserGroupNo = @s0 and AuthNo is null", "@s0", "level-3");
            }
        }

        [Fact]
        public void ArchiveTheRoleToMenuAuthXml()
        {
            // Keeps the file text so the finally block can restore it after btnSaveXml rewrites
            // the file.
            string menuAuth = File.ReadAllText(XmlFile("menuAuth.xml"));
            try
            {
                Start.Plugins plugins = Support.Compose("LanteBex");
                using (frm_GroupAuthUser form = Support.Open<frm_GroupAuthUser>(plugins, "MI051304"))
                {
                    Support.Get<ComboBox>(form, "cbRoles").SelectedValue = "level-2";
                    Assert.Equal(new[] { "存档成功" }, Support.Modal(() => Support.Get<Button>(form, "btnSaveXml").PerformClick()));
                }
                // Each child of the root is one role named by its Name attribute; Single needs
                // exactly one level-2 element.
                XElement role = XDocument.Load(XmlFile("menuAuth.xml")).Root.Elements().Single(r => (string)r.Attribute("Name") == "level-2");
                // Collects the MenuNo attribute of every element under the role at any depth;
                // duplicates collapse in the set.
                HashSet<string> archived = new HashSet<string>(role.Descendants().Select(r => (string)r.Attribute("MenuNo")));
                // The granted set is every AuthNo of level-2 with IsDisplay "1", which must match
                // the archived numbers.
                HashSet<string> granted = new HashSet<string>(Support.Db.ExecuteDataTable("select AuthNo from t_SYS_UserGroupPermission where UserGroupNo = @g and IsDisplay = @d", new SqlParameter("@g", "level-2"), new SqlParameter("@d", "1")).AsEnumerable().Select(r => r.Field<string>("AuthNo")));
                Assert.Equal(granted, archived);
            }
            finally
            {
                File.WriteAllText(XmlFile("menuAuth.xml"), menuAuth);
            }
        }

        [Fact]
        public void FactoryResetReseedsUsersRolesAndPermissions()
        {
            Start.Plugins plugins = Support.Compose("LanteBex");
            // Adds an extra user and disables every level-3 permission, so the reset has both to
            // undo.
            Support.Execute("insert into t_SYS_User (UserNo, UserName, Password, IsValid) values (@s0, @s1, @s2, 1)", "@s0", "temp", "@s1", "temp", "@s2", "");
            Support.Execute("update t_SYS_UserGroupPermission set IsEnable = @s0 where UserGroupNo = @s1", "@s0", "0", "@s1", "level-3");
            // Opened as a plain Form because only btnReset is used.
            using (Form form = Support.Open<Form>(plugins, "MI051306"))
            {
                Assert.Equal(new[] { "恢复出厂设置成功" }, Support.Modal(() => Support.Get<Button>(form, "btnReset").PerformClick()));
            }
            Assert.Null(Support.Scalar("select id from t_SYS_User where UserName = @s0", "@s0", "temp"));
            Assert.NotNull(Support.Scalar("select id from t_SYS_User where UserName = @s0", "@s0", "LanteBex"));
            // After the reset no permission row may have IsEnable "0", and level-3's MI051306 is
            // enabled again.
            Assert.Equal(0, System.Convert.ToInt32(Support.Scalar("select count(*) from t_SYS_UserGroupPermission where IsEnable = @s0", "@s0", "0")));
            Assert.Equal("1", Support.Scalar("select IsEnable from t_SYS_UserGroupPermission where UserGroupNo = @s0 and AuthNo = @s1", "@s0", "level-3", "@s1", "MI051306"));
        }

        [Fact]
        public void TheFormsAreTranslatedToTheConfiguredLanguage()
        {
            // The copied config selects language "2"; the form title, menu item and column header
            // then read Users, Add and Login name.
            Dictionary<string, string> english = new Dictionary<string, string>(Support.Config) { ["Language"] = "2" };
            using (frm_User form = Support.Open<frm_User>(Support.Compose("LanteBex", english), "MI051301"))
            {
                Assert.Equal("Users", form.Text);
                Assert.Equal("Add", Support.Get<ToolStripMenuItem>(form, "tsmiUserAdd").Text);
                Assert.Equal("Login name", Support.Get<DataGridView>(form, "dgvUser").Columns["UserName"].HeaderText);
            }
            // 译文中的 \r\n 显示为换行
            Dictionary<string, System.Collections.Hashtable> languages = Start.Program.ReadLanguages();
            // The verbatim string holds a backslash, r, backslash, n as four characters, not a
            // line break.
            languages["2"]["W0616"] = @"Save\r\nrole";
            // Program.Compose is given the edited language table instead of the one read from
            // disk.
            using (frm_UserAGroup form = Support.Open<frm_UserAGroup>(Start.Program.Compose(english, languages, "LanteBex"), "MI051305"))
            {
                // The button must show a real CR LF where the entry had the escaped text.
                Assert.Equal("Save\r\nrole", Support.Get<Button>(form, "btnOK").Text);
            }
        }

        [Fact]
        public void GetAuthListGivesTheEnabledButtonsOfTheLoggedInUser()
        {
            Start.Plugins plugins = Support.Compose("LanteBex");
            using (frm_User form = Support.Open<frm_User>(plugins, "MI051301"))
            {
                // The first login gets all four buttons of MI051301 in this order; level-1 gets
                // none.
                Assert.Equal(new[] { "Add", "Edit", "Delete", "ResetPwd" }, form.GetAuthList("MI051301"));
            }
            using (frm_User form = Support.Open<frm_User>(Support.Compose("level-1"), "MI051301"))
            {
                Assert.Empty(form.GetAuthList("MI051301"));
            }
        }

        [Fact]
        public void SetDecimalDigitFormatsTheDecimalColumnsOfAGrid()
        {
            // With DecimalDigit "2-2-2-3" the decimal column gets format N3, and the string column
            // keeps an empty format.
            Dictionary<string, string> config = new Dictionary<string, string>(Support.Config) { ["DecimalDigit"] = "2-2-2-3" };
            using (frm_User form = Support.Open<frm_User>(Support.Compose("LanteBex", config), "MI051301"))
            {
                DataTable table = new DataTable();
                table.Columns.Add("Weight", typeof(decimal));
                table.Columns.Add("Name", typeof(string));
                DataGridView grid = new DataGridView() { DataSource = table };
                Panel panel = new Panel();
                panel.Controls.Add(grid);
                // The grid sits inside a panel on the form, and SetDecimalDigit is given the
                // panel, so it must reach the grid nested in it.
                form.Controls.Add(panel);
                form.SetDecimalDigit(panel);
                Assert.Equal("N3", grid.Columns["Weight"].DefaultCellStyle.Format);
                Assert.Equal("", grid.Columns["Name"].DefaultCellStyle.Format);
            }
        }
    }
}
