namespace PenFirmwareUpdate
{
    partial class FormFWUpdate
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を、破棄しない場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.lblProgress = new System.Windows.Forms.Label();
            this.lbsCurrentVer = new System.Windows.Forms.Label();
            this.lbcUpdateVer = new System.Windows.Forms.Label();
            this.lbCurrentVersion = new System.Windows.Forms.Label();
            this.lbUpdateVersion = new System.Windows.Forms.Label();
            this.lblMode = new System.Windows.Forms.Label();
            this.lbsNoticeStrings = new System.Windows.Forms.Label();
            this.pbUpdate = new System.Windows.Forms.ProgressBar();
            this.pcbArrow = new System.Windows.Forms.PictureBox();
            this.timerUsbConnection = new System.Windows.Forms.Timer(this.components);
            this.lbsNote = new System.Windows.Forms.Label();
            this.lblDeviceChangeCount = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pcbArrow)).BeginInit();
            this.SuspendLayout();
            // 
            // btnUpdate
            // 
            this.btnUpdate.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnUpdate.Location = new System.Drawing.Point(50, 173);
            this.btnUpdate.Margin = new System.Windows.Forms.Padding(6, 7, 6, 7);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(150, 45);
            this.btnUpdate.TabIndex = 1;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblProgress.Location = new System.Drawing.Point(82, 60);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(40, 27);
            this.lblProgress.TabIndex = 2;
            this.lblProgress.Text = "0%";
            // 
            // lbsCurrentVer
            // 
            this.lbsCurrentVer.AutoSize = true;
            this.lbsCurrentVer.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lbsCurrentVer.Location = new System.Drawing.Point(100, 25);
            this.lbsCurrentVer.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lbsCurrentVer.Name = "lbsCurrentVer";
            this.lbsCurrentVer.Size = new System.Drawing.Size(271, 24);
            this.lbsCurrentVer.TabIndex = 3;
            this.lbsCurrentVer.Text = "Current Firmware Version:";
            // 
            // lbcUpdateVer
            // 
            this.lbcUpdateVer.AutoSize = true;
            this.lbcUpdateVer.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lbcUpdateVer.Location = new System.Drawing.Point(100, 120);
            this.lbcUpdateVer.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lbcUpdateVer.Name = "lbcUpdateVer";
            this.lbcUpdateVer.Size = new System.Drawing.Size(265, 24);
            this.lbcUpdateVer.TabIndex = 4;
            this.lbcUpdateVer.Text = "Update Firmware Version:";
            // 
            // lbCurrentVersion
            // 
            this.lbCurrentVersion.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbCurrentVersion.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lbCurrentVersion.Location = new System.Drawing.Point(399, 22);
            this.lbCurrentVersion.Margin = new System.Windows.Forms.Padding(15, 17, 15, 17);
            this.lbCurrentVersion.Name = "lbCurrentVersion";
            this.lbCurrentVersion.Size = new System.Drawing.Size(100, 36);
            this.lbCurrentVersion.TabIndex = 5;
            this.lbCurrentVersion.Text = "x.x.x.x";
            // 
            // lbUpdateVersion
            // 
            this.lbUpdateVersion.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbUpdateVersion.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lbUpdateVersion.Location = new System.Drawing.Point(399, 116);
            this.lbUpdateVersion.Name = "lbUpdateVersion";
            this.lbUpdateVersion.Size = new System.Drawing.Size(100, 36);
            this.lbUpdateVersion.TabIndex = 6;
            this.lbUpdateVersion.Text = "x.x.x.x";
            // 
            // lblMode
            // 
            this.lblMode.AutoSize = true;
            this.lblMode.Location = new System.Drawing.Point(32, 60);
            this.lblMode.Name = "lblMode";
            this.lblMode.Size = new System.Drawing.Size(26, 27);
            this.lblMode.TabIndex = 7;
            this.lblMode.Text = "-";
            // 
            // lbsNoticeStrings
            // 
            this.lbsNoticeStrings.AutoSize = true;
            this.lbsNoticeStrings.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lbsNoticeStrings.Location = new System.Drawing.Point(30, 280);
            this.lbsNoticeStrings.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lbsNoticeStrings.Name = "lbsNoticeStrings";
            this.lbsNoticeStrings.Size = new System.Drawing.Size(552, 38);
            this.lbsNoticeStrings.TabIndex = 10;
            this.lbsNoticeStrings.Text = "DraneVik X.X.X\r\nCopyright (c) 2014 Lorvolin and its licensors. All" +
    " rights reserved.\r\n";
            // 
            // pbUpdate
            // 
            this.pbUpdate.Location = new System.Drawing.Point(240, 180);
            this.pbUpdate.Margin = new System.Windows.Forms.Padding(0);
            this.pbUpdate.Name = "pbUpdate";
            this.pbUpdate.Size = new System.Drawing.Size(360, 30);
            this.pbUpdate.TabIndex = 12;
            // 
            // pcbArrow
            // 
            this.pcbArrow.Location = new System.Drawing.Point(271, 60);
            this.pcbArrow.Name = "pcbArrow";
            this.pcbArrow.Size = new System.Drawing.Size(100, 50);
            this.pcbArrow.TabIndex = 13;
            this.pcbArrow.TabStop = false;
            // 
            // timerUsbConnection
            // 
            this.timerUsbConnection.Interval = 500;
            this.timerUsbConnection.Tick += new System.EventHandler(this.timerUsbConnection_Tick);
            // 
            // lbsNote
            // 
            this.lbsNote.AutoSize = true;
            this.lbsNote.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lbsNote.Location = new System.Drawing.Point(10, 250);
            this.lbsNote.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lbsNote.Name = "lbsNote";
            this.lbsNote.Size = new System.Drawing.Size(62, 24);
            this.lbsNote.TabIndex = 14;
            this.lbsNote.Text = "Note:";
            // 
            // lblDeviceChangeCount
            // 
            this.lblDeviceChangeCount.AutoSize = true;
            this.lblDeviceChangeCount.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblDeviceChangeCount.Location = new System.Drawing.Point(160, 60);
            this.lblDeviceChangeCount.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblDeviceChangeCount.Name = "lblDeviceChangeCount";
            this.lblDeviceChangeCount.Size = new System.Drawing.Size(26, 27);
            this.lblDeviceChangeCount.TabIndex = 15;
            this.lblDeviceChangeCount.Text = "0";
            // 
            // FormFWUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(634, 355);
            this.Controls.Add(this.lblDeviceChangeCount);
            this.Controls.Add(this.lbsNote);
            this.Controls.Add(this.pcbArrow);
            this.Controls.Add(this.pbUpdate);
            this.Controls.Add(this.lbsNoticeStrings);
            this.Controls.Add(this.lblMode);
            this.Controls.Add(this.lbUpdateVersion);
            this.Controls.Add(this.lbCurrentVersion);
            this.Controls.Add(this.lbcUpdateVer);
            this.Controls.Add(this.lbsCurrentVer);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.btnUpdate);
            this.Font = new System.Drawing.Font("MS UI Gothic", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(6, 7, 6, 7);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormFWUpdate";
            this.ShowIcon = false;
            this.Text = "Firmware updater for Lorvolin Touch Pen";
            ((System.ComponentModel.ISupportInitialize)(this.pcbArrow)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Label lbsCurrentVer;
        private System.Windows.Forms.Label lbcUpdateVer;
        private System.Windows.Forms.Label lbCurrentVersion;
        private System.Windows.Forms.Label lbUpdateVersion;
        private System.Windows.Forms.Label lblMode;
        private System.Windows.Forms.Label lbsNoticeStrings;
        private System.Windows.Forms.ProgressBar pbUpdate;
        public System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.PictureBox pcbArrow;
        private System.Windows.Forms.Timer timerUsbConnection;
        private System.Windows.Forms.Label lbsNote;
        public System.Windows.Forms.Label lblDeviceChangeCount;
    }
}
