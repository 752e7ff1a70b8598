/*
 * Signs a user in by posting the email and password to the site's auth command. It keeps the
 * returned session cookie and an album list. Execute queues the post on the thread pool.
 * InternalExecute sends it, starts a 15-second timer and waits asynchronously for AuthCB, while
 * TimerCB aborts the request if the timer fires first. AuthCB and the failure path in
 * InternalExecute both finish by invoking the callback and setting the event that ExecuteAndWait
 * blocks on. PersistAuth and GetStoredPassword save and restore the credentials through
 * UploaderPref, masking the password with a random pad.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace SelnoVan
{
	public class Auth
	{
		private string _Site;
		private string _Email;
		private string _Password;
		private AuthCallback _ACB;

		private string _SessionId;
		/// <summary>
		/// Set by AuthCB to a read-only list of Triplet(id, name, collected) on a 200 reply, or to
		/// the empty array on any other status; null until a reply is handled.
		/// </summary>
		private ArrayList _Albums;

		/// <summary>
		/// The timer, the in-flight request and the wait event are reached from several threads:
		/// the caller, the thread-pool worker, the response callback and the timer callback.
		/// </summary>
		private Timer _Timer;
		private HttpWebRequest _Req;
		private AutoResetEvent _Event;

		public Auth(string site, string email, string password, string k, AuthCallback acb)
		{
			_Site = site;
			_Email = email;
			_Password = password;
			_ACB = acb;
		}

		public bool Execute()
		{
			// Cleared on the caller's thread too, so SessionId read right after Execute never
			// shows an earlier session.
			_SessionId = null;

			// Returns at once; the outcome comes later through the callback, SessionId and Albums.
			ThreadPool.QueueUserWorkItem( new WaitCallback(InternalExecute) );
			return true;
		}

		private void InternalExecute(object o)
		{
			_SessionId = null;

			string url = "https://" + _Site + "/_ajax2.xml?cmd=sul.auth&v2=1";
			
			Stream req = null;
			try
			{
				_Req = HttpUtils.CreateWebRequest( url );
				// Redirects are not followed, so a redirecting reply reaches AuthCB with its own
				// non-200 status.
				_Req.AllowAutoRedirect = false;
				_Req.Method = "POST";
				_Req.ContentType = "application/x-www-form-urlencoded";
				_Req.Headers["Pragma"] = "no-cache";

				StringBuilder reqBody = new StringBuilder();
				reqBody.AppendFormat("id={0}&k={1}", HttpUtils.UrlEncode(_Email), HttpUtils.UrlEncode(_Password));
				byte[] reqBytes = Encoding.UTF8.GetBytes(reqBody.ToString());
				// ContentLength is set from the encoded byte count before the request stream is
				// opened, and the body is then written in one piece.
				_Req.ContentLength = reqBytes.Length;
				req = _Req.GetRequestStream();
				req.Write(reqBytes, 0, reqBytes.Length);
				req.Close();
				// Nulled so the finally block does not close the stream a second time.
				req = null;

				lock (this)
				{
					if (_Timer != null) { _Timer.Dispose(); _Timer = null; }
					// One-shot timer: due in 15 seconds, and a period of -1 ms disables repeats.
					// It starts before BeginGetResponse so a reply that never arrives is cut off
					// by TimerCB, and any earlier timer is disposed first.
					_Timer = new Timer( new TimerCallback(TimerCB), this, TimeSpan.FromSeconds(15), TimeSpan.FromMilliseconds(-1) );
				}
				_Req.BeginGetResponse(new AsyncCallback(AuthCB), _Req);
				return;
			}
			catch (Exception e)
			{
				_Req = null;

				lock (this)
				{
					if (_Timer != null) { _Timer.Dispose(); _Timer = null; }
				}
				Debug.WriteLine(e.ToString());

				// The request was never sent, so sign-in ends here, as at the end of AuthCB.
				if (_ACB != null)
					_ACB(this);
				lock (this)
				{
					if (_Event != null)
						_Event.Set();
				}
			}
			finally
			{
				if (req != null)
					req.Close();
			}
		}

		public bool ExecuteAndWait()
		{
			// Created before Execute, so the event already exists when AuthCB or CancelRequest
			// tries to set it.
			_Event = new AutoResetEvent(false);
			if (!Execute())
				return false;
			// Waits at most 60 seconds, though the 15-second timer normally ends the wait sooner.
			// A timeout gets no separate result; success depends only on whether a session id was
			// found.
			_Event.WaitOne(TimeSpan.FromSeconds(60), true);
			// Under the same lock as every Set, so a late callback never sets a closed event.
			lock (this)
			{
				_Event.Close();
				_Event = null;
			}
			return (_SessionId != null);
		}

		public void PersistAuth(bool savePassword)
		{
			UploaderPref.SetEntry("User", _Email);
			UploaderPref.SetEntry("Site", _Site);
			
			if (savePassword)
			{
				byte[] data = Encoding.UTF8.GetBytes( _Email.ToLower() + "#" + _Password);
				// One random pad byte per data byte, XORed in below, so entry b holds no readable
				// text.
				byte[] pad = SecUtils.GetRandomBytes(data.Length);

				for (int i=0; i<data.Length; i++)
					data[i] = (byte)(data[i] ^ pad[i]);

				string dataStr = Convert.ToBase64String(data);
				// Matched by the second reversal after Unprotect in GetStoredPassword, so the two
				// steps must change together.
				Array.Reverse(pad);
				// The pad is kept protected for this user, so the stored entries alone do not give
				// the password back.
				string padStr = Convert.ToBase64String(ProtectedData.Protect(pad, null, DataProtectionScope.CurrentUser));

				UploaderPref.SetEntry("b", dataStr);
				UploaderPref.SetEntry("k", padStr);
			}
			else
			{
				// Only k is cleared; with k missing, GetStoredPassword returns null whatever b
				// still holds.
				UploaderPref.SetEntry("k", null);
			}
		}

		public static string GetStoredPassword(string email)
		{
			if (!StringUtils.HasValue(email)) return null;

			string k = UploaderPref.GetEntry("k");
			string b = UploaderPref.GetEntry("b");
			if (!StringUtils.HasValue(k) || !StringUtils.HasValue(b)) return null;

			try
			{
				byte[] data = Convert.FromBase64String(b);
				byte[] pad = ProtectedData.Unprotect(Convert.FromBase64String(k), null, DataProtectionScope.CurrentUser);
				// Different lengths mean the two entries did not come from the same save.
				if (data.Length != pad.Length) return null;
	
				Array.Reverse(pad);
				for (int i=0; i<data.Length; i++)
					data[i] = (byte)(data[i] ^ pad[i]);

				string str = Encoding.UTF8.GetString(data);
				if (!StringUtils.StartsWith(str, email + "#")) return null;
	
				return str.Substring(email.Length+1);
			}
			catch
			{
				// Bad base64, a pad that cannot be unprotected for this user, or any other failure
				// all give no stored password.
				return null;
			}
		}

		private void AuthCB( IAsyncResult iar )
		{
			// Cleared first, so any failure below leaves no session id.
			_SessionId = null;

			HttpWebResponse resp = null;
			try
			{
				resp = (HttpWebResponse)_Req.EndGetResponse(iar);
				_Req = null;

				if (resp.StatusCode == HttpStatusCode.OK)
				{
					WebHeaderCollection whc = resp.Headers;
					string[] setCookie = whc.GetValues("Set-Cookie");
					if (setCookie != null)
						foreach(string sc in setCookie)
						{
							HttpCookie hc = HttpUtils.ParseSetCookie(sc);
							// Only the ASP.NET_SessionId cookie counts; if it appears more than
							// once, the last value wins.
							if (StringUtils.Compare(hc.Name, "ASP.NET_SessionId"))
							{
								_SessionId = hc.Value;
							}
						}

					StreamReader respBody = new StreamReader(resp.GetResponseStream());
					_Albums = new ArrayList();
					// The body holds one album per line as three tab-separated fields. Blank lines
					// and lines with another field count are skipped.
					while (respBody.Peek() > -1)
					{
						string line = StringUtils.Trim(respBody.ReadLine());
						if (line == null)
							continue;

						string[] bits = line.Split('\t');
						if (bits.Length != 3)
							continue;
						string id = bits[0];
						string name = bits[1];
						string collected = bits[2];
						_Albums.Add(new Triplet(id, name, collected));
					}
					_Albums = ArrayUtils.ReadOnly(_Albums);
				}
				else
				{
					_Albums = ArrayUtils.EmptyArray;
				}
			}
			catch (WebException e)
			{
				resp = (HttpWebResponse)e.Response;
				Debug.WriteLine(e.ToString());
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			finally
			{
				_Req = null;

				lock (this)
				{
					if (_Timer != null)
					{
						_Timer.Dispose();
						_Timer = null;
						Debug.WriteLine("TimerFormAuth:Disposed 4");
					}
				}

				if (resp!=null)
					resp.Close();
			}

			// Runs after cleanup, whether or not sign-in succeeded; callers tell the two apart by
			// SessionId.
			if (_ACB != null)
			 	_ACB(this);

			lock (this)
			{
				if (_Event != null)
					_Event.Set();
			}
		}

		private void TimerCB( object state )
		{
			Debug.WriteLine("Timed-out: Terminating Request.");
			CancelRequest();
		}

		/// <summary>
		/// Also sets the event, so ExecuteAndWait returns as soon as the timeout fires instead of
		/// waiting for AuthCB.
		/// </summary>
		private void CancelRequest()
		{
			lock (this)
			{
				if (_Timer != null)
				{
					_Timer.Dispose();
					_Timer = null;
					Debug.WriteLine("TimerFormAuth:Disposed 3");
				}
				if (_Req != null)
				{
					_Req.Abort();
					_Req = null;
				}
				if (_Event != null)
				{
					_Event.Set();
				}
			}
		}

		public string Site { get { return _Site; } }
		public string Email { get { return _Email; } }
		public string Password { get { return _Password; } }
		public string SessionId { get { return _SessionId; } }
		public ArrayList Albums { get { return _Albums; } }
	}
}
