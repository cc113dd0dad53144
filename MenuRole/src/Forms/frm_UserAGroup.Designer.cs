namespace MenuRole.Forms
{
    partial class frm_UserAGroup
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
            this.btnOK = new System.Windows.Forms.Button();
            this.chkIsValid = new System.Windows.Forms.CheckBox();
            this.txtNotes = new System.Windows.Forms.TextBox();
            this.txtGroupNameText = new System.Windows.Forms.TextBox();
            this.txtGroupName = new System.Windows.Forms.TextBox();
            this.txtGroupNo = new System.Windows.Forms.TextBox();
            this.lblNotes = new System.Windows.Forms.Label();
            this.lblUserGroupName2 = new System.Windows.Forms.Label();
            this.lblUserGroupName = new System.Windows.Forms.Label();
            this.lblUserGroupNo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(232, 102);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 21;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(141, 102);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 20;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // chkIsValid
            // 
            this.chkIsValid.AutoSize = true;
            this.chkIsValid.Checked = true;
            this.chkIsValid.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIsValid.Location = new System.Drawing.Point(63, 106);
            this.chkIsValid.Name = "chkIsValid";
            this.chkIsValid.Size = new System.Drawing.Size(48, 16);
            this.chkIsValid.TabIndex = 19;
            this.chkIsValid.Text = "有效";
            this.chkIsValid.UseVisualStyleBackColor = true;
            // 
            // txtNotes
            // 
            this.txtNotes.Location = new System.Drawing.Point(142, 71);
            this.txtNotes.Name = "txtNotes";
            this.txtNotes.Size = new System.Drawing.Size(169, 21);
            this.txtNotes.TabIndex = 18;
            // 
            // txtGroupNameText
            // 
            this.txtGroupNameText.Location = new System.Drawing.Point(142, 44);
            this.txtGroupNameText.Name = "txtGroupNameText";
            this.txtGroupNameText.Size = new System.Drawing.Size(169, 21);
            this.txtGroupNameText.TabIndex = 17;
            // 
            // txtGroupName
            // 
            this.txtGroupName.Location = new System.Drawing.Point(90, 136);
            this.txtGroupName.Name = "txtGroupName";
            this.txtGroupName.Size = new System.Drawing.Size(169, 21);
            this.txtGroupName.TabIndex = 16;
            this.txtGroupName.Visible = false;
            // 
            // txtGroupNo
            // 
            this.txtGroupNo.Location = new System.Drawing.Point(142, 18);
            this.txtGroupNo.Name = "txtGroupNo";
            this.txtGroupNo.Size = new System.Drawing.Size(169, 21);
            this.txtGroupNo.TabIndex = 15;
            // 
            // lblNotes
            // 
            this.lblNotes.Location = new System.Drawing.Point(18, 75);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(117, 12);
            this.lblNotes.TabIndex = 14;
            this.lblNotes.Text = "备注";
            this.lblNotes.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblUserGroupName2
            // 
            this.lblUserGroupName2.Location = new System.Drawing.Point(18, 48);
            this.lblUserGroupName2.Name = "lblUserGroupName2";
            this.lblUserGroupName2.Size = new System.Drawing.Size(117, 12);
            this.lblUserGroupName2.TabIndex = 13;
            this.lblUserGroupName2.Text = "角色名称";
            this.lblUserGroupName2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblUserGroupName
            // 
            this.lblUserGroupName.AutoSize = true;
            this.lblUserGroupName.Location = new System.Drawing.Point(18, 140);
            this.lblUserGroupName.Name = "lblUserGroupName";
            this.lblUserGroupName.Size = new System.Drawing.Size(65, 12);
            this.lblUserGroupName.TabIndex = 12;
            this.lblUserGroupName.Text = "用户组名称";
            this.lblUserGroupName.Visible = false;
            // 
            // lblUserGroupNo
            // 
            this.lblUserGroupNo.Location = new System.Drawing.Point(18, 22);
            this.lblUserGroupNo.Name = "lblUserGroupNo";
            this.lblUserGroupNo.Size = new System.Drawing.Size(117, 12);
            this.lblUserGroupNo.TabIndex = 11;
            this.lblUserGroupNo.Text = "角色编号";
            this.lblUserGroupNo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // frm_UserAGroup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(357, 173);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkIsValid);
            this.Controls.Add(this.txtNotes);
            this.Controls.Add(this.txtGroupNameText);
            this.Controls.Add(this.txtGroupName);
            this.Controls.Add(this.txtGroupNo);
            this.Controls.Add(this.lblNotes);
            this.Controls.Add(this.lblUserGroupName2);
            this.Controls.Add(this.lblUserGroupName);
            this.Controls.Add(this.lblUserGroupNo);
            this.MinimizeBox = false;
            this.Name = "frm_UserAGroup";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "新增角色";
            this.Load += new System.EventHandler(this.frm_UserAGroup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.CheckBox chkIsValid;
        private System.Windows.Forms.TextBox txtNotes;
        private System.Windows.Forms.TextBox txtGroupNameText;
        private System.Windows.Forms.TextBox txtGroupName;
        private System.Windows.Forms.TextBox txtGroupNo;
        private System.Windows.Forms.Label lblNotes;
        private System.Windows.Forms.Label lblUserGroupName2;
        private System.Windows.Forms.Label lblUserGroupName;
        private System.Windows.Forms.Label lblUserGroupNo;
    }
}
