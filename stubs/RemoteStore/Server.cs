// A stand-in of the remote store server: it keeps in memory what a PUT sends, and GET answers it or 404.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteStore
{
	public static class Server
	{
		private static void Main(string[] args)
		{
			Start(args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		public static HttpListener Start(string url)
		{
			var items = new Dictionary<string, byte[]>();
			var listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			Task.Factory.StartNew(() =>
			{
				while(listener.IsListening)
				{
					var context = listener.GetContext();
					var path = context.Request.Url.AbsolutePath;
					if(context.Request.HttpMethod == "PUT")
					{
						var body = new MemoryStream();
						context.Request.InputStream.CopyTo(body);
						items[path] = body.ToArray();
					}
					else if(items.ContainsKey(path))
						context.Response.OutputStream.Write(items[path]);
					else
						context.Response.StatusCode = 404;
					context.Response.Close();
				}
			}, TaskCreationOptions.LongRunning);
			return listener;
		}
	}
}
