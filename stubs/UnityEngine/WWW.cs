// Stand-in for Unity's UnityEngine.WWW (engine not available here): HTTP over HttpClient through the default proxy (http_proxy).
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Task task;
		internal int status;
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
		public bool isDone { get { return task.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }

		public WWW(string url) : this(url, null) { }

		internal WWW(string url, byte[] post)
		{
			task = Run(new Uri(url), post);
		}

		async Task Run(Uri uri, byte[] post)
		{
			System.Net.IWebProxy proxy = HttpClient.DefaultProxy;
			// Unity's WWW connects directly, but this stub makes no request and sets an error when
			// no proxy applies.
			Uri via = proxy.IsBypassed(uri) ? null : proxy.GetProxy(uri);
			if (via == null)
			{
				error = "Failed to connect to " + uri.Host + " port " + uri.Port + ": no http_proxy set (only the proxy is ever contacted)";
				return;
			}
			try
			{
				using (var client = new HttpClient())
				{
					HttpResponseMessage r = post == null ? await client.GetAsync(uri) : await client.PostAsync(uri, new ByteArrayContent(post));
					bytes = await r.Content.ReadAsByteArrayAsync();
					status = (int)r.StatusCode;
					if (!r.IsSuccessStatusCode) error = status + " " + r.ReasonPhrase;
				}
			}
			catch (HttpRequestException e) when (e.InnerException is SocketException)
			{
				error = "Failed to connect to " + via.Host + " port " + via.Port + ": " + e.InnerException.Message;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		/// <summary>
		/// Empty in this stub, whereas Unity's Dispose aborts a request still in progress.
		/// </summary>
		public void Dispose() { }
	}
}
