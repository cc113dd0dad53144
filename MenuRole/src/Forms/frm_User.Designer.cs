namespace MenuRole.Forms
{
    partial class frm_User
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvUser = new System.Windows.Forms.DataGridView();
            this.cmsUser = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiUserAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUserDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUserEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUserResetPwd = new System.Windows.Forms.ToolStripMenuItem();
            this.UserName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UserNickName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Notes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CreateTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsValid = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.CardNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FaceNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUser)).BeginInit();
            this.cmsUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvUser
            // 
            this.dgvUser.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvUser.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvUser.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvUser.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.UserName,
            this.UserNickName,
            this.Notes,
            this.CreateTime,
            this.IsValid,
            this.CardNo,
            this.FaceNo});
            this.dgvUser.ContextMenuStrip = this.cmsUser;
            this.dgvUser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvUser.Location = new System.Drawing.Point(0, 0);
            this.dgvUser.Name = "dgvUser";
            this.dgvUser.RowTemplate.Height = 23;
            this.dgvUser.Size = new System.Drawing.Size(814, 448);
            this.dgvUser.TabIndex = 1;
            this.dgvUser.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvUser_CellMouseDown);
            // 
            // cmsUser
            // 
            this.cmsUser.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiUserAdd,
            this.tsmiUserDelete,
            this.tsmiUserEdit,
            this.tsmiUserResetPwd});
            this.cmsUser.Name = "cmsUser";
            this.cmsUser.Size = new System.Drawing.Size(201, 92);
            // 
            // tsmiUserAdd
            // 
            this.tsmiUserAdd.Name = "tsmiUserAdd";
            this.tsmiUserAdd.Size = new System.Drawing.Size(200, 22);
            this.tsmiUserAdd.Text = "新增";
            this.tsmiUserAdd.Click += new System.EventHandler(this.tsmiUserAdd_Click);
            // 
            // tsmiUserDelete
            // 
            this.tsmiUserDelete.Name = "tsmiUserDelete";
            this.tsmiUserDelete.Size = new System.Drawing.Size(200, 22);
            this.tsmiUserDelete.Text = "删除";
            this.tsmiUserDelete.Click += new System.EventHandler(this.tsmiUserDelete_Click);
            // 
            // tsmiUserEdit
            // 
            this.tsmiUserEdit.Name = "tsmiUserEdit";
            this.tsmiUserEdit.Size = new System.Drawing.Size(200, 22);
            this.tsmiUserEdit.Text = "修改";
            this.tsmiUserEdit.Click += new System.EventHandler(this.tsmiUserEdit_Click);
            // 
            // tsmiUserResetPwd
            // 
            this.tsmiUserResetPwd.Name = "tsmiUserResetPwd";
            this.tsmiUserResetPwd.Size = new System.Drawing.Size(200, 22);
            this.tsmiUserResetPwd.Text = "重设密码（设为1234）";
            this.tsmiUserResetPwd.Click += new System.EventHandler(this.tsmiUserResetPwd_Click);
            // 
            // UserName
            // 
            this.UserName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.UserName.DataPropertyName = "UserName";
            this.UserName.HeaderText = "用户登录名";
            this.UserName.Name = "UserName";
            this.UserName.Width = 120;
            // 
            // UserNickName
            // 
            this.UserNickName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.UserNickName.DataPropertyName = "UserNickName";
            this.UserNickName.HeaderText = "用户名称";
            this.UserNickName.Name = "UserNickName";
            this.UserNickName.Width = 120;
            // 
            // Notes
            // 
            this.Notes.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Notes.DataPropertyName = "Notes";
            this.Notes.HeaderText = "备注";
            this.Notes.Name = "Notes";
            this.Notes.Width = 120;
            // 
            // CreateTime
            // 
            this.CreateTime.DataPropertyName = "CreateTime";
            this.CreateTime.HeaderText = "创建时间";
            this.CreateTime.Name = "CreateTime";
            // 
            // IsValid
            // 
            this.IsValid.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.IsValid.DataPropertyName = "IsValid";
            this.IsValid.HeaderText = "有效";
            this.IsValid.Name = "IsValid";
            this.IsValid.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IsValid.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.IsValid.Width = 90;
            // 
            // CardNo
            // 
            this.CardNo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.CardNo.DataPropertyName = "CardNo";
            this.CardNo.HeaderText = "卡号";
            this.CardNo.Name = "CardNo";
            this.CardNo.Width = 120;
            // 
            // FaceNo
            // 
            this.FaceNo.DataPropertyName = "FaceNo";
            this.FaceNo.HeaderText = "人脸编号";
            this.FaceNo.Name = "FaceNo";
            // 
            // frm_User
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(814, 448);
            this.Controls.Add(this.dgvUser);
            this.MinimizeBox = false;
            this.Name = "frm_User";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "用户管理";
            this.Load += new System.EventHandler(this.frm_User_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvUser)).EndInit();
            this.cmsUser.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView dgvUser;
        private System.Windows.Forms.ContextMenuStrip cmsUser;
        private System.Windows.Forms.ToolStripMenuItem tsmiUserAdd;
        private System.Windows.Forms.ToolStripMenuItem tsmiUserDelete;
        private System.Windows.Forms.ToolStripMenuItem tsmiUserEdit;
        private System.Windows.Forms.DataGridViewTextBoxColumn UserName;
        private System.Windows.Forms.DataGridViewTextBoxColumn UserNickName;
        private System.Windows.Forms.DataGridViewTextBoxColumn Notes;
        private System.Windows.Forms.DataGridViewTextBoxColumn CreateTime;
        private System.Windows.Forms.DataGridViewCheckBoxColumn IsValid;
        private System.Windows.Forms.ToolStripMenuItem tsmiUserResetPwd;
        private System.Windows.Forms.DataGridViewTextBoxColumn CardNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn FaceNo;
    }
}
