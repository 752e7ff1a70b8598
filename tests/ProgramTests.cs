/*
 * Runs the uploader's Main end to end against the Site test server on a loopback port. It drives
 * Main only through command-line arguments and checks the return code, the photos the server
 * stored and the console output. One test checks that -rotate affects the file named after it. The
 * other checks that a sign-in saved with -save lets a later run leave out site, user and password.
 */
using System;
using System.Drawing;
using System.IO;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class ProgramTests
	{
		[Test]
		public void UploadsTheFilesToTheAlbumRotatingThoseAfterRotate()
		{
			using (Site site = new Site(0))
			{
				string dir = Site.TempDir();
				string a = Site.MakeImage(dir, "a.png", 40, 20);
				string b = Site.MakeImage(dir, "b.png", 40, 20);
				UploaderPref.SetEntry("CloseOnSuccess", true);

				int rc = Program.Main(new string[] { "-site", site.Address, "-user", Site.User, "-password", "pw",
					"-album", "Trips", a, "-rotate", "90", b });

				Assert.AreEqual(0, rc);
				// Both files land in album a1, the id of Trips, under their own file names.
				Assert.AreEqual(new string[] { "a.png", "b.png" }, site.Photos("a1"));
				using (Image photo = site.Photo("a1", "a.png"))
					Assert.AreEqual(new Size(40, 20), photo.Size);
				using (Image photo = site.Photo("a1", "b.png"))
					Assert.AreEqual(new Size(20, 40), photo.Size);
			}
		}

		[Test]
		public void ListsTheAlbumsWhenNoneIsNamedAndSignsInAgainFromTheStoredSignIn()
		{
			using (Site site = new Site(0))
			{
				TextWriter stdout = Console.Out;
				StringWriter output = new StringWriter();
				// Console output is captured so the album listing can be read back; the finally
				// block restores stdout even if Main throws.
				Console.SetOut(output);
				int first, second;
				try
				{
					first = Program.Main(new string[] { "-site", site.Address, "-user", Site.User, "-password", "pw", "-save",
						"-album", "Nowhere", "x.jpg" });
					// No site, user or password here, so this run can only sign in with what -save
					// stored.
					second = Program.Main(new string[] { "-album", "Nowhere", "x.jpg" });
				}
				finally
				{
					Console.SetOut(stdout);
				}

				// Nowhere is not one of ann's albums, so both runs return 1 and print the album
				// list instead of uploading.
				Assert.AreEqual(1, first);
				Assert.AreEqual(1, second);
				// The site stand-in, in this process, logs its requests there too.
				string[] albums = Array.FindAll(output.ToString().Split('\n'), delegate(string line) { return line.Contains("\t"); });
				// Each album row is id, tab, title; the list appears twice, once per run, in the
				// order albums.txt gives.
				Assert.AreEqual(new string[] { "a1\tTrips", "a2\tHome", "a1\tTrips", "a2\tHome" }, albums);
			}
		}
	}
}
