/*
 * A role add/edit dialog, exported through MEF under the name MI051305. The importing constructor
 * leaves _UserGroupMdl null, which is add mode; the three-argument constructor stores a model,
 * which is edit mode. Load creates B_Login when the config has entries and, in edit mode, retitles
 * the form, fills the fields and locks the number. OK checks that the number and name text are
 * filled, checks the number for duplicates only when adding, builds a UserGroupModel and calls
 * AddGroup or UpdateGroup. On success it passes the trimmed number to AddComplete; neither branch
 * closes the form.
 */
using FilesOperation;
using MenuRole.BLL;
using MenuRole.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace MenuRole.Forms
{
    /// <summary>
    /// 增加用户组
    /// </summary>
    [Export(typeof(ComponentParts.IFormManageCompose))]
    [ExportMetadata("name", "MI051305")]
    public partial class frm_UserAGroup : frm_template
    {
        /// <summary>
        /// 用户组的Model
        /// </summary>
        private UserGroupModel _UserGroupMdl;
        /// <summary>
        /// This stays null when the config is missing or empty, and btnOK then returns without any
        /// message.
        /// </summary>
        private B_Login b_Login;

        /// <summary>
        /// 增加用户组，完成后通知事件
        /// </summary>
        public Action<string> AddComplete;

        /// <summary>
        /// 增加用户组
        /// </summary>
        [ImportingConstructor]
        public frm_UserAGroup([Import("SystemConfig")] Dictionary<string, string> dicConfig, [Import("Languages")] Dictionary<string, Hashtable> dicLangs)
        {
            InitializeComponent();
            this.dicConfig = dicConfig;
            this.dicLanguages = dicLangs;
        }

        /// <summary>
        /// 增加用户组
        /// </summary>
        /// <param name="dicConfig"></param>
        /// <param name="dicLangs"></param>
        /// <param name="pUgm"></param>
        public frm_UserAGroup(Dictionary<string, string> dicConfig,
            Dictionary<string, Hashtable> dicLangs,
            UserGroupModel pUgm)
        {
            InitializeComponent();
            this.dicConfig = dicConfig;
            this.dicLanguages = dicLangs;
            // A non-null model switches both Load and btnOK into edit mode.
            this._UserGroupMdl = pUgm;
        }

        private void frm_UserAGroup_Load(object sender, EventArgs e)
        {
            try
            {
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                }
                if (_UserGroupMdl != null)
                {
                    this.Text = GetWordByCode("W0647", "编辑角色");
                    txtGroupNo.Text = _UserGroupMdl.GroupNo;
                    // The number is locked in edit mode because it identifies the role that
                    // UpdateGroup changes.
                    txtGroupNo.ReadOnly = true;
                    this.txtGroupName.Focus();
                    this.txtGroupName.Text = _UserGroupMdl.GroupName;
                    txtGroupNameText.Text = _UserGroupMdl.GroupNameText;
                    txtNotes.Text = _UserGroupMdl.Notes;
                    // Only IsValid == 1 checks the box; any other value leaves it unchecked.
                    chkIsValid.Checked = _UserGroupMdl.IsValid == 1;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (b_Login == null) return;
                // Whitespace-only input counts as empty, and focus goes back to the field that
                // failed.
                if (string.IsNullOrWhiteSpace(txtGroupNo.Text))
                {
                    MessageBox.Show(GetWordByCode("W0648", "请输入角色编号"));
                    txtGroupNo.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtGroupNameText.Text))
                {
                    MessageBox.Show(GetWordByCode("W0649", "请输入角色名称"));
                    txtGroupNameText.Focus();
                    return;
                }
                // Duplicates are checked only when adding; in edit mode the number box is
                // read-only, so the number cannot change.
                if (_UserGroupMdl == null && b_Login.CheckGroupNoIfExists(txtGroupNo.Text.Trim()))
                {
                    MessageBox.Show(GetWordByCode("W0650", "该角色编号已存在，请重新输入"));
                    txtGroupNo.SelectAll();
                    txtGroupNo.Focus();
                    return;
                }
                // Every text value is trimmed before it is stored, and IsValid is 1 when the box
                // is checked, otherwise 0.
                UserGroupModel ugm = new UserGroupModel();
                ugm.GroupNo = txtGroupNo.Text.Trim();
                ugm.GroupName = txtGroupNo.Text.Trim();
                ugm.GroupNameText = txtGroupNameText.Text.Trim();
                ugm.Notes = txtNotes.Text.Trim();
                ugm.IsValid = chkIsValid.Checked ? 1 : 0;
                if (_UserGroupMdl == null)
                {
                    if (b_Login.AddGroup(ugm))
                    {
                        MessageBox.Show(GetWordByCode("W0651", "新增成功"));
                        // AddComplete is optional; it receives the trimmed number, e.g. " R01 "
                        // becomes "R01".
                        if (AddComplete != null) AddComplete(txtGroupNo.Text.Trim());
                    }
                    else
                    {
                        MessageBox.Show(GetWordByCode("W0652", "新增失败"));
                        return;
                    }
                }
                else
                {
                    // The number passed here comes from the read-only box that Load filled from
                    // the model.
                    if (b_Login.UpdateGroup(ugm))
                    {
                        MessageBox.Show(GetWordByCode("W0653", "编辑成功"));
                        if (AddComplete != null) AddComplete(txtGroupNo.Text.Trim());
                    }
                    else
                    {
                        MessageBox.Show(GetWordByCode("W0654", "编辑失败"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
