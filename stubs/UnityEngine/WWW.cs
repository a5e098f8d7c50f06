// Stand-in for the game engine's download class: fetches for real through HttpClient, following the
// standard http_proxy setting, and is done when the answer or the error is in.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : IDisposable {
		readonly Task<byte[]> fetch;

		public WWW (string url) {
			string proxy = Environment.GetEnvironmentVariable("http_proxy");
			HttpClientHandler handler = new HttpClientHandler { Proxy = string.IsNullOrEmpty(proxy) ? null : new WebProxy(proxy), UseProxy = !string.IsNullOrEmpty(proxy) };
			HttpClient client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
			fetch = client.GetByteArrayAsync(url);
			fetch.ContinueWith(t => client.Dispose());
		}

		public bool isDone { get { return fetch.IsCompleted; } }
		public string error { get { return isDone && !fetch.IsCompletedSuccessfully ? fetch.Exception.GetBaseException().Message : null; } }
		public byte[] bytes { get { return error == null && isDone ? fetch.Result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public void Dispose () { }
	}
}
