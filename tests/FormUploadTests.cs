/*
 * Drives FormUpload through its dialog against a local Site, or against a hand-made TLS server
 * that answers late. The tests check which photos land and how large images are shrunk. They also
 * cover what a bad file or an expired session does to the result, and that cancelling mid-upload
 * removes the temporary copy. Each dialog is shown with its handle made first and closes on its
 * own once uploading ends.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using SelnoVan.Stubs;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class FormUploadTests
	{
		private string _Dir;

		[SetUp]
		public void SetUp()
		{
			_Dir = Site.TempDir();
			// With this set, the dialog closes itself after a successful run, so ShowDialog
			// returns without anyone pressing a button.
			UploaderPref.SetEntry("CloseOnSuccess", true);
		}

		private ArrayList Images(params string[] files)
		{
			ArrayList images = new ArrayList();
			foreach (string file in files)
				images.Add(new ImageUpload(file));
			return images;
		}

		/// <summary>Shows the dialog as Program.Main does, its handle made first.</summary>
		private static DialogResult Show(FormUpload form)
		{
			IntPtr handle = form.Handle;
			return form.ShowDialog();
		}

		private Auth SignIn(Site site)
		{
			Auth auth = new Auth(site.Address, Site.User, "pw", null, null);
			Assert.IsTrue(auth.ExecuteAndWait());
			return auth;
		}

		[Test]
		public void EmbeddedArtLoads()
		{
			// The form is only built here, never shown, so the Auth need not reach any site.
			Assert.AreEqual(new Size(16, 16), new FormUpload(new Auth("site", Site.User, "pw", null, null), new ArrayList(), "a1").Icon.Size);
			// The resource property is static and non-public, hence the reflection.
			object image = typeof(FormUpload).Assembly.GetType("SelnoVan.Properties.Resources")
				.GetProperty("elrotix_fac_w_sm", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null);
			Assert.IsInstanceOf<Bitmap>(image);
		}

		[Test]
		public void UploadsUnderTheTitlesShrinkingLargeImages()
		{
			using (Site site = new Site(0))
			{
				ArrayList images = Images(Site.MakeImage(_Dir, "small.png", 30, 20), Site.MakeImage(_Dir, "large.png", 3300, 100));
				FormUpload form = new FormUpload(SignIn(site), images, "a2");

				Assert.AreEqual(DialogResult.OK, Show(form));
				// Listed as large before small although they were sent the other way round, so
				// this order is not the upload order.
				Assert.AreEqual(new string[] { "large.png", "small.png" }, site.Photos("a2"));
				using (Image photo = site.Photo("a2", "large.png"))
				{
					Assert.AreEqual(ImageFormat.Jpeg, photo.RawFormat);
					// The width of 3300 is cut to 2500, and 100 × 2500 / 3300 = 75.76 gives a
					// height of 75; the stored file keeps its .png name but holds a JPEG.
					Assert.AreEqual(new Size(2500, 75), photo.Size);
				}
				// The path of the upload copy is cleared once the file has gone up.
				Assert.IsNull(((ImageUpload)images[0])._UploadFile);
			}
		}

		[Test]
		public void FileThatIsNoImageEndsInCancelWhileTheOthersLand()
		{
			using (Site site = new Site(0))
			{
				string text = Path.Combine(_Dir, "notes.png");
				File.WriteAllText(text, "not an image");
				FormUpload form = new FormUpload(SignIn(site), Images(text, Site.MakeImage(_Dir, "b.png", 5, 5)), "a1");

				// The text file cannot be read as an image, so the run ends in Cancel, yet b.png
				// after it is still sent.
				Assert.AreEqual(DialogResult.Cancel, Show(form));
				Assert.AreEqual(new string[] { "b.png" }, site.Photos("a1"));
			}
		}

		[Test]
		public void SignsInAgainWhenTheSessionExpires()
		{
			using (Site site = new Site(1))
			{
				FormUpload form = new FormUpload(SignIn(site), Images(Site.MakeImage(_Dir, "1.png", 5, 5),
					Site.MakeImage(_Dir, "2.png", 5, 5), Site.MakeImage(_Dir, "3.png", 5, 5)), "a1");

				// After the first upload the session is gone. The second file fails under the
				// expired session and is not stored, the third lands after a new sign-in, and that
				// one failure makes the run end in Cancel.
				Assert.AreEqual(DialogResult.Cancel, Show(form));
				Assert.AreEqual(new string[] { "1.png", "3.png" }, site.Photos("a1"));
			}
		}

		[Test, Timeout(60000)]
		public void CancelDuringASlowUploadClosesAndDeletesTheCopies()
		{
			// A site that takes the whole request and answers only two seconds later.
			TcpListener slow = new TcpListener(IPAddress.Loopback, 0);
			slow.Start();
			bool received = false;
			Thread site = new Thread(delegate()
			{
				using (SslStream client = new SslStream(new NetworkStream(slow.AcceptSocket(), true)))
				{
					client.AuthenticateAsServer(SiteStub.Certificate());
					string request = "";
					byte[] buffer = new byte[65536];
					// The multipart body ends with its closing boundary followed by "--\r\n", so
					// this loop stops once the whole upload request has arrived.
					while (!request.EndsWith("--\r\n"))
						request += Encoding.ASCII.GetString(buffer, 0, client.Read(buffer, 0, buffer.Length));
					received = true;
					// Holding the answer back keeps the upload waiting while Cancel is pressed.
					Thread.Sleep(2000);
					byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n");
					client.Write(answer, 0, answer.Length);
				}
			});
			site.Start();
			ArrayList images = Images(Site.MakeImage(_Dir, "c.png", 5, 5));
			FormUpload form = new FormUpload(new Auth("127.0.0.1:" + ((IPEndPoint)slow.LocalEndpoint).Port, Site.User, "pw", null, null), images, "a1");
			string copy = null;
			System.Windows.Forms.Timer press = new System.Windows.Forms.Timer(), confirm = new System.Windows.Forms.Timer();
			press.Interval = confirm.Interval = 100;
			// Both timers tick on the dialog's thread every 100 ms while the message loop of
			// ShowDialog runs.
			press.Tick += delegate
			{
				// The upload now waits for the answer.
				if (!received)
					return;
				press.Stop();
				// Read while the upload waits for its answer, before Cancel is pressed.
				copy = ((ImageUpload)images[0])._UploadFile;
				confirm.Start();
				((Button)form.CancelButton).PerformClick();
			};
			// Where closing asks "Are you sure you want to cancel?", the answer is Yes.
			confirm.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
					foreach (Control c in open.Controls)
						if (c is Button && c.Text.Replace("&", "") == "Yes")
						{
							confirm.Stop();
							((Button)c).PerformClick();
							return;
						}
			};
			press.Start();

			Assert.AreEqual(DialogResult.Cancel, Show(form));
			// A non-null path shows that a copy was made for the upload; the next line shows that
			// cancelling deleted it.
			Assert.IsNotNull(copy);
			Assert.IsFalse(File.Exists(copy));
			// Waits for the server thread, which answers two seconds late, before the listener is
			// stopped.
			site.Join();
			slow.Stop();
		}
	}
}
