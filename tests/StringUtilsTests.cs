/*
 * Pins down the edge cases of StringUtils: C-style escaping round trips and trimming that turns
 * blank text into null. It also covers splitting and joining that skip blanks, null-aware
 * case-insensitive comparisons and three truncation styles.
 */
using System;
using System.Collections;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class StringUtilsTests
	{
		[Test]
		public void CStringEncodingRoundTrips()
		{
			string text = "tab\there\r\nnew line \\ back\\slash";
			string encoded = StringUtils.EncodeCString(text);
			// None of tab, CR or LF may remain in the encoded text.
			Assert.AreEqual(-1, encoded.IndexOfAny(new char[] { '\t', '\r', '\n' }));
			Assert.AreEqual(text, StringUtils.UnencodeCString(encoded));
			// A trailing lone backslash has nothing to escape and is kept as is.
			Assert.AreEqual("a\\", StringUtils.UnencodeCString("a\\"));
			Assert.AreEqual("\\", StringUtils.UnencodeCString("\\"));
		}

		[Test]
		public void TrimGivesNullForBlank()
		{
			Assert.IsNull(StringUtils.Trim(" \t "));
			Assert.IsNull(StringUtils.TrimLower(null));
			Assert.AreEqual("Ab", StringUtils.Trim(" Ab "));
			Assert.AreEqual("ab", StringUtils.TrimLower(" Ab "));
			// Empty input falls back to the second argument.
			Assert.AreEqual("x", StringUtils.Trim("", "x"));
		}

		[Test]
		public void SplitDropsBlanksAndJoinSkipsThem()
		{
			Assert.AreEqual(new string[] { "a", "b" }, StringUtils.Split(" a;; b ; ", ';').ToArray());
			Assert.AreEqual(0, StringUtils.Split(null, ';').Count);
			// Whitespace-only and null items are left out, along with their separators.
			Assert.AreEqual("a,b", StringUtils.Join(",", "a", " ", null, "b"));
			ArrayList list = new ArrayList(new object[] { "a", null, "", "b" });
			Assert.AreEqual("a;b", StringUtils.Join(";", list));
		}

		[Test]
		public void CompareStartsWithAndEndsWithIgnoreCase()
		{
			Assert.IsTrue(StringUtils.Compare(null, null));
			Assert.IsFalse(StringUtils.Compare(null, "a"));
			Assert.IsFalse(StringUtils.Compare("a", null));
			Assert.IsTrue(StringUtils.Compare("ABC", "abc"));
			Assert.IsTrue(StringUtils.StartsWith("Photo.JPG", "photo"));
			Assert.IsFalse(StringUtils.StartsWith("Ph", "photo"));
			// null never starts with anything, not even the empty string.
			Assert.IsFalse(StringUtils.StartsWith(null, ""));
			Assert.IsTrue(StringUtils.EndsWith("photo.JPG", ".jpg"));
			Assert.IsFalse(StringUtils.EndsWith("g", ".jpg"));
			Assert.IsFalse(StringUtils.EndsWith("a", null));
		}

		[Test]
		public void TruncationCutPoints()
		{
			// The input is trimmed first, and the limit of 10 includes the dots: 7 letters plus
			// "...".
			Assert.AreEqual("abcdefg...", StringUtils.Truncate(" abcdefghijkl ", 10));
			// A limit of 3 still gives eight characters, five letters plus the dots, so small
			// limits are raised.
			Assert.AreEqual("abcde...", StringUtils.Truncate("abcdefghijkl", 3));
			Assert.AreEqual("short", StringUtils.Truncate("short", 10));
			Assert.AreEqual("abc", StringUtils.TruncateCold("abcdef", 3));
			// TruncateCold adds no dots and keeps at least one character even at 0.
			Assert.AreEqual("a", StringUtils.TruncateCold("abcdef", 0));
			Assert.AreEqual("The qui...", StringUtils.TruncatePhrase("The quick brown fox jumps", 10));
			// Both results keep the limit minus three characters, then the dots: 7 at 10 and 9 at
			// 12.
			Assert.AreEqual("The quick...", StringUtils.TruncatePhrase("The quick brown fox jumps", 12));
		}
	}
}
