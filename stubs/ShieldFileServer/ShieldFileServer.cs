// Stand-in for the shield file server, which can't be had: serves the .bin files of one folder
// over HTTP on 127.0.0.1, by the path of each request (404 when there is no such file). Set the
// shield client's URL prefixes to Prefix plus a subfolder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
	public class ShieldFileServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string root;

		/// <summary>For example "http://127.0.0.1:40123/".</summary>
		public string Prefix { get; }

		public ShieldFileServer(string folder)
		{
			root = Path.GetFullPath(folder);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Prefix = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Prefix);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string path = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
				if (path.EndsWith(".bin") && File.Exists(path))
				{
					byte[] data = File.ReadAllBytes(path);
					context.Response.ContentType = "application/octet-stream";
					context.Response.ContentLength64 = data.Length;
					context.Response.OutputStream.Write(data, 0, data.Length);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
