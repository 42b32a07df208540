using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using MiniDumpHandler.Properties;

namespace MiniDumpHandler
{
	/// <summary>
	/// Class to deliver dumps to oblazo Support
	/// </summary>
	class DumpDelivery
	{
		/// <summary>
		/// Web address to post the dump to
		/// </summary>
        static public string strWebAddress = "https://crashreports.example/web_mail/aspx/upload_email_5a.aspx";
		/// <summary>
		/// Email address to send the dump to
		/// </summary>
        static public string strEmailAddress = "minidumps@crashreports.example";
		/// <summary>
		/// Holds the address and client so that GetUrl can run as a ThreadStart, which takes no
		/// arguments.
		/// </summary>
		private class HttpWrapper
		{
			private wwHttp _objHTTP    = null;
			private string _strAddress = "";
			public HttpWrapper(string strAddress, wwHttp objHTTP)
			{
				_strAddress = strAddress;
				_objHTTP    = objHTTP;
			}
			public void Run()
			{
				_objHTTP.GetUrl(_strAddress);
			}
		}

		/// <summary>
		/// Close the form and exit
		/// </summary>
		public static void Shutdown(string strDumpFile, string strLogFile)
		{
			Application.Exit();
		}

		/// <summary>
		/// Save crash information to the desktop for sending later
		/// </summary>
		/// <param name="strDumpFile"></param>
		/// <param name="strLogFile"></param>
		public static void SendLater(string strDumpFile, string strLogFile)
		{
			//Find desktop folder
			string strFolder  = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			string strADumpPath = strFolder + "\\oblazo.dmp";
			string strADumpName = "";
			string strALogPath  = "";
			//Get dump file path
			int iCount = 0;
			// The log file takes the same counter as the dump, so the two stay paired. For
			// example, if oblazo.dmp and oblazo_1.dmp exist, iCount reaches 2 and the files become
			// oblazo_2.dmp and oblazo_error_2.txt.
			while ( File.Exists(strADumpPath) == true )
			{
				iCount++;
				strADumpPath = strFolder + "\\oblazo_" + iCount.ToString() + ".dmp";
			}
			File.Copy(strDumpFile, strADumpPath);
			strADumpName = Path.GetFileName(strADumpPath);
			//Get log file path
			if ( iCount == 0 )
				strADumpPath = strFolder + "\\oblazo_error.txt";
			else
				strADumpPath = strFolder + "\\oblazo_error_" + iCount.ToString() + ".txt";
			// strADumpPath now holds the log path; strALogPath keeps only the file name for the
			// message.
			strALogPath = Path.GetFileName(strADumpPath);
			// Only the dump name was checked for clashes, so the log copy may overwrite an
			// existing file.
			File.Copy(strLogFile, strADumpPath, true);

			//Inform user
			string strMessage = "The following files have been saved to your desktop:";
			strMessage += "\r\n" + strADumpName;
			strMessage += "\r\n" + strALogPath + "\r\n\r\n";
			strMessage += "Please email these to " + strEmailAddress + " for processing!";
			MessageBox.Show(strMessage, "oblazo Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Attempt to send the crash log
		/// </summary>
		/// <returns>False if there is a problem</returns>
		public static bool SendByEmail(Form objOwner, string strDumpFile, string strLogFile, string strVersion, string strVersionName)
		{
			return SendByEmail(objOwner, strDumpFile, strLogFile, strVersion, strVersionName, null);
		}

		/// <summary>
		/// Attempt to send the crash log
		/// </summary>
		/// <returns>False if there is a problem</returns>
		public static bool SendByEmail(Form objOwner, string strDumpFile, string strLogFile, string strVersion, string strVersionName, ProxyDetails objProxy)
		{
			//Show progress form centred over the owner
			SendingForm objSending = new SendingForm();
			objSending.Show(objOwner);
			// The form is centred using integer halves. For example, an owner at X=100 with width
			// 400 and a form of width 300 gives 100+200-150=150.
			int iX = objOwner.Location.X + objOwner.Width / 2;
			iX -= objSending.Width / 2;
			int iY = objOwner.Location.Y + objOwner.Height / 2;
			iY -= objSending.Height / 2;
			objSending.Location = new Point(iX, iY);

			//Build message
			string strSubject = "Minidump for " + strVersion;
			string strBody    = "A minidump was generated with the following details: " + Environment.NewLine;
			strBody += File.ReadAllText(strLogFile);
			strBody += Environment.NewLine + Environment.NewLine;

			//Build post
			wwHttp objHTTP = new wwHttp();
			objHTTP.PostMode = 2; //Multi-part
			objHTTP.AddPostKey("T1", strEmailAddress);
			objHTTP.AddPostKey("S1", strSubject);
			objHTTP.AddPostKey("M1", strBody);
			objHTTP.AddPostKey("__EVENTTARGET", "B1");
			objHTTP.AddPostFile("F1", strDumpFile);
			objHTTP.AddPostFile("F2", strLogFile);
			objHTTP.AddPostKey("N1", "oblazo.dmp");
			objHTTP.AddPostKey("N2", "oblazo_error.txt");

			//Check for saved proxy settings
			if ( objProxy == null )
			{
				RegistryKey objKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\oblazo");
				if ( objKey != null )
				{
					RegistryKey objSettings = objKey.OpenSubKey("ProxySettings");
					if ( objSettings != null )
					{
						string strAddress = objSettings.GetValue("Address").ToString();
						int    iPort      = int.Parse(objSettings.GetValue("Port").ToString());
						if ( strAddress.StartsWith("NOPROXY") == false )
							objProxy = new ProxyDetails(strAddress, iPort);
						objSettings.Close();
					}
					objKey.Close();
				}
			}

			//Apply proxy settings and save them for next time
			if ( objProxy != null )
			{
				// Any proxy other than NOPROXY is written back, including one just read from the
				// registry. Only the UsesCredentials flag is stored, never the user name or
				// password.
				if ( objProxy.Address.StartsWith("NOPROXY") == false )
				{
					RegistryKey objKey      = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\oblazo");
					RegistryKey objSettings = objKey.CreateSubKey("ProxySettings");
					objSettings.SetValue("Address", objProxy.Address);
					// Port is stored as an integer, and readers get it back with ToString and
					// int.Parse.
					objSettings.SetValue("Port", objProxy.Port);
					if ( objProxy.UseCredentials )
						objSettings.SetValue("UsesCredentials", "1");
					else
						objSettings.SetValue("UsesCredentials", "0");
					objSettings.Close();
					objKey.Close();
				}
				if ( objProxy.Address.StartsWith("NOPROXY") == false )
					objHTTP.ProxyAddress = objProxy.Address + ":" + objProxy.Port.ToString();
				if ( objProxy.UseCredentials )
				{
					objHTTP.ProxyUsername = objProxy.UserName;
					objHTTP.ProxyPassword = objProxy.Password;
				}
				else
				{
					objHTTP.ProxyUsername = "";
					objHTTP.ProxyPassword = "";
				}
			}

			//Send on a separate thread and keep the UI alive
			HttpWrapper objWrapper = new HttpWrapper(strWebAddress, objHTTP);
			Thread objThread = new Thread(new ThreadStart(objWrapper.Run));
			objThread.Start();
			// The request runs on a worker thread. This loop polls every 10 ms and pumps messages
			// so the sending form keeps painting. Because SendingForm is shown modeless, clicks on
			// the owner form are also processed during the wait.
			while ( objThread.IsAlive )
			{
				Thread.Sleep(10);
				Application.DoEvents();
			}
			objSending.Close();
			// Success is judged only by the client's Error flag once the worker has finished.
			return !objHTTP.Error;
		}

        //Test hack for show progress
        public static void ShowProgress()
        {
            Application.DoEvents();
            while (true) Application.DoEvents();
        }

		/// <summary>
		/// Read saved proxy details and credentials
		/// </summary>
		/// <returns></returns>
		public static ProxyDetails LoadProxyDetails()
		{
			//Check details
			RegistryKey objKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\oblazo");
			// Returns null when nothing is saved or the address starts with NOPROXY.
			if ( objKey == null )
				return null;
			RegistryKey objSettings = objKey.OpenSubKey("ProxySettings");
			objKey.Close();
			if ( objSettings == null )
				return null;
			string strAddress = objSettings.GetValue("Address").ToString();
			int    iPort      = int.Parse(objSettings.GetValue("Port").ToString());
			if ( strAddress.StartsWith("NOPROXY") == true )
			{
				objSettings.Close();
				return null;
			}
			//Check credentials flag
			ProxyDetails objProxy = new ProxyDetails(strAddress, iPort);
			object strUseCredentials = objSettings.GetValue("UsesCredentials");
			objSettings.Close();
			if ( strUseCredentials == null )
				return objProxy;
			// The credentials dialog appears only when the flag is exactly "1".
			if ( strUseCredentials.ToString() != "1" )
				return objProxy;
			//Show credentials dialog
			CredentialsForm objForm = new CredentialsForm(objProxy);
			// The dialog result is not checked; objProxy is returned however the dialog closes.
			objForm.ShowDialog();
			return objProxy;
		}
	}        
}
