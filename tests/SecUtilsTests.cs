/*
 * Checks SecUtils with fixed inputs: the symmetric encryption round trip, its random password
 * generator and its HMAC-SHA1 helper.
 */
using System;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class SecUtilsTests
	{
		[Test]
		public void EncryptedTextDecryptsOnlyWithItsKey()
		{
			// Fixed keys, so that the wrong one fails the same way every time.
			byte[] key = new byte[32], iv = new byte[16];
			for (int i = 0; i < key.Length; i++)
				key[i] = (byte)i;
			// The result is Base64 text, as the FromBase64String call below relies on.
			string secret = SecUtils.EncryptString64("Grüße, photos", key, iv);

			Assert.AreEqual("Grüße, photos", SecUtils.DecryptString64(secret, key, iv));
			byte[] other = (byte[])key.Clone();
			other[0] ^= 1;
			// Flipping a single key bit makes decryption return null rather than throw.
			Assert.IsNull(SecUtils.DecryptString64(secret, other, iv));
			// A 3-byte key also yields null.
			Assert.IsNull(SecUtils.DecryptString(Convert.FromBase64String(secret), new byte[3], iv));
			Assert.AreEqual(new byte[] { 1, 0, 2 }, SecUtils.DecryptBytes(SecUtils.EncryptBytes(new byte[] { 1, 0, 2 }, key, iv), key, iv));
		}

		[Test]
		public void StrongPasswordHasLetterDigitAndSymbol()
		{
			for (int i = 0; i < 20; i++)
			{
				string password = SecUtils.GetRandomPassword(i, true);
				// Length is clamped to 8..16: i = 3 gives 8, i = 12 gives 12, i = 19 gives 16.
				Assert.AreEqual(Math.Max(8, Math.Min(16, i)), password.Length);
				Assert.That(password, Is.StringMatching("[a-zA-Z]"));
				Assert.That(password, Is.StringMatching("[0-9]"));
				Assert.That(password, Is.StringMatching("[^a-zA-Z0-9]"));
			}
		}

		[Test]
		public void HMacSha1MatchesAKnownValue()
		{
			Assert.AreEqual("3nybhbi3iqa8ino29wqQcBydtNk=", SecUtils.ComputeHMacSha1String64(
				"The quick brown fox jumps over the lazy dog", System.Text.Encoding.ASCII.GetBytes("key")));
			// Texts differing only in one accented letter must hash differently, so those
			// characters reach the hash as distinct bytes.
			Assert.AreNotEqual(SecUtils.ComputeHMacSha1String64("café", new byte[1]), SecUtils.ComputeHMacSha1String64("cafè", new byte[1]));
		}
	}
}
