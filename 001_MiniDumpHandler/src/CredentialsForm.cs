using System;
using System.Windows.Forms;

namespace MiniDumpHandler
{
	/// <summary>
	/// Form that asks for the user name and password of the saved proxy
	/// </summary>
	public class CredentialsForm : Form
	{
		private ProxyDetails _objProxy;
		private Label lblUserName;
		private Label lblPassword;
		private TextBox txtUserName;
		private TextBox txtPassword;
		private Button butOK;
		private Button butCancel;

		private void InitializeComponent()
		{
			this.lblUserName = new Label();
			this.lblPassword = new Label();
			this.txtUserName = new TextBox();
			this.txtPassword = new TextBox();
			this.butOK = new Button();
			this.butCancel = new Button();
			this.SuspendLayout();
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(12, 15);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Size = new System.Drawing.Size(70, 13);
			this.lblUserName.Text = "User Name:";
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(12, 41);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(70, 13);
			this.lblPassword.Text = "Password:";
			this.txtUserName.Location = new System.Drawing.Point(88, 12);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size(180, 20);
			this.txtPassword.Location = new System.Drawing.Point(88, 38);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(180, 20);
			this.txtPassword.UseSystemPasswordChar = true;
			this.butOK.Location = new System.Drawing.Point(112, 70);
			this.butOK.Name = "butOK";
			this.butOK.Text = "OK";
			this.butOK.Click += new EventHandler(this.butOK_Click);
			this.butCancel.DialogResult = DialogResult.Cancel;
			this.butCancel.Location = new System.Drawing.Point(193, 70);
			this.butCancel.Name = "butCancel";
			this.butCancel.Text = "Cancel";
			this.AcceptButton = this.butOK;
			this.CancelButton = this.butCancel;
			this.ClientSize = new System.Drawing.Size(280, 105);
			this.Controls.AddRange(new Control[] { this.lblUserName, this.lblPassword, this.txtUserName, this.txtPassword, this.butOK, this.butCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Proxy Credentials";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="objProxy">Proxy that receives the credentials on OK</param>
		public CredentialsForm(ProxyDetails objProxy)
		{
			InitializeComponent();
			_objProxy = objProxy;
		}

		private void butOK_Click(object sender, EventArgs e)
		{
			// The credentials are stored on the ProxyDetails passed to the constructor, so the
			// caller sees them on that same instance after the dialog closes.
			_objProxy.SetCredentials(txtUserName.Text, txtPassword.Text);
			// Setting DialogResult closes the modal dialog. Cancel closes it through butCancel's
			// DialogResult and leaves the proxy unchanged.
			DialogResult = DialogResult.OK;
		}
	}
}
