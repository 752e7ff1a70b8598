/*
 * Checks that UploaderPref writes entries to its preferences file and reads them back by its bool
 * and int rules. It also checks how TripletFile escapes fields on save and how it finds, replaces
 * and removes entries by name.
 */
using System;
using System.Collections;
using System.IO;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class PrefTests
	{
		[Test]
		public void EntriesSurviveAReloadOfTheFile()
		{
			UploaderPref.SetEntry("PrefString", "a\tb");
			UploaderPref.SetEntry("PrefBool", true);
			UploaderPref.SetEntry("PrefInt", -42);

			TripletFile file = new TripletFile();
			// The preferences file sits under the local application data folder, in
			// SelnoVan\SelnoVanPref.tfl.
			file.Load(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SelnoVan\SelnoVanPref.tfl");
			Assert.AreEqual("a\tb", file.GetSecond("PrefString"));
			// A bool is written as "1".
			Assert.AreEqual("1", file.GetSecond("PrefBool"));
			Assert.AreEqual("-42", file.GetSecond("PrefInt"));
		}

		[Test]
		public void GetEntryBoolTakesOnlyYesYOneAndTrue()
		{
			// Surrounding spaces and case are ignored, while "on" and "2" below do not count as
			// true.
			foreach (string yes in new string[] { "YES", "y", "1", " True " })
			{
				UploaderPref.SetEntry("PrefFlag", yes);
				Assert.IsTrue(UploaderPref.GetEntryBool("PrefFlag"), yes);
			}
			foreach (string no in new string[] { "no", "on", "2", "" })
			{
				UploaderPref.SetEntry("PrefFlag", no);
				Assert.IsFalse(UploaderPref.GetEntryBool("PrefFlag"), no);
			}
			Assert.IsFalse(UploaderPref.GetEntryBool("PrefMissing"));
		}

		[Test]
		public void GetEntryIntDefaultsOnlyForAMissingKey()
		{
			Assert.AreEqual(7, UploaderPref.GetEntryInt("PrefMissing", 7));
			UploaderPref.SetEntry("PrefCount", "x");
			// A value that is there but is not a number gives 0, not the default.
			Assert.AreEqual(0, UploaderPref.GetEntryInt("PrefCount", 7));
			UploaderPref.SetEntry("PrefCount", 12);
			Assert.AreEqual(12, UploaderPref.GetEntryInt("PrefCount", 7));
		}

		[Test]
		public void TripletFileKeepsEscapedFields()
		{
			string path = Path.Combine(Site.TempDir(), "t.tfl");
			TripletFile file = new TripletFile();
			// A tab, a line break and a trailing backslash must each survive the save and the
			// load.
			file.Add("tab\there", "new\r\nline", @"back\slash\");
			file.Add("empty", null, "");
			file.Save(path);

			TripletFile loaded = new TripletFile();
			loaded.Load(path);
			Assert.AreEqual(2, loaded.Count);
			Assert.AreEqual(new Triplet("tab\there", "new\r\nline", @"back\slash\"), loaded.Get(0));
			// A null field comes back as an empty string.
			Assert.AreEqual(new Triplet("empty", "", ""), loaded.Get(1));
		}

		[Test]
		public void TripletFileFindsReplacesAndRemoves()
		{
			TripletFile file = new TripletFile();
			file.Add("a", "1", null);
			file.Add("b", "2", null);
			file.Add("a", "3", null);
			file.Add("a", "4", null);

			// B matches b regardless of case and replaces it, so the result is true and the count
			// stays 4; c is new and appended, so the result is false and the count becomes 5.
			Assert.IsTrue(file.AddUnique(new Triplet("B", "5", null)));
			Assert.IsFalse(file.AddUnique(new Triplet("c", "6", null)));
			Assert.AreEqual(new Triplet("B", "5", null), file.FindTriplet("b"));
			Assert.AreEqual(5, file.Count);

			ArrayList list = new ArrayList();
			file.Add(new Triplet("list", list, null));
			((ArrayList)file.FindTriplet("list").Second).Add("x");
			// What FindTriplet returns is not the kept list: adding to it leaves the next lookup's
			// list empty.
			Assert.AreEqual(0, ((ArrayList)file.FindTriplet("list").Second).Count);

			Assert.AreEqual(1, file.Remove("a", false));
			// With false, only the first "a" was removed, so the next one, "3", now comes first.
			Assert.AreEqual("3", file.GetSecond("a"));
			// With true, every remaining "a" is removed, here two.
			Assert.AreEqual(2, file.Remove("a", true));
			Assert.AreEqual(-1, file.FindPos("a"));
		}
	}
}
