// SiteStub: a small stand-in for the photo site that SelnoVan signs in to and uploads to. It
// answers only the requests that src/Auth.cs and src/FormUpload.cs send, over HTTPS on 127.0.0.1,
// and keeps its users, albums and photos in plain files under a data folder. Its certificate,
// SiteStub.pfx beside the program, is made by the build (SiteStub.csproj) with SiteStub.crt, which
// the client trusts once that is added to Mono's store (cert-sync --user SiteStub.crt).
//
//     mono SiteStub.exe -port PORT -data DIR [-session-uploads N]
//
// DIR/users.txt holds lines "email<TAB>password", DIR/albums.txt lines "email<TAB>album id<TAB>album
// name"; photos are stored under DIR/EMAIL/ALBUMID/. With -session-uploads N a session expires
// after N uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using Mono.Security.Interface;

namespace SelnoVan.Stubs
{
	public class SiteStub
	{
		private string _Data;
		private int _SessionUploads;
		private HttpListener _Listener;
		// Session id to the user's email and the uploads made in that session.
		private Dictionary<string, KeyValuePair<string, int>> _Sessions = new Dictionary<string, KeyValuePair<string, int>>();

		public SiteStub(string data, int sessionUploads)
		{
			_Data = data;
			_SessionUploads = sessionUploads;
		}

		public static int Main(string[] args)
		{
			int port = 0, sessionUploads = 0;
			string data = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "-port") port = int.Parse(args[i + 1]);
				else if (args[i] == "-data") data = args[i + 1];
				else if (args[i] == "-session-uploads") sessionUploads = int.Parse(args[i + 1]);
			}
			if (port == 0 || data == null)
			{
				Console.Error.WriteLine("Usage: mono SiteStub.exe -port PORT -data DIR [-session-uploads N]");
				return 2;
			}

			new SiteStub(data, sessionUploads).Start(port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>The certificate made by the build, beside this program.</summary>
		public static X509Certificate2 Certificate()
		{
			return new X509Certificate2(Path.Combine(Path.GetDirectoryName(typeof(SiteStub).Assembly.Location), "SiteStub.pfx"), "");
		}

		/// <summary>Listens on 127.0.0.1:port and answers requests on a background thread.</summary>
		public void Start(int port)
		{
			_Listener = MonoTlsProviderFactory.CreateHttpListener(Certificate());
			_Listener.Prefixes.Add("https://127.0.0.1:" + port + "/");
			_Listener.Start();
			Console.WriteLine("Listening on 127.0.0.1:" + port + ", data in " + _Data);
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			_Listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = _Listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				int status;
				try
				{
					status = Answer(ctx.Request, ctx.Response);
				}
				catch (Exception)
				{
					status = 500;
				}
				Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " " + status);
				try
				{
					// A sign-in that answered 200 has already sent its status with its body.
					if (status != 200)
						ctx.Response.StatusCode = status;
					ctx.Response.Close();
				}
				catch (Exception)
				{
					// The client went away.
				}
			}
		}

		private int Answer(HttpListenerRequest req, HttpListenerResponse resp)
		{
			if (req.HttpMethod != "POST" || req.Url.AbsolutePath != "/_ajax2.xml")
				return 404;
			if (req.QueryString["cmd"] == "sul.auth")
				return SignIn(req, resp);
			if (req.QueryString["cmd"] == "upload")
				return Upload(req);
			return 404;
		}

		private int SignIn(HttpListenerRequest req, HttpListenerResponse resp)
		{
			string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
			var form = HttpUtility.ParseQueryString(body);
			string email = form["id"];
			bool known = Lines("users.txt").Any(l => l.Length == 2 && Same(l[0], email) && l[1] == form["k"]);
			if (!known)
				return 403;

			string sessionId = Guid.NewGuid().ToString("N");
			lock (_Sessions)
				_Sessions[sessionId] = new KeyValuePair<string, int>(email, 0);
			resp.Headers.Add("Set-Cookie", "ASP.NET_SessionId=" + sessionId + "; path=/; HttpOnly");

			StringBuilder albums = new StringBuilder();
			foreach (string[] a in Albums(email))
				albums.Append(a[1] + "\t" + a[2] + "\t" + Photos(email, a[1]).Length + "\n");
			byte[] bytes = Encoding.UTF8.GetBytes(albums.ToString());
			resp.StatusCode = 200;
			resp.ContentLength64 = bytes.Length;
			resp.OutputStream.Write(bytes, 0, bytes.Length);
			return 200;
		}

		private int Upload(HttpListenerRequest req)
		{
			Cookie cookie = req.Cookies["ASP.NET_SessionId"];
			KeyValuePair<string, int> session;
			lock (_Sessions)
				if (cookie == null || !_Sessions.TryGetValue(cookie.Value, out session))
					return 403;
			string email = session.Key;
			string album = req.QueryString["p"];
			if (!Albums(email).Any(a => a[1] == album))
				return 404;

			string title = null, fileName = null;
			byte[] photo = null;
			try
			{
				MemoryStream body = new MemoryStream();
				req.InputStream.CopyTo(body);
				ByteArrayContent content = new ByteArrayContent(body.ToArray());
				content.Headers.ContentType = MediaTypeHeaderValue.Parse(req.ContentType);
				foreach (HttpContent part in content.ReadAsMultipartAsync().Result)
				{
					ContentDispositionHeaderValue cd = part.Headers.ContentDisposition;
					if (cd.Name.Trim('"') == "Title")
						title = part.ReadAsStringAsync().Result;
					else if (cd.Name.Trim('"') == "Image" && cd.FileName != null)
					{
						fileName = cd.FileName.Trim('"');
						photo = part.ReadAsByteArrayAsync().Result;
					}
				}
			}
			catch (Exception)
			{
				// Not a multipart form: answered below.
			}
			if (string.IsNullOrWhiteSpace(title) || photo == null)
				return 400;

			string dir = AlbumDir(email, album);
			Directory.CreateDirectory(dir);
			string name = Path.GetFileName(title), ext = Path.GetExtension(fileName);
			string path = Path.Combine(dir, name + ext);
			for (int n = 2; File.Exists(path); n++)
				path = Path.Combine(dir, name + "-" + n + ext);
			File.WriteAllBytes(path, photo);

			lock (_Sessions)
			{
				if (_SessionUploads > 0 && session.Value + 1 >= _SessionUploads)
					_Sessions.Remove(cookie.Value);
				else
					_Sessions[cookie.Value] = new KeyValuePair<string, int>(email, session.Value + 1);
			}
			return 200;
		}

		private static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		private IEnumerable<string[]> Albums(string email)
		{
			return Lines("albums.txt").Where(l => l.Length == 3 && Same(l[0], email));
		}

		private string AlbumDir(string email, string album)
		{
			return Path.Combine(Path.Combine(_Data, email), album);
		}

		private string[] Photos(string email, string album)
		{
			string dir = AlbumDir(email, album);
			return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
		}

		private string[][] Lines(string file)
		{
			return File.ReadAllLines(Path.Combine(_Data, file)).Select(l => l.Split('\t')).ToArray();
		}
	}
}
