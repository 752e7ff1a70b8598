using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SelnoVan.Stubs;

namespace SelnoVan.Tests
{
	/// <summary>
	/// The site stand-in on a free loopback port, with a data folder of its own: ann@example.com
	/// (password "pw") has the albums a1 "Trips" and a2 "Home".
	/// </summary>
	public class Site : IDisposable
	{
		public const string User = "ann@example.com";
		public string Data;
		public string Address;
		private SiteStub _Stub;

		public Site(int sessionUploads)
		{
			Data = TempDir();
			File.WriteAllText(Path.Combine(Data, "users.txt"), User + "\tpw\nbob@example.com\tbob\n");
			File.WriteAllText(Path.Combine(Data, "albums.txt"), User + "\ta1\tTrips\n" + User + "\ta2\tHome\nbob@example.com\tb1\tBob\n");
			int port = FreePort();
			_Stub = new SiteStub(Data, sessionUploads);
			_Stub.Start(port);
			Address = "127.0.0.1:" + port;
		}

		/// <summary>The names of the photos stored in one of ann's albums, sorted.</summary>
		public string[] Photos(string album)
		{
			string dir = AlbumDir(album);
			if (!Directory.Exists(dir))
				return new string[0];
			string[] names = Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName);
			Array.Sort(names);
			return names;
		}

		public Image Photo(string album, string name)
		{
			return Image.FromFile(Path.Combine(AlbumDir(album), name));
		}

		private string AlbumDir(string album)
		{
			return Path.Combine(Path.Combine(Data, User), album);
		}

		public void Dispose()
		{
			_Stub.Stop();
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Writes a PNG of the given size into dir and returns its path.</summary>
		public static string MakeImage(string dir, string name, int width, int height)
		{
			string path = Path.Combine(dir, name);
			using (Bitmap bm = new Bitmap(width, height))
				bm.Save(path, ImageFormat.Png);
			return path;
		}
	}
}
