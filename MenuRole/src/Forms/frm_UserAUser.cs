/*
 * Dialog that adds a user or, when built with a UserModel, edits one. Load binds the role list
 * and, in edit mode, fills the fields, the current role and the fingerprint list. OK validates the
 * input, saves through B_Login, then moves the user-to-role mapping if the chosen role differs
 * from the one read at load. OK does not close the form; callers learn of a save through
 * AddCompleteUser.
 */
using ComponentParts;
using FilesOperation;
using MenuRole.BLL;
using MenuRole.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace MenuRole.Forms
{
    /// <summary>
    /// 增加、编辑用户
    /// </summary>
    public partial class frm_UserAUser : frm_template
    {
        /// <summary>
        /// 编辑的用户，新增时为空
        /// </summary>
        private UserModel _UserMdl;
        /// <summary>
        /// Created in Load only when dicConfig has entries; while it is null, OK does nothing, the
        /// role list stays unbound and the fingerprint controls stay hidden.
        /// </summary>
        private B_Login b_Login;
        /// <summary>
        /// 编辑前的角色
        /// </summary>
        private string _OldGroupNo = "";

        /// <summary>
        /// 保存用户完成后通知事件
        /// </summary>
        public Action<string> AddCompleteUser;

        /// <summary>
        /// 增加用户
        /// </summary>
        public frm_UserAUser(Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLangs)
        {
            InitializeComponent();
            // dicConfig and dicLanguages are members of frm_template; they are set after
            // InitializeComponent and before Load reads them.
            this.dicConfig = dicConfig;
            this.dicLanguages = dicLangs;
        }

        /// <summary>
        /// 编辑用户
        /// </summary>
        public frm_UserAUser(Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLangs, UserModel pUm)
            : this(dicConfig, dicLangs)
        {
            this._UserMdl = pUm;
        }

        private void frm_UserAUser_Load(object sender, EventArgs e)
        {
            try
            {
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                    cbUserGroup.DisplayMember = "UserGroupNameText";
                    cbUserGroup.ValueMember = "UserGroupNo";
                    cbUserGroup.DataSource = b_Login.GetUserGroupNotSa();
                }
                if (_UserMdl != null)
                {
                    // In edit mode the user name is read-only, since it is also the user number
                    // and the key used for roles and fingerprints.
                    this.Text = GetWordByCode("W0655", "编辑用户");
                    txtUserName.Text = _UserMdl.UserName;
                    txtUserName.ReadOnly = true;
                    txtUserNickName.Text = _UserMdl.UserNickName;
                    txtNotes.Text = _UserMdl.Notes;
                    txtCardNo.Text = _UserMdl.CardNo;
                    txtFaceNo.Text = _UserMdl.FaceNo;
                    chkIsValid.Checked = _UserMdl.IsValid == 1;
                    if (b_Login != null)
                    {
                        DataTable dt = b_Login.GetUserGroupByUserName(_UserMdl.UserName);
                        // Only the first mapped role is used; with no row, _OldGroupNo stays
                        // empty, which OK treats as no previous role.
                        if (dt.Rows.Count > 0) _OldGroupNo = dt.Rows[0]["UserGroupNo"].ToString();
                        cbUserGroup.SelectedValue = _OldGroupNo;
                        // Fingerprint controls appear only when editing, because btnFinger_Click
                        // reads _UserMdl.
                        btnFinger.Visible = lstFinger.Visible = true;
                        BindFinger();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 用户已登记的指纹
        /// </summary>
        private void BindFinger()
        {
            lstFinger.Items.Clear();
            foreach (DataRow row in b_Login.GetUserFingers(_UserMdl.UserName).Rows)
            {
                // Each entry is FingerFPID, Notes and CreateTime joined by single spaces.
                lstFinger.Items.Add(row["FingerFPID"] + " " + row["Notes"] + " " + row["CreateTime"]);
            }
        }

        /// <summary>
        /// 登记编辑中用户的指纹（用户编号即登录名）
        /// </summary>
        private void btnFinger_Click(object sender, EventArgs e)
        {
            try
            {
                frm_FingerRegister ffr = new frm_FingerRegister(this.dicConfig, this.dicLanguages, _UserMdl.UserName, _UserMdl.UserName);
                // The list is re-read whenever the register window raises EAddUserFinger.
                ffr.EAddUserFinger += BindFinger;
                ffr.ShowDialog();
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
                // Without a data connection the click is ignored.
                if (b_Login == null) return;
                string userName = txtUserName.Text.Trim();
                if (string.IsNullOrWhiteSpace(userName))
                {
                    MessageBox.Show(GetWordByCode("W0656", "请输入用户名"));
                    txtUserName.Focus();
                    return;
                }
                // A password is required only when adding, so an empty password can reach the save
                // step only while editing.
                if (_UserMdl == null && string.IsNullOrEmpty(txtPassword.Text))
                {
                    MessageBox.Show(GetWordByCode("W0657", "请输入密码"));
                    txtPassword.Focus();
                    return;
                }
                // The name check is skipped when editing, because the name box is read-only there.
                if (_UserMdl == null && b_Login.CheckUserNameIfExists(userName))
                {
                    MessageBox.Show(GetWordByCode("W0658", "该用户名已存在，请重新输入"));
                    txtUserName.SelectAll();
                    txtUserName.Focus();
                    return;
                }
                UserModel um = new UserModel();
                um.UserNo = userName;
                um.UserName = userName;
                um.UserNickName = txtUserNickName.Text.Trim();
                um.Notes = txtNotes.Text.Trim();
                um.CardNo = txtCardNo.Text.Trim();
                um.FaceNo = txtFaceNo.Text.Trim();
                um.IsValid = chkIsValid.Checked ? 1 : 0;
                // No selection gives an empty role number, so only the old mapping is removed.
                um.UserGroupNo = cbUserGroup.SelectedValue == null ? "" : cbUserGroup.SelectedValue.ToString();
                // 编辑时密码为空则不修改密码
                um.Password = string.IsNullOrEmpty(txtPassword.Text) ? "" : CryptionCommon.MD5(txtPassword.Text);
                // Calls AddUser for a new user and UpdateUser otherwise; the mapping change and
                // the callback below run only when this returns true.
                bool ok = _UserMdl == null ? b_Login.AddUser(um) : b_Login.UpdateUser(um);
                // Example: editing with old role G1 and chosen role G2 deletes the G1 mapping,
                // adds G2 and records G2, so pressing OK again makes no mapping change; a new user
                // has an empty old role and only gets the add.
                if (ok && um.UserGroupNo != _OldGroupNo)
                {
                    if (_OldGroupNo != "") b_Login.DeleteGroupMapping(userName, _OldGroupNo);
                    if (um.UserGroupNo != "") b_Login.AddUserGroupMapping(userName, um.UserGroupNo);
                    // 新增时每个用户都没有原角色
                    if (_UserMdl != null) _OldGroupNo = um.UserGroupNo;
                }
                if (_UserMdl == null)
                    MessageBox.Show(ok ? GetWordByCode("W0651", "新增成功") : GetWordByCode("W0652", "新增失败"));
                else
                    MessageBox.Show(ok ? GetWordByCode("W0653", "编辑成功") : GetWordByCode("W0654", "编辑失败"));
                // The callback receives the saved user name after the modal result message is
                // closed.
                if (ok && AddCompleteUser != null) AddCompleteUser(userName);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
