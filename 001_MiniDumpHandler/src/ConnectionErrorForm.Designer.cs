namespace MiniDumpHandler
{
	partial class ConnectionErrorForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox grpProxy;
		private System.Windows.Forms.Button butRetry;
		private System.Windows.Forms.Button butSendLater;
		private System.Windows.Forms.Button butDoNotSend;
		private System.Windows.Forms.CheckBox chkCredentials;
		private System.Windows.Forms.Panel pnlCredentials;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txtProxyPort;
		private System.Windows.Forms.Label lblProxyPort;
		private System.Windows.Forms.TextBox txtProxyAddress;
		private System.Windows.Forms.Label lblProxyAddress;
		private System.Windows.Forms.CheckBox chkUseProxy;
		private System.Windows.Forms.PictureBox pictureBox1;

		/// <summary>
		/// Dispose object and release resources
		/// </summary>
		/// <param name="disposing">False if being called from the destructor</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionErrorForm));
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.grpProxy = new System.Windows.Forms.GroupBox();
			this.chkUseProxy = new System.Windows.Forms.CheckBox();
			this.chkCredentials = new System.Windows.Forms.CheckBox();
			this.pnlCredentials = new System.Windows.Forms.Panel();
			this.label6 = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.txtProxyPort = new System.Windows.Forms.TextBox();
			this.lblProxyPort = new System.Windows.Forms.Label();
			this.txtProxyAddress = new System.Windows.Forms.TextBox();
			this.lblProxyAddress = new System.Windows.Forms.Label();
			this.butRetry = new System.Windows.Forms.Button();
			this.butSendLater = new System.Windows.Forms.Button();
			this.butDoNotSend = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panel1.SuspendLayout();
			this.grpProxy.SuspendLayout();
			this.pnlCredentials.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(463, 64);
			this.panel1.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(11, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(409, 37);
			this.label1.TabIndex = 2;
			this.label1.Text = "oblazo was unable to deliver the error logs to support! Are you connected to the internet?";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(24, 79);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(388, 39);
			this.label2.TabIndex = 4;
			this.label2.Text = "If you are behind a proxy server, please configure the details below and retry.\r\n\r\nIf you are still unsuccessful, please click \"Send Later\" and follow the instructions.";
			// 
			// grpProxy
			// 
			this.grpProxy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpProxy.Controls.Add(this.chkUseProxy);
			this.grpProxy.Controls.Add(this.chkCredentials);
			this.grpProxy.Controls.Add(this.pnlCredentials);
			this.grpProxy.Controls.Add(this.txtProxyPort);
			this.grpProxy.Controls.Add(this.lblProxyPort);
			this.grpProxy.Controls.Add(this.txtProxyAddress);
			this.grpProxy.Controls.Add(this.lblProxyAddress);
			this.grpProxy.Location = new System.Drawing.Point(15, 137);
			this.grpProxy.Name = "grpProxy";
			this.grpProxy.Size = new System.Drawing.Size(438, 161);
			this.grpProxy.TabIndex = 5;
			this.grpProxy.TabStop = false;
			// 
			// chkUseProxy
			// 
			this.chkUseProxy.AutoSize = true;
			this.chkUseProxy.Location = new System.Drawing.Point(21, 0);
			this.chkUseProxy.Name = "chkUseProxy";
			this.chkUseProxy.Size = new System.Drawing.Size(105, 17);
			this.chkUseProxy.TabIndex = 11;
			this.chkUseProxy.Text = "Use proxy server";
			this.chkUseProxy.UseVisualStyleBackColor = true;
			this.chkUseProxy.CheckedChanged += new System.EventHandler(this.chkUseProxy_CheckedChanged);
			// 
			// chkCredentials
			// 
			this.chkCredentials.AutoSize = true;
			this.chkCredentials.Location = new System.Drawing.Point(21, 72);
			this.chkCredentials.Name = "chkCredentials";
			this.chkCredentials.Size = new System.Drawing.Size(127, 17);
			this.chkCredentials.TabIndex = 10;
			this.chkCredentials.Text = "Use proxy credentials";
			this.chkCredentials.UseVisualStyleBackColor = true;
			this.chkCredentials.CheckedChanged += new System.EventHandler(this.chkCredentials_CheckedChanged);
			// 
			// pnlCredentials
			// 
			this.pnlCredentials.Controls.Add(this.label6);
			this.pnlCredentials.Controls.Add(this.txtPassword);
			this.pnlCredentials.Controls.Add(this.txtUserName);
			this.pnlCredentials.Controls.Add(this.label5);
			this.pnlCredentials.Enabled = false;
			this.pnlCredentials.Location = new System.Drawing.Point(12, 95);
			this.pnlCredentials.Name = "pnlCredentials";
			this.pnlCredentials.Size = new System.Drawing.Size(405, 46);
			this.pnlCredentials.TabIndex = 9;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(200, 13);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(56, 13);
			this.label6.TabIndex = 11;
			this.label6.Text = "Password:";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(259, 10);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(126, 20);
			this.txtPassword.TabIndex = 11;
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// txtUserName
			// 
			this.txtUserName.Location = new System.Drawing.Point(57, 10);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size(129, 20);
			this.txtUserName.TabIndex = 10;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 13);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 13);
			this.label5.TabIndex = 9;
			this.label5.Text = "User:";
			// 
			// txtProxyPort
			// 
			this.txtProxyPort.Location = new System.Drawing.Point(271, 35);
			this.txtProxyPort.Name = "txtProxyPort";
			this.txtProxyPort.Size = new System.Drawing.Size(53, 20);
			this.txtProxyPort.TabIndex = 8;
			// 
			// lblProxyPort
			// 
			this.lblProxyPort.AutoSize = true;
			this.lblProxyPort.Location = new System.Drawing.Point(212, 38);
			this.lblProxyPort.Name = "lblProxyPort";
			this.lblProxyPort.Size = new System.Drawing.Size(29, 13);
			this.lblProxyPort.TabIndex = 7;
			this.lblProxyPort.Text = "Port:";
			// 
			// txtProxyAddress
			// 
			this.txtProxyAddress.Location = new System.Drawing.Point(72, 35);
			this.txtProxyAddress.Name = "txtProxyAddress";
			this.txtProxyAddress.Size = new System.Drawing.Size(129, 20);
			this.txtProxyAddress.TabIndex = 6;
			// 
			// lblProxyAddress
			// 
			this.lblProxyAddress.AutoSize = true;
			this.lblProxyAddress.Location = new System.Drawing.Point(18, 38);
			this.lblProxyAddress.Name = "lblProxyAddress";
			this.lblProxyAddress.Size = new System.Drawing.Size(48, 13);
			this.lblProxyAddress.TabIndex = 5;
			this.lblProxyAddress.Text = "Address:";
			// 
			// butRetry
			// 
			this.butRetry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butRetry.Location = new System.Drawing.Point(218, 321);
			this.butRetry.Name = "butRetry";
			this.butRetry.Size = new System.Drawing.Size(75, 23);
			this.butRetry.TabIndex = 6;
			this.butRetry.Text = "Retry";
			this.butRetry.UseVisualStyleBackColor = true;
			this.butRetry.Click += new System.EventHandler(this.butRetry_Click);
			// 
			// butSendLater
			// 
			this.butSendLater.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butSendLater.Location = new System.Drawing.Point(298, 321);
			this.butSendLater.Name = "butSendLater";
			this.butSendLater.Size = new System.Drawing.Size(75, 23);
			this.butSendLater.TabIndex = 7;
			this.butSendLater.Text = "Send later";
			this.butSendLater.UseVisualStyleBackColor = true;
			this.butSendLater.Click += new System.EventHandler(this.butSendLater_Click);
			// 
			// butDoNotSend
			// 
			this.butDoNotSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butDoNotSend.Location = new System.Drawing.Point(378, 321);
			this.butDoNotSend.Name = "butDoNotSend";
			this.butDoNotSend.Size = new System.Drawing.Size(75, 23);
			this.butDoNotSend.TabIndex = 8;
			this.butDoNotSend.Text = "Do not send";
			this.butDoNotSend.UseVisualStyleBackColor = true;
			this.butDoNotSend.Click += new System.EventHandler(this.butDoNotSend_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::MiniDumpHandler.Properties.Resources.fourd;
			this.pictureBox1.Location = new System.Drawing.Point(418, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 38);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// ConnectionErrorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(463, 356);
			this.ControlBox = false;
			this.Controls.Add(this.butDoNotSend);
			this.Controls.Add(this.butSendLater);
			this.Controls.Add(this.butRetry);
			this.Controls.Add(this.grpProxy);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(471, 383);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(471, 383);
			this.Name = "ConnectionErrorForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Unable to Send Error Logs";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ConnectionErrorForm_Load);
			this.panel1.ResumeLayout(false);
			this.grpProxy.ResumeLayout(false);
			this.grpProxy.PerformLayout();
			this.pnlCredentials.ResumeLayout(false);
			this.pnlCredentials.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
