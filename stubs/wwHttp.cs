// Stand-in for West Wind's wwHttp client class, outside code that no registry serves. Only the
// members DumpDelivery calls: a form POST (PostMode 2 = multipart/form-data) sent with
// HttpWebRequest through the given proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MiniDumpHandler
{
	public class wwHttp
	{
		/// <summary>1 = application/x-www-form-urlencoded, 2 = multipart/form-data</summary>
		public int PostMode = 1;
		/// <summary>True when the last request failed or was not answered with a success</summary>
		public bool Error = false;
		/// <summary>"host:port"; empty or DEFAULTPROXY = the system proxy</summary>
		public string ProxyAddress = "";
		public string ProxyUsername = "";
		public string ProxyPassword = "";

		private List<KeyValuePair<string, string>> _keys = new List<KeyValuePair<string, string>>();
		private List<KeyValuePair<string, string>> _files = new List<KeyValuePair<string, string>>();

		public void AddPostKey(string key, string value)
		{
			_keys.Add(new KeyValuePair<string, string>(key, value));
		}

		public void AddPostFile(string key, string file)
		{
			_files.Add(new KeyValuePair<string, string>(key, file));
		}

		/// <summary>
		/// POSTs the keys and files to url and returns the answer's body ("" when Error is set)
		/// </summary>
		public string GetUrl(string url)
		{
			Error = false;
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "POST";
				if ( ProxyAddress != "" && !ProxyAddress.StartsWith("DEFAULTPROXY") )
					request.Proxy = new WebProxy(ProxyAddress);
				if ( request.Proxy != null && !string.IsNullOrEmpty(ProxyUsername) )
					request.Proxy.Credentials = new NetworkCredential(ProxyUsername, ProxyPassword);

				byte[] body = PostMode == 2 ? BuildMultipart(request) : BuildUrlEncoded(request);
				request.ContentLength = body.Length;
				using ( Stream stream = request.GetRequestStream() )
					stream.Write(body, 0, body.Length);
				using ( HttpWebResponse response = (HttpWebResponse)request.GetResponse() )
				using ( StreamReader reader = new StreamReader(response.GetResponseStream()) )
				{
					Error = (int)response.StatusCode < 200 || (int)response.StatusCode > 299;
					return reader.ReadToEnd();
				}
			}
			catch ( Exception )
			{
				Error = true;
				return "";
			}
		}

		private byte[] BuildUrlEncoded(HttpWebRequest request)
		{
			request.ContentType = "application/x-www-form-urlencoded";
			List<string> pairs = new List<string>();
			foreach ( KeyValuePair<string, string> key in _keys )
				pairs.Add(Uri.EscapeDataString(key.Key) + "=" + Uri.EscapeDataString(key.Value));
			return Encoding.UTF8.GetBytes(string.Join("&", pairs));
		}

		private byte[] BuildMultipart(HttpWebRequest request)
		{
			string boundary = "----wwHttp" + Guid.NewGuid().ToString("N");
			request.ContentType = "multipart/form-data; boundary=" + boundary;
			MemoryStream body = new MemoryStream();
			foreach ( KeyValuePair<string, string> key in _keys )
			{
				Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key.Key + "\"\r\n\r\n");
				Write(body, key.Value + "\r\n");
			}
			foreach ( KeyValuePair<string, string> file in _files )
			{
				Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Key + "\"; filename=\"" + Path.GetFileName(file.Value) + "\"\r\n");
				Write(body, "Content-Type: application/octet-stream\r\n\r\n");
				byte[] data = File.ReadAllBytes(file.Value);
				body.Write(data, 0, data.Length);
				Write(body, "\r\n");
			}
			Write(body, "--" + boundary + "--\r\n");
			return body.ToArray();
		}

		private static void Write(Stream stream, string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			stream.Write(data, 0, data.Length);
		}
	}
}
