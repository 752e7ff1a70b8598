/*
 * Runs Auth against a local Site and against a closed port. A sign-in must yield a session id, the
 * album list and one callback, while a failed one leaves SessionId null yet still calls back.
 * PersistAuth stores a password and clears it again.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class AuthTests
	{
		[Test]
		public void SignsInWithTheAlbumsAndCallsBack()
		{
			using (Site site = new Site(0))
			{
				// The site counts the files under Data/user/album, so the one image made here is
				// what gives album a2 its count of "1" below.
				string home = Path.Combine(Path.Combine(site.Data, Site.User), "a2");
				Directory.CreateDirectory(home);
				Site.MakeImage(home, "p.png", 2, 2);
				Auth called = null;
				Auth auth = new Auth(site.Address, Site.User, "pw", null, delegate(Auth a) { called = a; });

				Assert.IsTrue(auth.ExecuteAndWait());
				Assert.IsNotNull(auth.SessionId);
				Assert.AreSame(auth, called);
				ArrayList expected = new ArrayList();
				// Counts come back as text, hence "0" and "1" rather than numbers.
				expected.Add(new Triplet("a1", "Trips", "0"));
				expected.Add(new Triplet("a2", "Home", "1"));
				Assert.AreEqual(expected, auth.Albums);
			}
		}

		[Test]
		public void WrongPasswordGivesNoSession()
		{
			using (Site site = new Site(0))
			{
				Auth auth = new Auth(site.Address, Site.User, "wrong", null, null);
				Assert.IsFalse(auth.ExecuteAndWait());
				Assert.IsNull(auth.SessionId);
			}
		}

		[Test]
		public void UnreachableSiteEndsAtOnceAndCallsBack()
		{
			Auth called = null;
			// Nothing listens on this port, so the connection is refused rather than left to time
			// out, which the 10-second bound below checks.
			Auth auth = new Auth("127.0.0.1:" + Site.FreePort(), Site.User, "pw", null, delegate(Auth a) { called = a; });
			Stopwatch watch = Stopwatch.StartNew();

			Assert.IsFalse(auth.ExecuteAndWait());
			Assert.Less(watch.Elapsed.TotalSeconds, 10);
			Assert.AreSame(auth, called);
			Assert.IsNull(called.SessionId);
		}

		[Test]
		public void StoredPasswordComesBackOnlyForTheSameEmail()
		{
			new Auth("site", "Ann@Example.com", "p#w", null, null).PersistAuth(true);
			Assert.AreEqual("p#w", Auth.GetStoredPassword("ann@example.com"));
			Assert.IsNull(Auth.GetStoredPassword("bob@example.com"));
			// The stored entries alone do not give the password back.
			byte[] b = Convert.FromBase64String(UploaderPref.GetEntry("b")), k = Convert.FromBase64String(UploaderPref.GetEntry("k"));
			// Reverses k and XORs it into b byte by byte, up to the shorter of the two, then
			// checks that the plain password text is not in the result.
			Array.Reverse(k);
			for (int i = 0; i < b.Length && i < k.Length; i++)
				b[i] ^= k[i];
			StringAssert.DoesNotContain("p#w", Encoding.UTF8.GetString(b));

			// Saving with false for the same email clears what was stored.
			new Auth("site", "ann@example.com", "p#w", null, null).PersistAuth(false);
			Assert.IsNull(Auth.GetStoredPassword("ann@example.com"));
		}
	}
}
