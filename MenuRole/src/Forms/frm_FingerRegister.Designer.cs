namespace MenuRole.Forms
{
    partial class frm_FingerRegister
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frm_FingerRegister));
            this.btnRegister = new System.Windows.Forms.Button();
            this.axZKFPEngX1 = new AxZKFPEngXControl.AxZKFPEngX();
            this.txtUserNo = new System.Windows.Forms.TextBox();
            this.lblUserNo = new System.Windows.Forms.Label();
            this.grpFinger = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.txtNotes = new System.Windows.Forms.TextBox();
            this.lblNotes = new System.Windows.Forms.Label();
            this.btnConnectSensor = new System.Windows.Forms.Button();
            this.lblMsg = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.axZKFPEngX1)).BeginInit();
            this.grpFinger.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnRegister
            // 
            this.btnRegister.Location = new System.Drawing.Point(416, 236);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(171, 23);
            this.btnRegister.TabIndex = 26;
            this.btnRegister.Text = "指纹登记";
            this.btnRegister.UseVisualStyleBackColor = true;
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // axZKFPEngX1
            // 
            this.axZKFPEngX1.Enabled = true;
            this.axZKFPEngX1.Location = new System.Drawing.Point(603, 1);
            this.axZKFPEngX1.Name = "axZKFPEngX1";
            this.axZKFPEngX1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axZKFPEngX1.OcxState")));
            this.axZKFPEngX1.Size = new System.Drawing.Size(24, 24);
            this.axZKFPEngX1.TabIndex = 25;
            // 
            // txtUserNo
            // 
            this.txtUserNo.Location = new System.Drawing.Point(391, 29);
            this.txtUserNo.Name = "txtUserNo";
            this.txtUserNo.ReadOnly = true;
            this.txtUserNo.Size = new System.Drawing.Size(196, 21);
            this.txtUserNo.TabIndex = 24;
            // 
            // lblUserNo
            // 
            this.lblUserNo.Location = new System.Drawing.Point(314, 30);
            this.lblUserNo.Name = "lblUserNo";
            this.lblUserNo.Size = new System.Drawing.Size(71, 17);
            this.lblUserNo.TabIndex = 23;
            this.lblUserNo.Text = "用户";
            this.lblUserNo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // grpFinger
            // 
            this.grpFinger.Controls.Add(this.pictureBox1);
            this.grpFinger.Location = new System.Drawing.Point(12, 12);
            this.grpFinger.Name = "grpFinger";
            this.grpFinger.Size = new System.Drawing.Size(281, 350);
            this.grpFinger.TabIndex = 22;
            this.grpFinger.TabStop = false;
            this.grpFinger.Text = "指纹";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.pictureBox1.Location = new System.Drawing.Point(6, 18);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(269, 326);
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // txtNotes
            // 
            this.txtNotes.Location = new System.Drawing.Point(391, 70);
            this.txtNotes.Multiline = true;
            this.txtNotes.Name = "txtNotes";
            this.txtNotes.Size = new System.Drawing.Size(196, 92);
            this.txtNotes.TabIndex = 28;
            // 
            // lblNotes
            // 
            this.lblNotes.Location = new System.Drawing.Point(314, 71);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(71, 17);
            this.lblNotes.TabIndex = 29;
            this.lblNotes.Text = "备注";
            this.lblNotes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnConnectSensor
            // 
            this.btnConnectSensor.Location = new System.Drawing.Point(416, 192);
            this.btnConnectSensor.Name = "btnConnectSensor";
            this.btnConnectSensor.Size = new System.Drawing.Size(171, 23);
            this.btnConnectSensor.TabIndex = 30;
            this.btnConnectSensor.Text = "设备连接";
            this.btnConnectSensor.UseVisualStyleBackColor = true;
            this.btnConnectSensor.Click += new System.EventHandler(this.btnConnectSensor_Click);
            // 
            // lblMsg
            // 
            this.lblMsg.ForeColor = System.Drawing.Color.Red;
            this.lblMsg.Location = new System.Drawing.Point(-3, 387);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(630, 27);
            this.lblMsg.TabIndex = 32;
            this.lblMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // frm_FingerRegister
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(630, 416);
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.btnConnectSensor);
            this.Controls.Add(this.lblNotes);
            this.Controls.Add(this.txtNotes);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.axZKFPEngX1);
            this.Controls.Add(this.txtUserNo);
            this.Controls.Add(this.lblUserNo);
            this.Controls.Add(this.grpFinger);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frm_FingerRegister";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "指纹登记";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frm_FingerRegister_FormClosed);
            this.Load += new System.EventHandler(this.frm_FingerRegister_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axZKFPEngX1)).EndInit();
            this.grpFinger.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox grpFinger;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblUserNo;
        private System.Windows.Forms.TextBox txtUserNo;
        private AxZKFPEngXControl.AxZKFPEngX axZKFPEngX1;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.TextBox txtNotes;
        private System.Windows.Forms.Label lblNotes;
        private System.Windows.Forms.Button btnConnectSensor;
        private System.Windows.Forms.Label lblMsg;
    }
}
