// Stand-in for the game's news web site: a small web server on this machine that serves the files of
// News/ beside the program (the news page and the patch notes text) over HTTP at NewsServer.Address.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

public static class NewsServer {
	/// <summary>The site's address, on this machine.</summary>
	public static string Address { get; set; } = "http://127.0.0.1:27190/";

	static readonly string folder = Path.Combine(AppContext.BaseDirectory, "News");
	static HttpListener listener;
	static string served;

	/// <summary>
	/// Serves the site at Address unless this process or another already does; returns the address.
	/// </summary>
	public static string Serve() {
		if (served == Address) return Address;
		listener?.Close();
		listener = new HttpListener();
		listener.Prefixes.Add(Address);
		served = Address;
		try {
			listener.Start();
		} catch (HttpListenerException) {
			// Another process on this machine serves it.
			listener = null;
			return Address;
		}
		Task.Run(() => Run(listener));
		return Address;
	}

	static async Task Run(HttpListener http) {
		while (http.IsListening) {
			HttpListenerContext context;
			try {
				context = await http.GetContextAsync();
			} catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) {
				return;
			}
			string file = Path.Combine(folder, Path.GetFileName(context.Request.Url.AbsolutePath));
			HttpListenerResponse response = context.Response;
			if (File.Exists(file)) {
				byte[] body = File.ReadAllBytes(file);
				response.ContentType = file.EndsWith(".html") ? "text/html; charset=utf-8" : "text/plain; charset=utf-8";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
			} else {
				response.StatusCode = 404;
			}
			response.Close();
		}
	}
}
