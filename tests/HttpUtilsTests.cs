/*
 * Builds a multipart body with HttpUtils and parses it back with System.Net.Http, as SiteStub
 * does, field by field and byte by byte. It also checks that ParseSetCookie splits a cookie only
 * at its first '='.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class HttpUtilsTests
	{
		[Test]
		public void MultipartBodyParsesBackIntoFieldsAndFiles()
		{
			string file = Path.Combine(Site.TempDir(), "upload.tmp");
			// Holds CR, LF, a dash, zero and 255: bytes that could be mistaken for a part's line
			// breaks or boundary, or lost to text decoding.
			byte[] data = { 0, 1, 2, 13, 10, 45, 255 };
			File.WriteAllBytes(file, data);
			NameValueCollection fields = new NameValueCollection();
			fields["Title"] = "Beach, day 1";
			// A field value with its own line break must come back whole.
			fields["Note"] = "two\r\nlines";
			ArrayList files = new ArrayList();
			files.Add(new Triplet(file, "photo.jpg", "Image"));
			string boundary;

			byte[] body = HttpUtils.GetMultipartFormDataBody(fields, files, out boundary);

			ByteArrayContent content = new ByteArrayContent(body);
			content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
			List<HttpContent> parts = new List<HttpContent>(content.ReadAsMultipartAsync().Result);
			// Two fields, then one file, in the order they were added.
			Assert.AreEqual(3, parts.Count);
			// The header parser keeps the quotes around names and file names.
			Assert.AreEqual("\"Title\"", parts[0].Headers.ContentDisposition.Name);
			Assert.AreEqual("Beach, day 1", parts[0].ReadAsStringAsync().Result);
			Assert.AreEqual("two\r\nlines", parts[1].ReadAsStringAsync().Result);
			Assert.AreEqual("\"Image\"", parts[2].Headers.ContentDisposition.Name);
			Assert.AreEqual("\"photo.jpg\"", parts[2].Headers.ContentDisposition.FileName);
			Assert.AreEqual(data, parts[2].ReadAsByteArrayAsync().Result);
		}

		[Test]
		public void SetCookieGivesNameAndValueWithoutAttributes()
		{
			HttpCookie cookie = HttpUtils.ParseSetCookie("ASP.NET_SessionId=ab=c1; path=/; HttpOnly");
			Assert.AreEqual("ASP.NET_SessionId", cookie.Name);
			// The value itself holds '=', and it stays there because only the first '=' splits.
			Assert.AreEqual("ab=c1", cookie.Value);
		}
	}
}
