using System.Drawing;
using System.Windows.Forms;

namespace MiniDumpHandler
{
	/// <summary>
	/// Form that contains a progress bar to show the errors being sent
	/// </summary>
	public class SendingForm : Form
	{
		private System.ComponentModel.IContainer components;
		private ProgressBar objProgressBar;
		private Label label1;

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
			this.objProgressBar = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// objProgressBar
			// 
			this.objProgressBar.ForeColor = System.Drawing.Color.ForestGreen;
			this.objProgressBar.Location = new System.Drawing.Point(31, 38);
			this.objProgressBar.Minimum = 1;
			this.objProgressBar.Name = "objProgressBar";
			this.objProgressBar.Size = new System.Drawing.Size(229, 16);
			this.objProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.objProgressBar.TabIndex = 0;
			this.objProgressBar.Value = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(26, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(234, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Sending data to oblazo Support! Please be patient!";
			// 
			// SendingForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(292, 66);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.objProgressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SendingForm";
			this.ShowInTaskbar = false;
			this.Text = "Sending Error Logs";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public SendingForm()
		{
			// This runs after InitializeComponent and overrides the designer's Marquee style.
			// Marquee needs visual styles, so Continuous is used when the OS does not support
			// them.
			InitializeComponent();
			//Welcome to Vista!
			if (System.Windows.Forms.VisualStyles.VisualStyleInformation.IsSupportedByOS)
				objProgressBar.Style = ProgressBarStyle.Marquee;
			else
				objProgressBar.Style = ProgressBarStyle.Continuous;
		}
	}
}
