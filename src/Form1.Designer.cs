namespace RaUsbUpdate
{
    partial class Form1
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
            this.components = new System.ComponentModel.Container();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.comboBoxPort = new System.Windows.Forms.ComboBox();
            this.buttonPortOpen = new System.Windows.Forms.Button();
            this.buttonPortScan = new System.Windows.Forms.Button();
            this.buttonOpenFile = new System.Windows.Forms.Button();
            this.progressBarUpdate = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.labelUpdate = new System.Windows.Forms.Label();
            this.buttonStartUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBoxPort
            // 
            this.comboBoxPort.FormattingEnabled = true;
            this.comboBoxPort.Location = new System.Drawing.Point(281, 12);
            this.comboBoxPort.Name = "comboBoxPort";
            this.comboBoxPort.Size = new System.Drawing.Size(121, 20);
            this.comboBoxPort.TabIndex = 0;
            // 
            // buttonPortOpen
            // 
            this.buttonPortOpen.Location = new System.Drawing.Point(281, 67);
            this.buttonPortOpen.Name = "buttonPortOpen";
            this.buttonPortOpen.Size = new System.Drawing.Size(121, 23);
            this.buttonPortOpen.TabIndex = 1;
            this.buttonPortOpen.Text = "打开串口";
            this.buttonPortOpen.UseVisualStyleBackColor = true;
            this.buttonPortOpen.Click += new System.EventHandler(this.buttonPortOpen_Click);
            // 
            // buttonPortScan
            // 
            this.buttonPortScan.Location = new System.Drawing.Point(281, 38);
            this.buttonPortScan.Name = "buttonPortScan";
            this.buttonPortScan.Size = new System.Drawing.Size(121, 23);
            this.buttonPortScan.TabIndex = 2;
            this.buttonPortScan.Text = "扫描串口";
            this.buttonPortScan.UseVisualStyleBackColor = true;
            this.buttonPortScan.Click += new System.EventHandler(this.buttonPortScan_Click);
            // 
            // buttonOpenFile
            // 
            this.buttonOpenFile.Location = new System.Drawing.Point(12, 67);
            this.buttonOpenFile.Name = "buttonOpenFile";
            this.buttonOpenFile.Size = new System.Drawing.Size(121, 23);
            this.buttonOpenFile.TabIndex = 3;
            this.buttonOpenFile.Text = "打开文件";
            this.buttonOpenFile.UseVisualStyleBackColor = true;
            this.buttonOpenFile.Click += new System.EventHandler(this.buttonOpenFile_Click);
            // 
            // progressBarUpdate
            // 
            this.progressBarUpdate.Location = new System.Drawing.Point(12, 35);
            this.progressBarUpdate.Name = "progressBarUpdate";
            this.progressBarUpdate.Size = new System.Drawing.Size(253, 23);
            this.progressBarUpdate.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 5;
            this.label1.Text = "更新状态：";
            // 
            // labelUpdate
            // 
            this.labelUpdate.AutoSize = true;
            this.labelUpdate.Location = new System.Drawing.Point(83, 12);
            this.labelUpdate.Name = "labelUpdate";
            this.labelUpdate.Size = new System.Drawing.Size(65, 12);
            this.labelUpdate.TabIndex = 6;
            this.labelUpdate.Text = "未打开文件";
            // 
            // buttonStartUpdate
            // 
            this.buttonStartUpdate.Enabled = false;
            this.buttonStartUpdate.Location = new System.Drawing.Point(150, 67);
            this.buttonStartUpdate.Name = "buttonStartUpdate";
            this.buttonStartUpdate.Size = new System.Drawing.Size(115, 23);
            this.buttonStartUpdate.TabIndex = 7;
            this.buttonStartUpdate.Text = "开始升级";
            this.buttonStartUpdate.UseVisualStyleBackColor = true;
            this.buttonStartUpdate.Click += new System.EventHandler(this.buttonStartUpdate_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(415, 100);
            this.Controls.Add(this.buttonStartUpdate);
            this.Controls.Add(this.labelUpdate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBarUpdate);
            this.Controls.Add(this.buttonOpenFile);
            this.Controls.Add(this.buttonPortScan);
            this.Controls.Add(this.buttonPortOpen);
            this.Controls.Add(this.comboBoxPort);
            this.MaximumSize = new System.Drawing.Size(431, 139);
            this.MinimumSize = new System.Drawing.Size(431, 139);
            this.Name = "Form1";
            this.Text = "瑞萨USB升级工具";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.ComboBox comboBoxPort;
        private System.Windows.Forms.Button buttonPortOpen;
        private System.Windows.Forms.Button buttonPortScan;
        private System.Windows.Forms.Button buttonOpenFile;
        private System.Windows.Forms.ProgressBar progressBarUpdate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelUpdate;
        private System.Windows.Forms.Button buttonStartUpdate;
    }
}
