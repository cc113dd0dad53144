/*
 * Lets an administrator pick a user group and set, for each menu entry, whether that group sees it
 * and whether it is enabled, writing each change to the database and then rebuilding both trees
 * from the shared menuList. On load the menu hierarchy is read and, unless the login name equals
 * one fixed value, pruned to what the current user may see; binding the group combo then leads to
 * the first build of the left tree. The left tree holds menu-type entries, and selecting one fills
 * the right tree with the Role-type entries beneath it. Checking a node marks it and its hidden
 * ancestors as displayed, unchecking hides it and its descendants, and the context menus toggle
 * enable state in the same way, upward for enabling and downward for disabling. menuList,
 * SelectedMenuCode and SelectTreeNode are shared by these handlers and carry the selection through
 * each rebuild, and the fixed login can also write the displayed part of menuList for a group into
 * an XML file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using FilesOperation;
using MenuRole.BLL;
using MenuRole.Menu;
using MenuRole.Model;
using ComponentParts;
using System.Linq;
using System.Xml;
using System.Collections;

namespace MenuRole.Forms
{
    [Export(typeof(IFormManageCompose))]
    [ExportMetadata("name", "MI051304")]
    public partial class frm_GroupAuthUser : frm_template
    {
        /// <summary>
        /// Filled from the "UserName" entry of dicLoginUser on load; it stays empty when that entry
        /// is missing, and an empty name never matches the fixed login, so the pruned view and the
        /// reduced group list apply.
        /// </summary>
        string loginUserName = string.Empty;

        /// <summary>
        /// Both business objects are created only on load when dicConfig has entries; otherwise
        /// they stay null and the handlers that test b_Login for null return without doing
        /// anything.
        /// </summary>
        private B_Login b_Login;
        private B_Menu b_Menu;
        private MenuCommon menuCommon;
        /// <summary>
        /// Menu hierarchy shared by both trees and by the collectors below; the tree builders turn
        /// each entry's IsDisplay into a check mark and IsEnable "0" into gray text, so the trees
        /// only ever show what this list holds.
        /// </summary>
        private List<MenuParamModel> menuList;
        /// <summary>
        /// Node of the freshly built left tree whose MenuNo equals SelectedMenuCode; bindAdvTree
        /// sets it and bindAdvTreeMenu reselects it so a rebuild keeps the user on the same menu.
        /// </summary>
        private TreeNodeModel SelectTreeNode;
        /// <summary>
        /// Cleared whenever the group changes, set by the check and select handlers, and also used
        /// as the parent code for top-level nodes of the right tree.
        /// </summary>
        string SelectedMenuCode = string.Empty; //选中获取权限菜单Code

        /// <summary>
        /// 初始化Form
        /// </summary>
        public frm_GroupAuthUser()
        {
            // This path only lays out the controls; menuList stays null and the inherited
            // dictionaries are not assigned here.
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        [ImportingConstructor]
        public frm_GroupAuthUser([Import("SystemConfig")] Dictionary<string, string> dicConfig
            , [Import("Languages")] Dictionary<string, Hashtable> dicLanguages
            , [Import("LoginUser")] Dictionary<string, string> dicLoginUser)
        {
            // Used by MEF composition, which supplies the three dictionaries by contract name;
            // they are kept in inherited fields for the load handler and the group edit dialog.
            // Any failure is logged and shown, and the form is still constructed.
            try
            {
                InitializeComponent();
                // Starts empty so code that reads the list before load finds no entries instead of
                // null.
                menuList = new List<MenuParamModel>();
                this.dicConfig = dicConfig;
                this.dicLanguages = dicLanguages;
                this.dicLoginUser = dicLoginUser;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the business objects and loads menus and groups only when configuration is
        /// present; with no configuration the form opens with empty trees and an empty combo.
        /// </summary>
        private void frm_GroupAuthUser_Load(object sender, EventArgs e)
        {
            try
            {
                menuCommon = new MenuCommon();
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                    b_Menu = new B_Menu(dicConfig);
                    this.loginUserName = (dicLoginUser != null && dicLoginUser.ContainsKey("UserName")) ? dicLoginUser["UserName"] : string.Empty;
                    // SetXmlMenuList must run before bindCBRoles, because assigning the combo's
                    // DataSource can raise SelectedIndexChanged, which builds the left tree from
                    // menuList.
                    SetXmlMenuList();
                    bindCBRoles();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// Loads the menu hierarchy from MenuCommon; for any login other than the fixed name the
        /// XML save button is hidden and the list is pruned to what that login's own authority rows
        /// allow, while the fixed login keeps the full list. Any exception leaves menuList empty.
        /// </summary>
        private void SetXmlMenuList()
        {
            try
            {
                menuList = menuCommon.GetMenus();
                // Only the login name is lowered; the literal it is compared with is already lower
                // case.
                if (this.loginUserName.ToLower() != "lantebex")
                {
                    btnSaveXml.Visible = false;
                    DataTable dtMenuRole = b_Menu.GetAuthorityMenu(this.loginUserName);
                    if (dtMenuRole != null && dtMenuRole.Rows.Count >= 0)
                    {
                        SetXmlMenuRole(dtMenuRole, menuList);
                    }
                }
            }
            catch (Exception ex)
            {
                menuList = new List<MenuParamModel>();
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// 设置菜单显示权限
        /// </summary>
        /// <param name="dtMenuRole"></param>
        /// <param name="menuXmlList"></param>
        private void SetXmlMenuRole(DataTable dtMenuRole, List<MenuParamModel> menuXmlList)
        {
            // Removes, level by level, every entry the rows do not mark with "1" in both IsDisplay
            // and IsEnable (AuthNo matched case-insensitively), plus the entry whose code equals
            // this form's own export name, then recurses into the children of kept entries. A
            // removed entry takes its whole subtree with it. Example: list [A(A1, A2), B] with
            // rows A=1/1 and A1=0/1 leaves [A] with no children, since A1 is hidden and A2 and B
            // have no row.
            try
            {
                for (int i = 0; i < menuXmlList.Count; i++)
                {
                    MenuParamModel mpm = menuXmlList[i];
                    if (dtMenuRole.AsEnumerable().Where(w => w.Field<string>("AuthNo").ToLower() == mpm.MenuNo.ToLower() && w.Field<string>("IsDisplay") == "1" && w.Field<string>("IsEnable") == "1").Count() <= 0 || mpm.MenuNo.ToLower() == "MI051304".ToLower())
                    {
                        menuXmlList.Remove(mpm);
                        // Remove shifts later entries down by one, so stepping i back makes the
                        // loop look at the entry that moved into slot i instead of skipping it.
                        i--;
                    }
                    else
                    {
                        if (mpm.menuParamModels != null && mpm.menuParamModels.Count > 0)
                        {
                            // The child list is pruned in place, so the change is visible through
                            // menuList itself.
                            SetXmlMenuRole(dtMenuRole, mpm.menuParamModels);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure, such as a null AuthNo reaching ToLower, empties only the list at the
                // current level; outer levels keep what was already filtered.
                menuXmlList.Clear();
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        #region 绑定角色
        /// <summary>
        /// Fills the group combo from b_Login; the fixed login gets every group from GetUserGroup,
        /// everyone else gets the list from GetUserGroupNotSa.
        /// </summary>
        private void bindCBRoles()
        {
            try
            {
                if (b_Login == null) return;
                // Display and value members are set before DataSource so that the first
                // SelectedValue raised by the binding already reads UserGroupNo rather than the
                // whole row.
                this.cbRoles.DisplayMember = "UserGroupNameText";
                this.cbRoles.ValueMember = "UserGroupNo";
                if (this.loginUserName.ToLower() == "lantebex")
                {
                    this.cbRoles.DataSource = b_Login.GetUserGroup();
                }
                else
                {
                    this.cbRoles.DataSource = b_Login.GetUserGroupNotSa();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// Forgets the remembered menu code so the new group does not inherit it, empties the right
        /// tree, and rebuilds the left tree with the new group's rights.
        /// </summary>
        private void cbRoles_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.SelectedMenuCode = string.Empty;
                // SelectedValue is null while the combo has no items, in which case both trees are
                // left as they are.
                if (this.cbRoles.SelectedValue == null) return;
                this.tvAuth.Nodes.Clear();
                bindAdvTreeMenu();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// 修改选中的角色，保存后重新加载角色
        /// </summary>
        private void tsmiGroupEdit_Click(object sender, EventArgs e)
        {
            // Copies the selected row's columns into a UserGroupModel and opens frm_UserAGroup
            // modally with it; the dialog's AddComplete callback rebinds the combo so an edited
            // name appears at once. IsValid becomes 1 only when the column text reads "true" in
            // any case, otherwise 0.
            try
            {
                DataRowView row = cbRoles.SelectedItem as DataRowView;
                if (row == null) return;
                UserGroupModel ugm = new UserGroupModel();
                ugm.GroupNo = row["UserGroupNo"].ToString();
                ugm.GroupName = row["UserGroupName"].ToString();
                ugm.GroupNameText = row["UserGroupNameText"].ToString();
                ugm.Notes = row["Notes"].ToString();
                ugm.IsValid = row["IsValid"].ToString().ToLower().Equals("true") ? 1 : 0;
                frm_UserAGroup fug = new frm_UserAGroup(this.dicConfig, this.dicLanguages, ugm);
                fug.AddComplete = groupNo => bindCBRoles();
                fug.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 绑定Adv权限树

        private void bindAdvTreeMenu()
        {
            // Loads the selected group's authority rows, hands them together with menuList to
            // MenuCommon.SetMenuRole, then clears, rebuilds and expands the left tree from
            // menuList. Reassigning SelectedNode raises AfterSelect, which refills the right tree
            // for that node.
            try
            {
                string userGroup = cbRoles.SelectedValue.ToString();
                DataTable dtMenuRole = b_Menu.GetAuthMenu(userGroup);
                if (dtMenuRole != null && dtMenuRole.Rows.Count >= 0)
                    menuCommon.SetMenuRole(dtMenuRole, this.menuList);
                atMenu.Nodes.Clear();
                bindAdvTree(menuList, null);
                this.atMenu.ExpandAll();
                if (SelectTreeNode != null)
                {
                    this.atMenu.SelectedNode = SelectTreeNode;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// 绑定Adv权限菜单树
        /// </summary>
        /// <param name="mpmList"></param>
        /// <param name="pNode"></param>
        private void bindAdvTree(List<MenuParamModel> mpmList, TreeNode pNode)
        {
            try
            {
                foreach (var menu in mpmList)
                {
                    // Only these four types become left-tree nodes; any other type, Role included,
                    // is skipped together with its whole subtree and only appears in the right
                    // tree.
                    if (menu.Type == MenuType.Root || menu.Type == MenuType.SubsystemMenu || menu.Type == MenuType.Menu || menu.Type == MenuType.SubMenu)
                    {
                        TreeNodeModel node = new TreeNodeModel();
                        node.MenuNo = menu.MenuNo;
                        node.MenuText = menu.MenuText;
                        node.MenuPath = menu.MenuPath;
                        node.Type = (int)menu.Type;
                        node.IsValid = menu.IsValid;
                        node.IsDisplay = menu.IsDisplay;
                        node.IsEnable = menu.IsEnable;
                        node.RoleNo = menu.RoleNo;
                        // The visible text comes from GetWordByCode keyed by MenuNo, with MenuText
                        // passed along; Name keeps the raw code that the handlers send to the
                        // database.
                        node.Text = GetWordByCode(menu.MenuNo, menu.MenuText);
                        node.Name = menu.MenuNo;
                        // Tag keeps the numeric type, which the check and enable handlers read
                        // back as AuthType.
                        node.Tag = (int)menu.Type;
                        // The check mark mirrors IsDisplay == "1", and entries whose trimmed
                        // IsEnable is "0" are grayed; later handlers read the gray color back as
                        // the current enable state.
                        node.Checked = menu.IsDisplay == "1";
                        if (menu.IsEnable.Trim() == "0") node.ForeColor = Color.Gray;
                        // Records the node to reselect after the rebuild when it carries the
                        // remembered code.
                        if (menu.MenuNo == SelectedMenuCode) SelectTreeNode = node;
                        // Children are built and attached to this node before the node itself is
                        // added to its parent or to the tree.
                        if (menu.menuParamModels != null && menu.menuParamModels.Count > 0)
                        {
                            bindAdvTree(menu.menuParamModels, node);
                        }
                        if (pNode == null)
                        {
                            atMenu.Nodes.Add(node);
                        }
                        else
                        {
                            pNode.Nodes.Add(node);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// Persists a display change made by checking or unchecking a left-tree node: it builds one
        /// record for the node, adds records for ancestors or descendants, sends them all in one
        /// update, then rebuilds both trees.
        /// </summary>
        private void atMenu_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                // No group, no business object or no event data means nothing is saved.
                if (b_Login == null || cbRoles.SelectedValue == null || e == null) return;
                TreeNodeModel node = e.Node as TreeNodeModel;
                UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                authModel.MenuNo = node.Name;
                // Remembered so the rebuild reselects this node and the right tree shows its
                // roles.
                this.SelectedMenuCode = node.Name;
                // Top-level nodes have no parent and send an empty parent code.
                authModel.ParentAuthNo = node.Parent == null ? "" : node.Parent.Name;
                authModel.AuthType = ((int)node.Tag).ToString();
                authModel.IsDisplay = node.Checked ? "1" : "0";
                authModel.IsEnable = node.IsEnable;
                List<UserGroupAuthorityModel> authModelList = new List<UserGroupAuthorityModel>();
                authModelList.Add(authModel);

                // Example: checking C under a hidden B under a displayed A sends C=1 and B=1; A is
                // already displayed and is not repeated.
                if (node.Checked)
                {
                    GetParentAuthList(node, ref authModelList);
                }
                else
                {
                    // Unchecking sends a hidden record for every descendant, including Role
                    // entries that menuList holds below leaf menu nodes.
                    GetLowerAuthList(node, ref authModelList);
                }
                b_Login.UpdateUserGroupAuthDisplay(authModelList);
                // The rebuild reads state back from menuList after SetMenuRole, so the trees show
                // what was reloaded rather than the clicked state.
                bindAdvTreeMenu();
                _BindAuthTree(this.SelectedMenuCode);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// 获取上级节点的显示权限
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="authModelList"></param>
        private void GetParentAuthList(TreeNodeModel treeNode, ref List<UserGroupAuthorityModel> authModelList)
        {
            // Climbs parent by parent to the root, adding a displayed record only for ancestors
            // not already displayed, but keeps climbing past displayed ones so a hidden
            // grandparent is still caught. Each parent is cast to TreeNodeModel, the type both
            // tree builders create.
            try
            {
                if (treeNode != null && treeNode.Parent != null)
                {
                    TreeNodeModel parentNode = treeNode.Parent as TreeNodeModel;
                    if (parentNode.IsDisplay != "1")
                    {
                        UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                        authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                        authModel.MenuNo = parentNode.MenuNo;
                        authModel.ParentAuthNo = parentNode.Parent == null ? "" : parentNode.Parent.Name;
                        authModel.AuthType = parentNode.Type.ToString();
                        authModel.IsDisplay = "1";
                        authModel.IsEnable = parentNode.IsEnable;
                        authModel.RoleNo = parentNode.RoleNo;
                        authModelList.Add(authModel);
                    }
                    // The recursion stops at a node whose Parent is null, that is a top-level node
                    // of its own tree.
                    GetParentAuthList(parentNode, ref authModelList);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// 取消显示当前的权限
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="authModelList"></param>
        private void GetLowerAuthList(TreeNodeModel treeNode, ref List<UserGroupAuthorityModel> authModelList)
        {
            try
            {
                // A node without tree children is looked up in menuList, so its descendants that
                // the tree does not show, such as Role entries, are hidden too. Only descendants
                // are recorded here; the node itself is already in the list from the caller.
                if (treeNode.Nodes == null || treeNode.Nodes.Count <= 0)
                {
                    GetNextAuthList(this.menuList, treeNode.MenuNo, ref authModelList);
                }
                else
                {
                    // A node with tree children records each child as hidden and then handles that
                    // child's own descendants the same way.
                    foreach (TreeNodeModel childNode in treeNode.Nodes)
                    {
                        UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                        authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                        authModel.MenuNo = childNode.MenuNo;
                        authModel.ParentAuthNo = childNode.Parent == null ? "" : childNode.Parent.Name;
                        authModel.AuthType = childNode.Type.ToString();
                        authModel.IsDisplay = "0";
                        authModel.IsEnable = childNode.IsEnable;
                        authModel.RoleNo = childNode.RoleNo;
                        authModelList.Add(authModel);
                        if (childNode.Nodes == null || childNode.Nodes.Count <= 0)
                        {
                            GetNextAuthList(this.menuList, childNode.MenuNo, ref authModelList);
                        }
                        else
                            GetLowerAuthList(childNode, ref authModelList);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// 获取下级菜单的显示权限
        /// </summary>
        /// <param name="paramModelList"></param>
        /// <param name="menuNo"></param>
        /// <param name="authModelList"></param>
        private void GetNextAuthList(List<ComponentParts.MenuParamModel> paramModelList, string menuNo, ref List<UserGroupAuthorityModel> authModelList)
        {
            try
            {
                // Searches the whole hierarchy for entries whose MenuNo matches
                // case-insensitively; every match's descendants go to GetNextRoleList and the
                // match's own subtree is not searched further. When nothing matches, nothing is
                // added.
                foreach (var param in paramModelList)
                {
                    if (param.MenuNo.ToLower() == menuNo.ToLower())
                    {
                        GetNextRoleList(param.menuParamModels, param.MenuNo, ref authModelList);
                    }
                    else
                    {
                        if (param.menuParamModels != null && param.menuParamModels.Count > 0)
                        {
                            GetNextAuthList(param.menuParamModels, menuNo, ref authModelList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// 获取下联角色的显示权限
        /// </summary>
        /// <param name="paramModelList"></param>
        /// <param name="authModelList"></param>
        private void GetNextRoleList(List<ComponentParts.MenuParamModel> paramModelList, string parentAuthNo, ref List<UserGroupAuthorityModel> authModelList)
        {
            try
            {
                // Records every descendant at any depth as hidden, parent before children, with
                // ParentAuthNo set to its direct parent's MenuNo and the enable flag kept from the
                // entry. A null or empty list adds nothing.
                if (paramModelList != null && paramModelList.Count > 0)
                {
                    foreach (var param in paramModelList)
                    {
                        UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                        authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                        authModel.MenuNo = param.MenuNo;
                        authModel.ParentAuthNo = parentAuthNo;
                        authModel.AuthType = ((int)param.Type).ToString();
                        authModel.IsDisplay = "0";
                        authModel.IsEnable = param.IsEnable;
                        authModelList.Add(authModel);
                        if (param.menuParamModels != null && param.menuParamModels.Count > 0)
                        {
                            GetNextRoleList(param.menuParamModels, param.MenuNo, ref authModelList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// Right click selects the node under the pointer, which also refills the right tree
        /// through AfterSelect, and attaches msRole so the menu opens for that node.
        /// </summary>
        private void atMenu_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    Point p = new Point(e.X, e.Y);
                    TreeNodeModel node = atMenu.GetNodeAt(p) as TreeNodeModel;
                    if (node != null)
                    {
                        this.atMenu.SelectedNode = node;
                        node.ContextMenuStrip = msRole;
                        // A gray node is disabled now, so the single item offers the enable text;
                        // any other node gets the disable text.
                        if (this.atMenu.SelectedNode.ForeColor == Color.Gray)
                        {
                            this.saveEnable.Text = "启用";
                        }
                        else
                        {
                            this.saveEnable.Text = "停用";
                        }
                        // Unchecked, hidden entries cannot have their enable state toggled.
                        this.saveEnable.Enabled = node.Checked;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        //修改状态
        private void saveEnable_Click(object sender, EventArgs e)
        {
            try
            {
                // Toggles the enable state of the selected left-tree node and sends it with the
                // related records in one update.
                if (b_Login == null || cbRoles.SelectedValue == null) return;
                TreeNodeModel node = this.atMenu.SelectedNode as TreeNodeModel;
                UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                authModel.MenuNo = node.Name;
                authModel.ParentAuthNo = node.Parent == null ? "" : node.Parent.Name;
                authModel.AuthType = ((int)node.Tag).ToString();
                authModel.IsDisplay = node.Checked ? "1" : "0";
                // The new flag is the inverse of the current one: gray means disabled, so "1" is
                // sent. Example: a gray node sends "1" and every disabled ancestor is enabled too;
                // a normal node sends "0" and all its descendants are disabled.
                authModel.IsEnable = node.ForeColor == Color.Gray ? "1" : "0";
                List<UserGroupAuthorityModel> authModelList = new List<UserGroupAuthorityModel>();
                authModelList.Add(authModel);

                if (authModel.IsEnable == "1")
                {
                    GetParentAuthEnableList(node, ref authModelList);
                }
                else
                {
                    GetLowerAuthEnableList(node, ref authModelList);
                }

                //修改数据库
                b_Login.UpdateUserGroupAuthEnable(authModelList);

                bindAdvTreeMenu();
                // The right tree is refilled for the node that was toggled.
                _BindAuthTree(node.MenuNo);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        /// <summary>
        /// 设置菜单启用状态：因上级菜单停用停用所有下级，需对所有上级进行启用
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="authModelList"></param>
        private void GetParentAuthEnableList(TreeNodeModel treeNode, ref List<UserGroupAuthorityModel> authModelList)
        {
            try
            {
                // Same upward walk as GetParentAuthList, but it enables each disabled ancestor and
                // keeps that ancestor's display flag unchanged.
                if (treeNode != null && treeNode.Parent != null)
                {
                    TreeNodeModel parentNode = treeNode.Parent as TreeNodeModel;
                    if (parentNode.IsEnable != "1")
                    {
                        UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                        authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                        authModel.MenuNo = parentNode.MenuNo;
                        authModel.ParentAuthNo = parentNode.Parent == null ? "" : parentNode.Parent.Name;
                        authModel.AuthType = parentNode.Type.ToString();
                        authModel.IsDisplay = parentNode.IsDisplay;
                        authModel.IsEnable = "1";
                        authModel.RoleNo = parentNode.RoleNo;
                        authModelList.Add(authModel);
                    }
                    GetParentAuthEnableList(parentNode, ref authModelList);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        /// <summary>
        /// 设置菜单启用状态：因上级菜单启用启用所有下级，需对所有下级进行停用
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="authModelList"></param>
        private void GetLowerAuthEnableList(TreeNodeModel treeNode, ref List<UserGroupAuthorityModel> authModelList)
        {
            try
            {
                // Mirrors GetLowerAuthList for disabling: descendants keep their display flag and
                // get IsEnable "0", and a node without tree children is looked up in menuList.
                if (treeNode.Nodes == null || treeNode.Nodes.Count <= 0)
                {
                    GetNextAuthEnableList(this.menuList, treeNode.MenuNo, ref authModelList);
                }
                else
                {
                    foreach (TreeNodeModel childNode in treeNode.Nodes)
                    {
                        UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                        authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                        authModel.MenuNo = childNode.MenuNo;
                        authModel.ParentAuthNo = childNode.Parent == null ? "" : childNode.Parent.Name;
                        authModel.AuthType = childNode.Type.ToString();
                        authModel.IsDisplay = childNode.IsDisplay;
                        authModel.IsEnable = "0";
                        authModel.RoleNo = childNode.RoleNo;
                        authModelList.Add(authModel);
                        if (childNode.Nodes == null || childNode.Nodes.Count <= 0)
                        {
                            GetNextAuthEnableList(this.menuList, childNode.MenuNo, ref authModelList);
                        }
                        else
                            GetLowerAuthEnableList(childNode, ref authModelList);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        /// <summary>
        /// 设置菜单启用状态：因上级菜单启用启用所有下级，需对所有下级进行停用
        /// </summary>
        /// <param name="paramModelList"></param>
        /// <param name="menuNo"></param>
        /// <param name="authModelList"></param>
        private void GetNextAuthEnableList(List<ComponentParts.MenuParamModel> paramModelList, string menuNo, ref List<UserGroupAuthorityModel> authModelList)
        {
            try
            {
                // Same case-insensitive search as GetNextAuthList, handing each match's children
                // to the disabling walk.
                foreach (var param in paramModelList)
                {
                    if (param.MenuNo.ToLower() == menuNo.ToLower())
                    {
                        GetNextRoleEnableList(param.menuParamModels, param.MenuNo, ref authModelList);
                    }
                    else
                    {
                        if (param.menuParamModels != null && param.menuParamModels.Count > 0)
                        {
                            GetNextAuthEnableList(param.menuParamModels, menuNo, ref authModelList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        /// <summary>
        /// 设置菜单启用状态：因上级菜单启用启用所有下级，需对所有下级进行停用
        /// </summary>
        /// <param name="paramModelList"></param>
        /// <param name="authModelList"></param>
        private void GetNextRoleEnableList(List<ComponentParts.MenuParamModel> paramModelList, string parentAuthNo, ref List<UserGroupAuthorityModel> authModelList)
        {
            try
            {
                // Same parent-before-children walk as GetNextRoleList, but it keeps IsDisplay and
                // sets IsEnable to "0".
                if (paramModelList != null && paramModelList.Count > 0)
                {
                    foreach (var param in paramModelList)
                    {
                        UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                        authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                        authModel.MenuNo = param.MenuNo;
                        authModel.ParentAuthNo = parentAuthNo;
                        authModel.AuthType = ((int)param.Type).ToString();
                        authModel.IsDisplay = param.IsDisplay;
                        authModel.IsEnable = "0";
                        authModelList.Add(authModel);
                        if (param.menuParamModels != null && param.menuParamModels.Count > 0)
                        {
                            GetNextRoleEnableList(param.menuParamModels, param.MenuNo, ref authModelList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        /// <summary>
        /// Selecting a left-tree node remembers its code and shows the Role entries under it on the
        /// right; errors here are shown to the user but not logged.
        /// </summary>
        private void atMenu_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (e.Node == null) return;
                this.SelectedMenuCode = e.Node.Name;
                this.atMenu.SelectedNode = e.Node;
                _BindAuthTree(e.Node.Name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 绑定权限树
        /// <summary>
        /// Rebuilds the right tree for menuNo, then disables the whole right tree when no left node
        /// is selected or the selected one is hidden or disabled, so roles under it cannot be
        /// edited.
        /// </summary>
        private void _BindAuthTree(string menuNo)
        {
            try
            {
                this.tvAuth.Nodes.Clear();
                // When no entry matches menuNo, the right tree stays empty.
                bindMenuAuthTree(this.menuList, menuNo);
                if (this.atMenu.SelectedNode == null || (this.atMenu.SelectedNode as TreeNodeModel).IsDisplay == "0" || (this.atMenu.SelectedNode as TreeNodeModel).IsEnable == "0")
                {
                    this.tvAuth.Enabled = false;
                }
                else
                {
                    this.tvAuth.Enabled = true;
                }
                this.tvAuth.ExpandAll();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 获取权限树菜单
        /// </summary>
        /// <param name="mpmList"></param>
        /// <param name="menuNo"></param>
        private void bindMenuAuthTree(List<ComponentParts.MenuParamModel> mpmList, string menuNo)
        {
            // Finds the entry with a matching MenuNo anywhere in the hierarchy and builds the
            // right tree from its children; the match's own subtree is not searched further.
            try
            {
                foreach (var menu in mpmList)
                {
                    if (menu.MenuNo.ToLower() == menuNo.ToLower())
                    {
                        if (menu.menuParamModels != null && menu.menuParamModels.Count > 0)
                        {
                            bindAuthTree(menu.menuParamModels, null, menu.MenuNo);
                        }
                    }
                    else
                    {
                        if (menu.menuParamModels != null && menu.menuParamModels.Count > 0)
                        {
                            bindMenuAuthTree(menu.menuParamModels, menuNo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }


        /// <summary>
        /// 绑定权限菜单树
        /// </summary>
        /// <param name="mpmList"></param>
        /// <param name="pNode"></param>
        private void bindAuthTree(List<ComponentParts.MenuParamModel> mpmList, TreeNode pNode, string parentMenuNo)
        {
            try
            {
                foreach (var menu in mpmList)
                {
                    // Only Role entries become nodes; other types are skipped together with
                    // everything beneath them.
                    if (menu.Type != MenuType.Role)
                        continue;
                    TreeNodeModel node = new TreeNodeModel();
                    node.MenuNo = menu.MenuNo;
                    node.MenuText = menu.MenuText;
                    node.MenuPath = menu.MenuPath;
                    node.Type = (int)menu.Type;
                    node.IsValid = menu.IsValid;
                    node.IsDisplay = menu.IsDisplay;
                    node.IsEnable = menu.IsEnable;
                    node.RoleNo = menu.RoleNo;
                    node.Text = GetWordByCode(menu.MenuNo, menu.MenuText);
                    node.Name = menu.MenuNo;
                    // Check mark, gray color and Tag follow the same rules as in the left tree.
                    node.Checked = menu.IsDisplay == "1";
                    if (menu.IsEnable.Trim() == "0") node.ForeColor = Color.Gray;
                    node.Tag = (int)menu.Type;
                    if (menu.menuParamModels != null && menu.menuParamModels.Count > 0)
                    {
                        bindAuthTree(menu.menuParamModels, node, menu.MenuNo);
                    }
                    if (pNode == null)
                    {
                        tvAuth.Nodes.Add(node);
                    }
                    else
                    {
                        pNode.Nodes.Add(node);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }

        /// <summary>
        /// Persists a display change for a Role entry, ignored when nothing is selected on the left
        /// or the selected menu is disabled.
        /// </summary>
        private void tvAuth_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (b_Login == null || cbRoles.SelectedValue == null || e == null || this.atMenu.SelectedNode == null || (this.atMenu.SelectedNode as TreeNodeModel).IsEnable == "0")
                    return;
                TreeNodeModel node = e.Node as TreeNodeModel;
                UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                authModel.MenuNo = node.Name;
                // Top-level role nodes have no tree parent, so their parent code is the selected
                // menu's code.
                authModel.ParentAuthNo = node.Parent != null ? node.Parent.Name : this.SelectedMenuCode;
                authModel.AuthType = node.Tag.ToString();
                authModel.IsDisplay = node.Checked ? "1" : "0";
                // Unlike the toggle handlers this keeps the current state: gray sends "0", any
                // other color "1".
                authModel.IsEnable = (node.ForeColor == Color.Gray) ? "0" : "1";
                authModel.RoleNo = node.RoleNo;
                List<UserGroupAuthorityModel> authModelList = new List<UserGroupAuthorityModel>();
                authModelList.Add(authModel);
                // The upward walk stays inside the right tree, so checking a top-level role adds
                // no ancestor records.
                if (node.Checked)
                {
                    GetParentAuthList(node, ref authModelList);
                }
                else
                {
                    GetLowerAuthList(node, ref authModelList);
                }
                // The selected menu's name goes with the records to the role-specific update.
                b_Login.UpdateUserGroupRoleDisplay(authModelList, this.atMenu.SelectedNode.Name);
                bindAdvTreeMenu();
                _BindAuthTree(this.SelectedMenuCode);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Right click in the right tree selects the node under the pointer and attaches
        /// msFormRole; the item text and enabled state follow the same rules as in the left tree.
        /// </summary>
        private void tvAuth_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Point p = new Point(e.X, e.Y);
                TreeNodeModel node = tvAuth.GetNodeAt(p) as TreeNodeModel;
                if (node != null)
                {
                    node.ContextMenuStrip = msFormRole;
                    tvAuth.SelectedNode = node;
                    if (this.tvAuth.SelectedNode.ForeColor == Color.Gray)
                    {
                        this.saveFEnable.Text = "启用";
                    }
                    else
                    {
                        this.saveFEnable.Text = "停用";
                    }
                    this.saveFEnable.Enabled = node.Checked;
                }
            }
        }


        /// <summary>
        /// Toggles the enable state of the selected Role entry, under the same guard as
        /// tvAuth_AfterCheck.
        /// </summary>
        private void saveFEnable_Click(object sender, EventArgs e)
        {
            try
            {
                if (b_Login == null || cbRoles.SelectedValue == null || this.tvAuth.SelectedNode == null || this.atMenu.SelectedNode == null || (this.atMenu.SelectedNode as TreeNodeModel).IsEnable == "0")
                    return;
                TreeNodeModel node = this.tvAuth.SelectedNode as TreeNodeModel;
                UserGroupAuthorityModel authModel = new UserGroupAuthorityModel();
                authModel.UserGroupNo = cbRoles.SelectedValue.ToString();
                authModel.MenuNo = node.Name;
                authModel.ParentAuthNo = node.Parent == null ? "" : node.Parent.Name;
                authModel.AuthType = node.Tag.ToString();
                authModel.IsDisplay = node.Checked ? "1" : "0";
                // Gray means disabled, so "1" is sent and disabled ancestors in the right tree are
                // enabled; otherwise "0" is sent and all descendants are disabled.
                authModel.IsEnable = node.ForeColor == Color.Gray ? "1" : "0";
                authModel.RoleNo = node.RoleNo;
                List<UserGroupAuthorityModel> authModelList = new List<UserGroupAuthorityModel>();
                authModelList.Add(authModel);

                if (authModel.IsEnable == "1")
                {
                    GetParentAuthEnableList(node, ref authModelList);
                }
                else
                {
                    GetLowerAuthEnableList(node, ref authModelList);
                }

                //修改数据库
                b_Login.UpdateUserGroupRoleEnable(authModelList, this.atMenu.SelectedNode.Name);

                bindAdvTreeMenu();
                _BindAuthTree(this.SelectedMenuCode);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        #endregion

        #region 菜单存档

        //菜单存档，内存数据保存XML
        private void btnSaveXml_Click(object sender, EventArgs e)
        {
            // Writes the displayed part of menuList for the selected group into
            // MenuCommon.xmlFilePathMenuAuth, either replacing the contents of that group's Role
            // element or appending a new one; the group "sa", in any case, is skipped without a
            // message.
            try
            {
                if (menuList == null || menuList.Count <= 0)
                {
                    MessageBox.Show("没有获取到要进行存档的权限数据");
                    return;
                }
                string usergroup = cbRoles.SelectedValue.ToString();
                if (usergroup.ToLower() == "sa")
                    return;
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, Load does not fetch external resources that the file refers
                // to.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(MenuCommon.xmlFilePathMenuAuth);
                XmlElement xmlElement = xmlDocument.DocumentElement;
                XmlNodeList xmlNodeList = xmlElement.ChildNodes;
                XmlNode roleNode = null;
                bool isCreate = true;
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    XmlNode xmlNode = xmlNodeList[i];
                    // Names are compared case-insensitively; a child element without a Name
                    // attribute makes the lookup throw, the catch logs it, and nothing is saved.
                    if (xmlNode.Attributes != null && xmlNode.Attributes["Name"].Value.ToLower() == usergroup.ToLower())
                    {
                        isCreate = false;
                        // The decrement and increment cancel out, so ii stays 0 and each pass
                        // removes the current first child until none remain.
                        for (int ii = 0; ii < xmlNode.ChildNodes.Count; ii--, ii++)
                        {
                            xmlNode.RemoveChild(xmlNode.ChildNodes[ii]);
                        }
                        // If several Role elements share the name, each one is cleared and the
                        // last becomes the target.
                        roleNode = xmlNode;
                    }
                }
                if (isCreate)
                {
                    XmlElement element = xmlDocument.CreateElement("Role");
                    element.SetAttribute("Name", usergroup);
                    roleNode = xmlElement.AppendChild(element);
                }
                if (roleNode != null)
                {
                    CreateRowXml(xmlDocument, roleNode, this.menuList);
                }
                xmlDocument.Save(MenuCommon.xmlFilePathMenuAuth);
                MessageBox.Show("存档成功");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        /// <summary>
        /// 菜单存档，内存数据保存XML
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlNode"></param>
        /// <param name="models"></param>
        private void CreateRowXml(XmlDocument xmlDocument, XmlNode xmlNode, List<MenuParamModel> models)
        {
            try
            {
                // Emits one Row per displayed entry with its codes, numeric type and flags,
                // nesting rows under their parent's row; a hidden entry is left out together with
                // its whole subtree, even when descendants are marked displayed.
                foreach (var model in models)
                {
                    if (model.IsDisplay == "1")
                    {
                        XmlElement element = xmlDocument.CreateElement("Row");
                        element.SetAttribute("MenuNo", model.MenuNo);
                        element.SetAttribute("RoleNo", model.RoleNo);
                        element.SetAttribute("Type", ((int)model.Type).ToString());
                        element.SetAttribute("IsDisplay", model.IsDisplay);
                        element.SetAttribute("IsEnable", model.IsEnable);
                        XmlNode node = xmlNode.AppendChild(element);
                        if (model.menuParamModels != null && model.menuParamModels.Count > 0)
                        {
                            CreateRowXml(xmlDocument, node, model.menuParamModels);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DMS_BC);
            }
        }
        #endregion
    }
}
