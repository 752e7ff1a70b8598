using System;
using System.Collections;
using System.Windows.Forms;

namespace SelnoVan
{
	/// <summary>
	/// Signs in to the site, picks the album and opens the upload dialog for the files given.
	/// </summary>
	public class Program
	{
		private const string Usage = "Usage: SelnoVan.exe [-site HOST[:PORT]] [-user EMAIL] [-password PASSWORD] [-save] [-album ALBUM] [-rotate 0|90|180|270] FILE...";

		[STAThread]
		public static int Main(string[] args)
		{
			string site = UploaderPref.GetEntry("Site");
			string user = UploaderPref.GetEntry("User");
			string password = null;
			string album = null;
			bool save = false;
			int rotate = 0;
			ArrayList images = new ArrayList();

			for (int i = 0; i < args.Length; i++)
			{
				// Every option but -save takes the argument after it.
				string val = (i + 1 < args.Length) ? args[i + 1] : null;
				switch (args[i])
				{
					case "-site": site = val; i++; break;
					case "-user": user = val; i++; break;
					case "-password": password = val; i++; break;
					case "-album": album = val; i++; break;
					case "-rotate": rotate = NUtils.ParseInt(val); i++; break;
					case "-save": save = true; break;
					default:
						{
							// A rotation applies to the files that follow it.
							ImageUpload image = new ImageUpload(args[i]);
							image._Rotate = rotate;
							images.Add(image);
							break;
						}
				}
			}

			// A password from the stored sign-in stays stored.
			if (password == null)
			{
				password = Auth.GetStoredPassword(user);
				save |= (password != null);
			}

			if (!StringUtils.HasValue(site) || !StringUtils.HasValue(user) || password == null || images.Count == 0)
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}

			Auth auth = new Auth(site, user, password, null, null);
			if (!auth.ExecuteAndWait())
			{
				Console.Error.WriteLine("Failed to sign in to site.");
				return 1;
			}
			auth.PersistAuth(save);

			// Albums are Triplets of id, name and the number of photos collected.
			foreach (Triplet a in auth.Albums)
			{
				if (StringUtils.Compare((string)a.First, album) || StringUtils.Compare((string)a.Second, album))
				{
					FormUpload form = new FormUpload(auth, images, (string)a.First);
					// Made before the dialog shows: under Mono, Load (which starts the upload) comes
					// before a new handle knows its thread, and the upload's progress calls would
					// then run on the upload's own thread instead of this one.
					IntPtr handle = form.Handle;
					return (form.ShowDialog() == DialogResult.OK) ? 0 : 1;
				}
			}

			foreach (Triplet a in auth.Albums)
				Console.WriteLine(a.First + "\t" + a.Second);
			return 1;
		}
	}
}
