using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace SelnoVan
{
	/// <summary>
	/// Static helpers for the requests sent to the site: creating them, encoding form values,
	/// reading a Set-Cookie header and building a multipart/form-data body.
	/// </summary>
	public class HttpUtils
	{
		public static HttpWebRequest CreateWebRequest(string url)
		{
			return (HttpWebRequest)WebRequest.Create(url);
		}

		public static string UrlEncode(string value)
		{
			return HttpUtility.UrlEncode(value);
		}

		/// <summary>
		/// Takes the name and value from the first "name=value" of a Set-Cookie header value such
		/// as "ASP.NET_SessionId=abc; path=/; HttpOnly"; the attributes after it are not read.
		/// </summary>
		public static HttpCookie ParseSetCookie(string setCookie)
		{
			string pair = setCookie.Split(';')[0];
			int eqPos = pair.IndexOf('=');
			if (eqPos == -1)
				return new HttpCookie(pair.Trim());

			return new HttpCookie(pair.Substring(0, eqPos).Trim(), pair.Substring(eqPos + 1).Trim());
		}

		/// <summary>
		/// One form-data part per field, then one file part per Triplet(path of the file whose
		/// bytes are sent, file name given as the part's filename, form field name), then the
		/// closing boundary. A file that cannot be read throws.
		/// </summary>
		public static byte[] GetMultipartFormDataBody(NameValueCollection fields, ArrayList files, out string boundary)
		{
			boundary = "----------" + Guid.NewGuid().ToString("N");
			MemoryStream body = new MemoryStream();

			foreach (string name in fields)
			{
				WriteString(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" +
					fields[name] + "\r\n");
			}

			foreach (Triplet file in files)
			{
				WriteString(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Third +
					"\"; filename=\"" + Path.GetFileName((string)file.Second) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
				byte[] data = File.ReadAllBytes((string)file.First);
				body.Write(data, 0, data.Length);
				WriteString(body, "\r\n");
			}

			WriteString(body, "--" + boundary + "--\r\n");
			return body.ToArray();
		}

		private static void WriteString(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
