namespace MenuRole.Forms
{
    partial class frm_UserAUser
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
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFinger = new System.Windows.Forms.Button();
            this.lstFinger = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.chkIsValid = new System.Windows.Forms.CheckBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblUserNickName = new System.Windows.Forms.Label();
            this.txtUserNickName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblUserGroup = new System.Windows.Forms.Label();
            this.cbUserGroup = new System.Windows.Forms.ComboBox();
            this.lblCardNo = new System.Windows.Forms.Label();
            this.txtCardNo = new System.Windows.Forms.TextBox();
            this.lblFaceNo = new System.Windows.Forms.Label();
            this.txtFaceNo = new System.Windows.Forms.TextBox();
            this.lblNotes = new System.Windows.Forms.Label();
            this.txtNotes = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblUserName
            // 
            this.lblUserName.Location = new System.Drawing.Point(18, 22);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(117, 20);
            this.lblUserName.Text = "用户名";
            this.lblUserName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(142, 18);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(169, 21);
            this.txtUserName.TabIndex = 10;
            // 
            // lblUserNickName
            // 
            this.lblUserNickName.Location = new System.Drawing.Point(18, 49);
            this.lblUserNickName.Name = "lblUserNickName";
            this.lblUserNickName.Size = new System.Drawing.Size(117, 20);
            this.lblUserNickName.Text = "昵称";
            this.lblUserNickName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtUserNickName
            // 
            this.txtUserNickName.Location = new System.Drawing.Point(142, 45);
            this.txtUserNickName.Name = "txtUserNickName";
            this.txtUserNickName.Size = new System.Drawing.Size(169, 21);
            this.txtUserNickName.TabIndex = 11;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(18, 76);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(117, 20);
            this.lblPassword.Text = "密码";
            this.lblPassword.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtPassword
            // 
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Location = new System.Drawing.Point(142, 72);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(169, 21);
            this.txtPassword.TabIndex = 12;
            // 
            // lblUserGroup
            // 
            this.lblUserGroup.Location = new System.Drawing.Point(18, 103);
            this.lblUserGroup.Name = "lblUserGroup";
            this.lblUserGroup.Size = new System.Drawing.Size(117, 20);
            this.lblUserGroup.Text = "角色";
            this.lblUserGroup.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbUserGroup
            // 
            this.cbUserGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserGroup.Location = new System.Drawing.Point(142, 99);
            this.cbUserGroup.Name = "cbUserGroup";
            this.cbUserGroup.Size = new System.Drawing.Size(169, 21);
            this.cbUserGroup.TabIndex = 13;
            // 
            // lblCardNo
            // 
            this.lblCardNo.Location = new System.Drawing.Point(18, 130);
            this.lblCardNo.Name = "lblCardNo";
            this.lblCardNo.Size = new System.Drawing.Size(117, 20);
            this.lblCardNo.Text = "卡号";
            this.lblCardNo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtCardNo
            // 
            this.txtCardNo.Location = new System.Drawing.Point(142, 126);
            this.txtCardNo.Name = "txtCardNo";
            this.txtCardNo.Size = new System.Drawing.Size(169, 21);
            this.txtCardNo.TabIndex = 14;
            // 
            // lblFaceNo
            // 
            this.lblFaceNo.Location = new System.Drawing.Point(18, 157);
            this.lblFaceNo.Name = "lblFaceNo";
            this.lblFaceNo.Size = new System.Drawing.Size(117, 20);
            this.lblFaceNo.Text = "人脸编号";
            this.lblFaceNo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtFaceNo
            // 
            this.txtFaceNo.Location = new System.Drawing.Point(142, 153);
            this.txtFaceNo.Name = "txtFaceNo";
            this.txtFaceNo.Size = new System.Drawing.Size(169, 21);
            this.txtFaceNo.TabIndex = 15;
            // 
            // lblNotes
            // 
            this.lblNotes.Location = new System.Drawing.Point(18, 184);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(117, 20);
            this.lblNotes.Text = "备注";
            this.lblNotes.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtNotes
            // 
            this.txtNotes.Location = new System.Drawing.Point(142, 180);
            this.txtNotes.Name = "txtNotes";
            this.txtNotes.Size = new System.Drawing.Size(169, 21);
            this.txtNotes.TabIndex = 16;
            // 
            // chkIsValid
            // 
            this.chkIsValid.AutoSize = true;
            this.chkIsValid.Checked = true;
            this.chkIsValid.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIsValid.Location = new System.Drawing.Point(142, 207);
            this.chkIsValid.Name = "chkIsValid";
            this.chkIsValid.Size = new System.Drawing.Size(48, 16);
            this.chkIsValid.TabIndex = 17;
            this.chkIsValid.Text = "有效";
            this.chkIsValid.UseVisualStyleBackColor = true;
            // 
            // btnFinger
            // 
            this.btnFinger.Location = new System.Drawing.Point(18, 232);
            this.btnFinger.Name = "btnFinger";
            this.btnFinger.Size = new System.Drawing.Size(117, 23);
            this.btnFinger.TabIndex = 20;
            this.btnFinger.Text = "指纹登记";
            this.btnFinger.UseVisualStyleBackColor = true;
            this.btnFinger.Visible = false;
            this.btnFinger.Click += new System.EventHandler(this.btnFinger_Click);
            // 
            // lstFinger
            // 
            this.lstFinger.ItemHeight = 12;
            this.lstFinger.Location = new System.Drawing.Point(142, 232);
            this.lstFinger.Name = "lstFinger";
            this.lstFinger.Size = new System.Drawing.Size(169, 52);
            this.lstFinger.TabIndex = 21;
            this.lstFinger.Visible = false;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(141, 297);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 18;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(232, 297);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 19;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frm_UserAUser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(357, 332);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkIsValid);
            this.Controls.Add(this.btnFinger);
            this.Controls.Add(this.lstFinger);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserNickName);
            this.Controls.Add(this.lblUserNickName);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.cbUserGroup);
            this.Controls.Add(this.lblUserGroup);
            this.Controls.Add(this.txtCardNo);
            this.Controls.Add(this.lblCardNo);
            this.Controls.Add(this.txtFaceNo);
            this.Controls.Add(this.lblFaceNo);
            this.Controls.Add(this.txtNotes);
            this.Controls.Add(this.lblNotes);
            this.MinimizeBox = false;
            this.Name = "frm_UserAUser";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "新增用户";
            this.Load += new System.EventHandler(this.frm_UserAUser_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.CheckBox chkIsValid;
        private System.Windows.Forms.Button btnFinger;
        private System.Windows.Forms.ListBox lstFinger;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblUserNickName;
        private System.Windows.Forms.TextBox txtUserNickName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblUserGroup;
        private System.Windows.Forms.ComboBox cbUserGroup;
        private System.Windows.Forms.Label lblCardNo;
        private System.Windows.Forms.TextBox txtCardNo;
        private System.Windows.Forms.Label lblFaceNo;
        private System.Windows.Forms.TextBox txtFaceNo;
        private System.Windows.Forms.Label lblNotes;
        private System.Windows.Forms.TextBox txtNotes;
    }
}
