/*
 * A user-management form, exported through MEF under the name MI051301. The importing constructor
 * stores the config, language tables, logged-in user and back-event in inherited fields. On Load,
 * when the config has entries, it creates the B_Login it shares with every action, sets up the
 * grid and binds all users from a DataTable. Context-menu actions read the first selected row. Add
 * and edit open frm_UserAUser modally with _AddCompleteUser as the callback, which rebinds the
 * grid and reselects a user by login name. Delete and password reset return silently while b_Login
 * is null. A right-click first moves the selection to the clicked row so the menu targets it.
 */
using ComponentParts;
using FilesOperation;
using MenuRole.BLL;
using MenuRole.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace MenuRole.Forms
{
    /// <summary>
    /// 用户管理
    /// </summary>
    [Export(typeof(IFormManageCompose))]
    [ExportMetadata("name", "MI051301")]
    public partial class frm_User : frm_template
    {
        /// <summary>
        /// Assigned only in frm_User_Load when dicConfig has entries; while null, _BindUser, delete
        /// and reset do nothing.
        /// </summary>
        private B_Login b_Login;

        /// <summary>
        /// 用户管理
        /// </summary>
        public frm_User()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 用户管理
        /// </summary>
        /// <param name="dicConfig"></param>
        /// <param name="dicLanguages"></param>
        /// <param name="dicLoginUser"></param>
        /// <param name="backEvent"></param>
        [ImportingConstructor()]
        public frm_User([Import("SystemConfig")] Dictionary<string, string> dicConfig,
            [Import("Languages")] Dictionary<string, Hashtable> dicLanguages,
            [Import("LoginUser")] Dictionary<string, string> dicLoginUser,
            [Import("BackEvent")] IComposeEvent.ActionParamsEventArgs backEvent)
        {
            // Failures in InitializeComponent or the assignments are logged and shown but not
            // rethrown, so the constructor still returns an instance.
            try
            {
                InitializeComponent();
                // dicConfig decides whether Load creates B_Login, dicLoginUser is read by delete,
                // and dicConfig with dicLanguages is handed to frm_UserAUser.
                this.dicConfig = dicConfig;
                this.dicLanguages = dicLanguages;
                this.dicLoginUser = dicLoginUser;
                this.backEvent = backEvent;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 初始化DataGridView
        /// </summary>
        /// <param name="dgv"></param>
        private void _InitDGV(DataGridView dgv)
        {
            try
            {
                // With AutoGenerateColumns off, only the seven designer columns appear, each bound
                // by DataPropertyName to the DataTable column of the same name.
                dgv.AllowUserToAddRows = false;
                dgv.AllowUserToResizeRows = false;
                dgv.AutoGenerateColumns = false;
                dgv.BackgroundColor = Color.White;
                dgv.ReadOnly = true;
                dgv.RowHeadersVisible = false;
                // FullRowSelect means clicking a cell selects its whole row, which fills
                // SelectedRows for the menu handlers.
                dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
            }
        }

        private void frm_User_Load(object sender, EventArgs e)
        {
            try
            {
                // A null or empty config skips all setup, leaving b_Login null and the grid empty.
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                    // The grid is configured before _BindUser, so AutoGenerateColumns is already
                    // off when DataSource is assigned.
                    _InitDGV(dgvUser);
                    _BindUser();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
            }
        }

        /// <summary>
        /// 绑定用户信息
        /// </summary>
        private void _BindUser()
        {
            try
            {
                if (b_Login != null)
                {
                    // Each call replaces the whole DataSource, so rows are rebuilt and an earlier
                    // selection does not carry over.
                    DataTable dt = b_Login.GetAllUser();
                    dgvUser.DataSource = dt;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 新增用户完成后的事件
        /// </summary>
        /// <param name="pUserName">用户名</param>
        private void _AddCompleteUser(string pUserName)
        {
            try
            {
                _BindUser();
                // Rows are deselected one by one until the first row whose trimmed login name
                // equals the trimmed argument, e.g. "admin " matches "admin"; later rows are not
                // visited.
                foreach (DataGridViewRow dgvr in this.dgvUser.Rows)
                {
                    dgvr.Selected = false;
                    if (dgvr.Cells["UserName"].Value.ToString().Trim() == pUserName.Trim())
                    {
                        dgvr.Selected = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged, so a failed reselect shows no message.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
            }
        }

        private void tsmiUserAdd_Click(object sender, EventArgs e)
        {
            try
            {
                frm_UserAUser fua = new frm_UserAUser(this.dicConfig, this.dicLanguages);
                // The dialog receives _AddCompleteUser as its completion callback; frm_UserAUser
                // decides when to call it.
                fua.AddCompleteUser = _AddCompleteUser;
                // The dialog is modal, so the grid cannot change while it is open.
                fua.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }

        private void tsmiUserDelete_Click(object sender, EventArgs e)
        {
            try
            {
                if (b_Login == null || dgvUser.SelectedRows.Count < 1) return;
                // The selected login name is compared exactly, without trimming, to the logged-in
                // user's name; a match blocks the delete.
                if (dicLoginUser != null && dicLoginUser.ContainsKey("UserName")
                    && dicLoginUser["UserName"] == dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString())
                {
                    MessageBox.Show(string.Format(GetWordByCode("W1323", "[{0}]为当前登录用户，不允许删除！"),
                        dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString()));
                    return;
                }
                string strTxt = GetWordByCode("W0643", "确定删除用户[{0}]?");
                string strCaption = GetWordByCode("W0644", "删除用户");
                DialogResult rst = MessageBox.Show(string.Format(strTxt,
                    dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString()),
                    strCaption,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
                // The box offers only Yes and No, so any result other than No goes on to delete.
                if (rst == DialogResult.No) return;
                // On success the grid is rebound; on failure it is left unchanged.
                if (b_Login.DeleteUser(dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString()))
                {
                    MessageBox.Show(GetWordByCode("W0641", "删除成功"));
                    _BindUser();
                }
                else
                {
                    MessageBox.Show(GetWordByCode("W0642", "删除失败"));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }

        private void tsmiUserEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the first selected row is edited, even when several rows are selected.
                if (dgvUser.SelectedRows.Count < 1) return;
                UserModel um = new UserModel();
                um.UserName = dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString();
                um.UserNickName = dgvUser.SelectedRows[0].Cells["UserNickName"].Value.ToString();
                um.Notes = dgvUser.SelectedRows[0].Cells["Notes"].Value.ToString();
                // A checkbox cell holding true turns into "True", then "true", and gives 1;
                // "False" or "0" gives 0.
                um.IsValid = dgvUser.SelectedRows[0].Cells["IsValid"].Value.ToString().ToLower().Equals("true") ? 1 : 0;
                // A null cell becomes ""; a DBNull cell also gives "" because
                // DBNull.Value.ToString() returns an empty string.
                um.CardNo = dgvUser.SelectedRows[0].Cells["CardNo"].Value == null ? "" : dgvUser.SelectedRows[0].Cells["CardNo"].Value.ToString().Trim();
                um.FaceNo = dgvUser.SelectedRows[0].Cells["FaceNo"].Value == null ? "" : dgvUser.SelectedRows[0].Cells["FaceNo"].Value.ToString().Trim();
                // The third constructor argument carries the selected user into the dialog.
                frm_UserAUser fua = new frm_UserAUser(this.dicConfig, this.dicLanguages, um);
                fua.AddCompleteUser = _AddCompleteUser;
                fua.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }

        private void tsmiUserResetPwd_Click(object sender, EventArgs e)
        {

            try
            {
                if (b_Login == null || dgvUser.SelectedRows.Count < 1) return;
                // The fixed constant matches the value named in the menu item's text.
                const string C_PWD = "1234";
                string strUserName = dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString().Trim();
                // ResetPassword receives the trimmed login name and the result of
                // CryptionCommon.MD5 on the constant, not the constant itself.
                if (b_Login.ResetPassword(strUserName, CryptionCommon.MD5(C_PWD)))
                {
                    MessageBox.Show(GetWordByCode("W0645", "密码重设成功"));
                    // _AddCompleteUser is reused to rebind the grid and keep the reset user
                    // highlighted.
                    _AddCompleteUser(strUserName);
                }
                else
                {
                    MessageBox.Show(GetWordByCode("W0646", "重设密码失败"));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.GUI_PROG);
                MessageBox.Show(ex.ToString());
            }
        }

        private void dgvUser_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // Only right clicks on data cells count; header clicks carry an index of -1 and
                // are skipped.
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {
                    // Right-clicking a row that is already selected keeps a multi-row selection;
                    // right-clicking an unselected row replaces the selection with that row.
                    if (!dgvUser.Rows[e.RowIndex].Selected)
                    {
                        dgvUser.ClearSelection();
                        dgvUser.Rows[e.RowIndex].Selected = true;
                    }
                    // CurrentCell moves only when exactly one row is selected, so a multi-row
                    // selection is left as it was.
                    if (dgvUser.SelectedRows.Count == 1)
                    {
                        dgvUser.CurrentCell = dgvUser.Rows[e.RowIndex].Cells[e.ColumnIndex];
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
