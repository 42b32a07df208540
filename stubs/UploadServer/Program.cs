// Stand-in for the crash report upload server, which can't be had here. A small HTTP server on
// 127.0.0.1 that takes a multipart POST whether it comes as a proxy receives it (absolute URL in
// the request line, or an HTTPS tunnel: CONNECT, then TLS with the certificate that
// stubs/host-setup.sh makes for the server's host) or directly, saves each file part and text field
// into a folder, answers 200 and prints one line per request.
//   mono UploadServer.exe <port> <folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace UploadServer
{
	public static class Program
	{
		/// <summary>The server's certificate and key, made by stubs/host-setup.sh</summary>
		public const string Certificate = "/etc/ssl/private/crashreports.example.pfx";

		public static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Directory.CreateDirectory(args[1]);
			Console.WriteLine("Upload server on 127.0.0.1:" + args[0] + ", saving into " + args[1]);
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
					Console.WriteLine(Handle(client.GetStream(), args[1]));
			}
		}

		/// <summary>
		/// Reads one request from the stream, saves its parts into folder, answers 200 and returns
		/// the line that describes it.
		/// </summary>
		public static string Handle(Stream stream, string folder)
		{
			string requestLine = ReadLine(stream);
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
				headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
			if (requestLine.StartsWith("CONNECT "))
			{
				stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"), 0, 39);
				using (SslStream tunnel = new SslStream(stream))
				{
					tunnel.AuthenticateAsServer(new X509Certificate2(Certificate, ""));
					return requestLine + " -> " + Handle(tunnel, folder);
				}
			}
			if (headers.ContainsKey("Expect"))
				stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
			string length;
			byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
			for (int read = 0; read < body.Length; )
				read += stream.Read(body, read, body.Length - read);

			List<string> saved = new List<string>();
			string type;
			if (headers.TryGetValue("Content-Type", out type) && type.Contains("boundary="))
			{
				string boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9).Trim('"');
				string text = Encoding.GetEncoding(28591).GetString(body);
				foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
				{
					int split = part.IndexOf("\r\n\r\n");
					if (split < 0)
						continue;
					string partHeaders = part.Substring(0, split);
					string name = Value(partHeaders, "filename=\"") ?? Value(partHeaders, "name=\"") + ".txt";
					string content = part.Substring(split + 4, part.Length - split - 4 - 2);
					File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(name)), Encoding.GetEncoding(28591).GetBytes(content));
					saved.Add(name);
				}
			}
			byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
			stream.Write(answer, 0, answer.Length);
			return requestLine + " -> " + saved.Count + " parts saved: " + string.Join(", ", saved);
		}

		private static string Value(string headers, string start)
		{
			int at = headers.IndexOf(start);
			if (at < 0 || (start == "name=\"" && at > 0 && headers[at - 1] != ' ' && headers[at - 1] != ';'))
				return null;
			at += start.Length;
			return headers.Substring(at, headers.IndexOf('"', at) - at);
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			for (int c = stream.ReadByte(); c >= 0 && c != '\n'; c = stream.ReadByte())
				if (c != '\r')
					line.Append((char)c);
			return line.ToString();
		}
	}
}
