/*
 * Lets the user retry delivering a crash dump and its log, save them for sending by hand, or quit.
 * On load it fills the proxy fields from a saved registry entry under the current user. Failing
 * that, it uses the system proxy for the upload address, then matches each control's enabled state
 * to the check boxes. Retry either builds a ProxyDetails from the fields, or deletes the saved
 * entry and passes ProxyDetails(true), then calls DumpDelivery.SendByEmail. The four values stored
 * by the constructor are passed unchanged to each DumpDelivery call.
 */
using System;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;
using MiniDumpHandler.Properties;

namespace MiniDumpHandler
{
	/// <summary>
	/// Form that informs the user that the dump cannot be sent and then help them to send it later
	/// </summary>
	public partial class ConnectionErrorForm : Form
	{
		string _strDumpFile  = "";
		string _strLogFile   = "";
		string _strVersion = "";
		string _strVersionName = "";
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strDumpFile"></param>
		/// <param name="strLogFile"></param>
		public ConnectionErrorForm(string strDumpFile, string strLogFile, string strVersion, string strVersionName)
		{
			InitializeComponent();
			_strDumpFile  = strDumpFile;
			_strLogFile   = strLogFile;
			_strVersion = strVersion;
			_strVersionName = strVersionName;
		}
		/// <summary>
		/// User clicked Retry
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void butRetry_Click(object sender, EventArgs e)
		{
			bool blnSuccess = false;
			//Check settings
			if ( chkUseProxy.Checked )
			{
				string strAddress = txtProxyAddress.Text;
				string strPort    = txtProxyPort.Text;
				int iPort = 0;
				// A port that is not a number, such as "80a", shows a warning and returns before
				// any send is attempted.
				if ( int.TryParse(strPort, out iPort) == false )
				{
					MessageBox.Show("Port must be a number!", "Proxy Setup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				ProxyDetails objProxy = new ProxyDetails(strAddress, iPort);
				// The user and password boxes are read only when the credentials box is checked.
				if ( chkCredentials.Checked )
					objProxy.SetCredentials(txtUserName.Text, txtPassword.Text);
				else
					objProxy.ClearCredentials();
				blnSuccess = DumpDelivery.SendByEmail(this, _strDumpFile, _strLogFile, _strVersion, _strVersionName, objProxy);
			}
			else
			{
				//Check registry for proxy settings
				RegistryKey objKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\oblazo\ProxySettings");
				if ( objKey != null )
				{
					objKey.Close();
					Registry.CurrentUser.DeleteSubKey(@"SOFTWARE\oblazo\ProxySettings");
				}
				blnSuccess = DumpDelivery.SendByEmail(this, _strDumpFile, _strLogFile, _strVersion, _strVersionName, new ProxyDetails(true));
			}
			
			//Check for success
			if ( blnSuccess )
			{
				MessageBox.Show(this, "The crash data has been sent! Thank you!", "oblazo Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				DumpDelivery.Shutdown(_strDumpFile, _strLogFile);
			}
			else
			{
				MessageBox.Show(this, "Unable to send data! Please check your connection and try again!", "oblazo Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void chkCredentials_CheckedChanged(object sender, EventArgs e)
		{
			pnlCredentials.Enabled = chkCredentials.Checked;
		}
		private void chkUseProxy_CheckedChanged(object sender, EventArgs e)
		{
			lblProxyAddress.Enabled = chkUseProxy.Checked;
			lblProxyPort.Enabled    = chkUseProxy.Checked;
			chkCredentials.Enabled  = chkUseProxy.Checked;
			// The credentials panel needs both boxes checked, so unchecking the proxy also
			// disables it.
			pnlCredentials.Enabled  = (chkUseProxy.Checked && chkCredentials.Checked);
			txtProxyAddress.Enabled = chkUseProxy.Checked;
			txtProxyPort.Enabled    = chkUseProxy.Checked;
		}
		private void ConnectionErrorForm_Load(object sender, EventArgs e)
		{
			//Look for saved settings - try to this first to prevent ringing out with NOPROXY and then overwriting this
			RegistryKey objKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\oblazo");
			// Saved addresses starting with NOPROXY or DEFAULTPROXY leave the fields empty.
			// Setting chkUseProxy.Checked fires chkUseProxy_CheckedChanged.
			if ( objKey != null )
			{
				RegistryKey objSettings = objKey.OpenSubKey("ProxySettings");
				if ( objSettings != null )
				{
					string strAddress = objSettings.GetValue("Address").ToString();
					int    iPort      = int.Parse(objSettings.GetValue("Port").ToString());
					if ( strAddress.StartsWith("NOPROXY") == false && 
						strAddress.StartsWith("DEFAULTPROXY") == false )
					{
						txtProxyAddress.Text = strAddress;
						txtProxyPort.Text    = iPort.ToString();
						chkUseProxy.Checked  = true;
					}
					objSettings.Close();
				}
				objKey.Close();
			}

            // The system proxy is consulted only when the registry filled neither field, so a
            // saved proxy takes precedence.
            if (string.IsNullOrEmpty(txtProxyAddress.Text) && string.IsNullOrEmpty(txtProxyPort.Text))
            {
                HttpWebRequest objHTTP = WebRequest.Create(DumpDelivery.strWebAddress) as HttpWebRequest;
                IWebProxy     objProxy = objHTTP.Proxy;
                Uri objTarget = new Uri(DumpDelivery.strWebAddress);
                // If the proxy is bypassed for the upload address, the connection is direct and
                // the fields stay empty. Otherwise, a proxy URI with port 8080 fills its host and
                // "8080".
                if (objProxy != null && objProxy.IsBypassed(objTarget) == false)
                {
                    Uri objDetails = objProxy.GetProxy(objTarget);
                    txtProxyAddress.Text = objDetails.Host;
                    txtProxyPort.Text    = objDetails.Port.ToString();
                    chkUseProxy.Checked  = true;
                }
            }

			// These lines run after any automatic filling, so the enabled states match the final
			// check box values.
			chkUseProxy.Enabled     = true;
			lblProxyAddress.Enabled = chkUseProxy.Checked;
			lblProxyPort.Enabled    = chkUseProxy.Checked;
			chkCredentials.Enabled  = chkUseProxy.Checked;
			txtProxyAddress.Enabled = chkUseProxy.Checked;
			txtProxyPort.Enabled    = chkUseProxy.Checked;
			pnlCredentials.Enabled  = chkCredentials.Checked;
		}
		private void butSendLater_Click(object sender, EventArgs e)
		{
			// SendLater copies both files to the desktop under numbered names and reports them
			// before Shutdown exits.
			DumpDelivery.SendLater(_strDumpFile, _strLogFile);
			DumpDelivery.Shutdown(_strDumpFile, _strLogFile);
		}
		private void butDoNotSend_Click(object sender, EventArgs e)
		{
			DumpDelivery.Shutdown(_strDumpFile, _strLogFile);
		}
	}
}
