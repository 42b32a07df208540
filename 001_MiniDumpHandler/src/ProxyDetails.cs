namespace MiniDumpHandler
{
	/// <summary>
	/// Proxy server (and its credentials) used to reach the upload server
	/// </summary>
	public class ProxyDetails
	{
		public string Address        = "";
		public int    Port           = 0;
		public bool   UseCredentials = false;
		public string UserName       = "";
		public string Password       = "";

		/// <summary>
		/// A proxy server at the given address and port
		/// </summary>
		public ProxyDetails(string strAddress, int iPort)
		{
			Address = strAddress;
			Port    = iPort;
		}

		/// <summary>
		/// No proxy at all (NOPROXY) or the system's proxy (DEFAULTPROXY)
		/// </summary>
		public ProxyDetails(bool blnNoProxy)
		{
			Address = blnNoProxy ? "NOPROXY" : "DEFAULTPROXY";
		}

		public void SetCredentials(string strUserName, string strPassword)
		{
			UseCredentials = true;
			UserName       = strUserName;
			Password       = strPassword;
		}

		public void ClearCredentials()
		{
			UseCredentials = false;
			UserName       = "";
			Password       = "";
		}
	}
}
