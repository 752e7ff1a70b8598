/*
 * Checks the small utility types against fixed values. It covers Checksum hashes, NUtils number
 * helpers under a German culture, and IP parsing and formatting. It also covers ArrayUtils set
 * operations and paging, and Pair and Triplet ordering, colon-line parsing and tab-delimited round
 * trips.
 */
using System;
using System.Collections;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class UtilsTests
	{
		private static ArrayList List(params object[] items)
		{
			return new ArrayList(items);
		}

		[Test]
		public void ChecksumRules()
		{
			byte[] md5 = { 0x90, 0x01, 0x50, 0x98, 0x3c, 0xd2, 0x4f, 0xb0, 0xd6, 0x96, 0x3f, 0x7d, 0x28, 0xe1, 0x7f, 0x72 };
			Assert.AreEqual(md5, Checksum.ComputeMD5ToBytes("abc"));
			// ComputeMD5's value converts back to the same 16 bytes as ComputeMD5ToBytes.
			Assert.AreEqual(md5, Checksum.ComputeMD5("abc").ToByteArray());
			Assert.AreEqual(0, Checksum.GetStaticHashCode(""));
			// A long whose high and low 32-bit halves are equal hashes to 0.
			Assert.AreEqual(0, Checksum.GetStaticHashCode(0x0000000100000001L));
			Assert.AreEqual(Checksum.GetStaticHashCode("photo"), Checksum.GetStaticHashCode((object)"photo"));
			// The six bytes fall into a leading group of two (1, 2) and a group of four (3 to 6);
			// each group is packed low byte first and the groups are XORed together.
			Assert.AreEqual(1 ^ (2 << 8) ^ 3 ^ (4 << 8) ^ (5 << 16) ^ (6 << 24), Checksum.GetStaticHashCode(new byte[] { 1, 2, 3, 4, 5, 6 }));
		}

		// A culture whose decimal separator is ',' and whose group separator is '.'.
		[Test, SetCulture("de-DE")]
		public void NUtilsRules()
		{
			Assert.AreEqual(0, NUtils.Divide1024(0L));
			// Any nonzero size gives at least 1, though 100/1024 alone would round to 0.
			Assert.AreEqual(1, NUtils.Divide1024(100L));
			Assert.AreEqual(1, NUtils.Divide1024(1535L));
			// 1535/1024 is about 1.499 and gives 1, while 1536/1024 is exactly 1.5 and gives 2, so
			// halves round up.
			Assert.AreEqual(2, NUtils.Divide1024(1536L));
			// RoundInt rounds up to the next multiple of 5, and an exact multiple stays.
			Assert.AreEqual(15, NUtils.RoundInt(13, 5));
			Assert.AreEqual(15, NUtils.RoundInt(15, 5));
			Assert.AreEqual(10, NUtils.RoundSpecial(5));
			// RoundSpecial goes to a round figure away from zero: 5 gives 10, 123 gives 200 and
			// -45 gives -50.
			Assert.AreEqual(200, NUtils.RoundSpecial(123));
			Assert.AreEqual(-50, NUtils.RoundSpecial(-45));
			Assert.AreEqual(12, NUtils.ParseInt2("12px"));
			// A leading number followed by text parses, but "1-2" and digit-free text give 0.
			Assert.AreEqual(0, NUtils.ParseInt2("1-2"));
			Assert.AreEqual(0, NUtils.ParseInt2("px"));
			// The sign bit works as a flag too.
			Assert.IsTrue(NUtils.HasFlag(unchecked((int)0x80000001), unchecked((int)0x80000000)));
			Assert.IsFalse(NUtils.HasFlag(6, 1));
			// Under de-DE, '.' still parses as the decimal point, giving 3.5 and not 35.
			Assert.AreEqual(3.5, NUtils.ParseDouble2("3.5kg"));
		}

		[Test]
		public void IPRules()
		{
			IP ip = IP.Parse("192.168.1.20");
			// The first octet takes the high byte: 192 is C0, 168 is A8, 1 is 01 and 20 is 14.
			Assert.AreEqual(0xC0A80114u, ip.Address);
			Assert.AreEqual("192.168.1.20", ip.ToString());
			Assert.AreEqual(ip, IP.TryParse("192.168.1.20", IP.Empty));
			// TryParse returns the given fallback for an octet over 255 or for a non-number.
			Assert.AreEqual(IP.Empty, IP.TryParse("256.1.1.1", IP.Empty));
			Assert.AreEqual(IP.Empty, IP.TryParse("1.2.3.x", IP.Empty));
			Assert.IsFalse(IP.IsValidIP("1.2.3"));
			// Parse throws ArgumentException for the wrong number of parts.
			Assert.Throws<ArgumentException>(delegate { IP.Parse("1.2.3.4.5"); });
			IP none = null;
			Assert.IsTrue(ip != null);
			Assert.IsTrue(none == null);
			// The == operator accepts null on either side.
			Assert.IsFalse(none == ip);
		}

		[Test]
		public void ArrayUtilsRules()
		{
			// Intersect keeps duplicates from the first list, so both b's survive.
			Assert.AreEqual(List("b", "b"), ArrayUtils.Intersect(List("a", "b", "b"), List("b", "c")));
			// Union drops duplicates and keeps first-seen order.
			Assert.AreEqual(List("a", "b", "c"), ArrayUtils.Union(List("a", "b", "a"), List("c", "b")));
			// UnionString matches case-insensitively and keeps the first list's spelling.
			Assert.AreEqual(List("A", "c"), ArrayUtils.UnionString(List("A"), List("a", "c")));
			Assert.AreEqual(List("a"), ArrayUtils.Exclusion(List("a", "b"), List("b")));
			Assert.AreEqual(List("a"), ArrayUtils.ExclusionString(List("a", "b"), List("B")));
			Assert.IsTrue(ArrayUtils.CompareUnordered(List("a", "b", null), List(null, "b", "a")));
			// Counts matter: the same members with different multiplicities are not equal.
			Assert.IsFalse(ArrayUtils.CompareUnordered(List("a", "a", "b"), List("a", "b", "b")));
			// A null list compares equal to an empty one.
			Assert.IsTrue(ArrayUtils.CompareUnordered((ArrayList)null, List()));
			Assert.AreEqual(List(true, 1), ArrayUtils.DeepCopy(List(true, 1)));

			int page = 5, pages;
			// Ten items at four per page make 3 pages; the requested page 5 is clamped to the last
			// page, index 2, which shows 9 and 10.
			ArrayList shown = ArrayUtils.DoPagination(List(1, 2, 3, 4, 5, 6, 7, 8, 9, 10), 4, ref page, out pages);
			Assert.AreEqual(3, pages);
			Assert.AreEqual(2, page);
			Assert.AreEqual(List(9, 10), shown);
			Assert.IsTrue(shown.IsReadOnly);
		}

		[Test]
		public void PairAndTripletRules()
		{
			ArrayList pairs = List(new Pair("b", "a"), new Pair("a", "z"), new Pair("a", "c"), new Pair(null, "x"));
			pairs.Sort();
			// Pairs sort by first item, then second, with a null first item ahead of any string.
			Assert.AreEqual(List(new Pair(null, "x"), new Pair("a", "c"), new Pair("a", "z"), new Pair("b", "a")), pairs);

			Assert.AreEqual(new Pair("key", ""), Pair.FromColonLine(" key: "));
			Assert.AreEqual(new Pair("", "val"), Pair.FromColonLine(":val"));
			// The line splits at the first colon and both sides are trimmed; no colon gives a null
			// second item, and blank input gives two nulls.
			Assert.AreEqual(new Pair("a", "b:c"), Pair.FromColonLine("a : b:c"));
			Assert.AreEqual(new Pair("no colon", null), Pair.FromColonLine("no colon"));
			Assert.AreEqual(new Pair(null, null), Pair.FromColonLine("  "));
			Assert.IsFalse(new Pair("a", "b").Equals("a"));
			Assert.IsFalse(new Triplet("a", "b", "c").Equals("a"));

			ArrayList triplets = List(new Triplet("b", 1), new Triplet("a", 2), new Triplet(null, 3));
			// FirstComparer orders on the first item only, with null first.
			triplets.Sort(Triplet.FirstComparer);
			Assert.AreEqual(List(new Triplet(null, 3), new Triplet("a", 2), new Triplet("b", 1)), triplets);

			Triplet t = new Triplet("a\tb", "line\r\n", null);
			// Tabs and line breaks survive the round trip, but a null third item comes back as an
			// empty string.
			Assert.AreEqual(new Triplet("a\tb", "line\r\n", ""), Triplet.DeserializeTabDelimited(t.SerializeTabDelimited()));
			// "a\r\nb" reads as a, then an empty field, then b.
			Assert.AreEqual(new Triplet("a", "", "b"), Triplet.DeserializeTabDelimited("a\r\nb"));
		}
	}
}
