// Stand-in for the ad server (an outside service, not rebuilt here): a small HTTP server on the
// loopback address, at an ephemeral port, meant to be named in http_proxy so that the scripts'
// requests to the ad host reach it in proxy form ("GET http://ads.example/... HTTP/1.1"). It answers
// each path and query with the body a run gave it (the ad config page, the promo icon page, the
// icon image), 404 for anything else, and records what was asked.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public sealed class AdServer : IDisposable {
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	readonly ConcurrentDictionary<string, byte[]> pages = new ConcurrentDictionary<string, byte[]>();

	/// <summary>The path and query of each request, in the order they came.</summary>
	public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

	/// <summary>The value for http_proxy.</summary>
	public string Url { get; }

	public AdServer () {
		listener.Start();
		Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		Task.Run(Accept);
	}

	/// <summary>Answers a path and query, such as "/iconad.aspx?app=NAME", with this body from now on.</summary>
	public void Serve (string pathAndQuery, byte[] body) { pages[pathAndQuery] = body; }
	public void Serve (string pathAndQuery, string body) { Serve(pathAndQuery, Encoding.UTF8.GetBytes(body)); }

	async Task Accept () {
		while (true) {
			TcpClient client;
			try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
			_ = Task.Run(() => Answer(client));
		}
	}

	void Answer (TcpClient client) {
		using (client)
		using (NetworkStream stream = client.GetStream()) {
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			string[] request = (reader.ReadLine() ?? "").Split(' ');
			while (!string.IsNullOrEmpty(reader.ReadLine())) { }
			if (request.Length < 2) return;
			Uri uri;
			string target = Uri.TryCreate(request[1], UriKind.Absolute, out uri) ? uri.PathAndQuery : request[1];
			Requests.Enqueue(target);
			byte[] body;
			bool found = pages.TryGetValue(target, out body);
			byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
				+ "\r\nContent-Length: " + (found ? body.Length : 0) + "\r\nConnection: close\r\n\r\n");
			stream.Write(head, 0, head.Length);
			if (found) stream.Write(body, 0, body.Length);
		}
	}

	/// <summary>Stops listening: from then on a request to it is refused, as when offline.</summary>
	public void Dispose () { listener.Stop(); }
}
