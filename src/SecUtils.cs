/*
 *  Simple (not secure) cryptography.
 */



using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace SelnoVan
{
    /// <summary>
    /// All members are static and share one RandomNumberGenerator, which every method here locks
    /// before drawing bytes so concurrent threads never use it at once; the encryption helpers
    /// create and clear their own RijndaelManaged on each call.
    /// </summary>
    public class SecUtils
    {

        /// <summary>
        /// Letters, digits and symbols are the three classes a strong password must each contain at
        /// least once.
        /// </summary>
        static private char[]  _PasswordLetters;
        static private char[]  _PasswordDigits;
        static private char[]  _PasswordSymbols;
        /// <summary>
        /// Pool for simple passwords: letters and digits without l, O, 0 and 1, which are easily
        /// mistaken for others.
        /// </summary>
        static private char[]  _PasswordSimple;

        static private RandomNumberGenerator _RNG;
        static private SHA1 _Sha1;



        /**
         *  Constructors. 
         */
        static SecUtils()
        {
            _PasswordLetters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray(); 
            _PasswordDigits  = "0123456789".ToCharArray();
            _PasswordSymbols = "~!@#$%^&*()-_=+[]{}\\|;:,.<>?/".ToCharArray();
            _PasswordSimple = "abcdefghijkmnopqrstuvwxyzABCDEFGHIJKLMNPQRSTUVWXYZ23456789".ToCharArray();

            _RNG = RandomNumberGenerator.Create();
            _Sha1 = SHA1.Create();
        }



        /*
         *  Random values.
         */
        static public uint GetRandomUInt()
        {
            byte[] buffer = new byte[4];
            lock (_RNG) { _RNG.GetBytes(buffer); }
            // Joins the four bytes low byte first into one 32-bit value; the casts to uint keep a
            // shifted top byte above 127 from counting as negative.
            return buffer[0] + (uint)(buffer[1] << 8) + (uint)(buffer[2] << 16) + (uint)(buffer[3] << 24);
        }

        static public int GetRandomInt()
        {
            uint n = GetRandomUInt();
            // The 32 random bits are read as signed and the sign bit is then dropped.
            return (int)(n & int.MaxValue);
        }

        /// <summary>
        /// Returns a value from min up to but not including max: with min 10 and max 15 the
        /// non-negative random value modulo 5 is 0 to 4, giving 10 to 14. The assert runs only in
        /// debug builds; in release, equal bounds divide by zero.
        /// </summary>
        static public int GetRandomInt(int min, int max)
        {
            Debug.Assert(min < max);
            uint n = GetRandomUInt();
            
            int val = (int)n;
            // Clearing the sign bit keeps the remainder below from being negative.
            if (val < 0) val &= int.MaxValue;

            val = min + (val % (max - min));
            return val;
        }

        static public Guid GetRandomGuid()
        {
            byte[] buffer = new byte[16];
            lock (_RNG) { _RNG.GetBytes(buffer); }
            // All 16 bytes are random, so the GUID's version and variant fields are random as
            // well.
            return new Guid(buffer);
        }

        static public byte GetRandomByte()
        {
            byte[] buffer = new byte[1];
            lock (_RNG) { _RNG.GetBytes(buffer); }
            return buffer[0];
        }

        static public byte[] GetRandomBytes(int byteCount)
        {
            byte[] buffer = new byte[byteCount];
            lock (_RNG) { _RNG.GetBytes(buffer); }
            return buffer;
        }

        static public ushort GetRandomUShort()
        {
            byte[] buffer = new byte[2];
            lock (_RNG) { _RNG.GetBytes(buffer); }
            return (ushort)(buffer[0] + (buffer[1] << 8));
        }

        static public short GetRandomShort()
        {
            // Maps the 16 random bits to 0 to 32767 by dropping the top bit: 0x9234 becomes
            // 0x1234. The value is then never negative, so Math.Abs leaves it unchanged.
            int res = GetRandomUShort();
            if (res > 0x7FFF) res -= 0x8000;
            return Math.Abs((short)res);
        }

        static public long GetRandomLong()
        {
            ulong ul = GetRandomULong();
            // Masking with long.MaxValue drops the top bit, giving 0 to long.MaxValue.
            return (long)(ul & long.MaxValue);
        }

        static public ulong GetRandomULong()
        {
            byte[] buffer = new byte[8];
            lock (_RNG) { _RNG.GetBytes(buffer); }

            uint l1, l2;
            l1 = buffer[0] + (uint)(buffer[1] << 8) + (uint)(buffer[2] << 16) + (uint)(buffer[3] << 24);
            l2 = buffer[4] + (uint)(buffer[5] << 8) + (uint)(buffer[6] << 16) + (uint)(buffer[7] << 24);
            // The first four bytes form the low half and the last four the high half, so all 64
            // bits come from the generator.
            return l1 + ((ulong)l2 << 32);
        }

        /// <summary>
        /// Length is capped at 16 for both kinds. A strong password has at least 8 characters; each
        /// one picks a class with GetRandomInt() % 3 and then a character in it, and the whole
        /// password is drawn again until every class appears. A simple password has no lower bound:
        /// 0 gives an empty string and a negative length throws from the StringBuilder constructor.
        /// </summary>
        static public string GetRandomPassword(int length, bool strong)
        {
            if (length > 16) length = 16;

            if (strong)
            {
                if (length < 8) length = 8;
                bool hasLetter, hasDigit, hasSymbol;
                StringBuilder sb;
                do
                {
                    sb = new StringBuilder(length);
                    // Flags are reset on every attempt, so a retry is judged only by its own
                    // characters.
                    hasLetter = hasDigit = hasSymbol = false;
                    for (int j = 0; j < length;  ++j)
                    {
                        int k = GetRandomInt() % 3;
                        char[] cc;

                        if (k == 0)
                        {
                            hasLetter = true;
                            cc = _PasswordLetters;
                        }
                        else if (k == 1)
                        {
                            hasDigit = true;
                            cc = _PasswordDigits;
                        }
                        else
                        {
                            hasSymbol = true;
                            cc = _PasswordSymbols;
                        }

                        int k2 = GetRandomInt();
                        char c = cc[k2 % cc.Length];
                        sb.Append(c);
                    }

                } while (!hasLetter || !hasDigit || !hasSymbol);

                return sb.ToString();
            }
            else
            {
                StringBuilder sb = new StringBuilder(length);
                for (int j = 0; j < length; ++j)
                {
                    char c = _PasswordSimple[GetRandomInt() % _PasswordSimple.Length];
                    sb.Append(c);
                }

                return sb.ToString();
            }

        }



        /// <summary>
        /// Returns a new random key of RijndaelManaged's default size, 256 bits (32 bytes); the
        /// instance is cleared in finally whether or not generation succeeds.
        /// </summary>
        static public byte[] GetNewAESKey()
        {
            RijndaelManaged rm = null;
            try
            {
                rm = new RijndaelManaged();
                rm.GenerateKey();
                return rm.Key;
            }
            finally
            {
                if (rm != null) rm.Clear();
            }
        }

        /// <summary>
        /// Returns a new random IV the size of the default 128-bit block (16 bytes), to pair with a
        /// key from GetNewAESKey.
        /// </summary>
        static public byte[] GetNewAESIV()
        {
            RijndaelManaged rm = null;
            try
            {
                rm = new RijndaelManaged();
                rm.GenerateIV();
                return rm.IV;
            }
            finally
            {
                if (rm != null) rm.Clear();
            }

        }


        /// <summary>
        /// Null input gives null, and any failure, such as a key or IV of a length the cipher does
        /// not accept, is written to debug output and also gives null.
        /// </summary>
        static public byte[] EncryptBytes(byte[] bytes, byte[] key, byte[] iv)
        {
            if (bytes == null) return null;


            /*
             *  This is for byte-based encryption. It will use the default
             *  configuration that RijndaelManaged uses, which seems to be a
             *  256-bit key, 128-bit block size, PKCS7 padding, CBC mode.
             */

            RijndaelManaged rm         = null;
            ICryptoTransform cte       = null;
            MemoryStream ms            = null;
            CryptoStream cs            = null;
            

            try
            {
                /*
                 *  Perform the encryption.
                 */
                rm = new RijndaelManaged();
                cte = rm.CreateEncryptor(key, iv);

                // The capacity is only an initial size; the stream grows as needed.
                ms = new MemoryStream(bytes.Length * 2);
                cs = new CryptoStream(ms, cte, CryptoStreamMode.Write);
                cs.Write(bytes, 0, bytes.Length);
                // Must run before ToArray or the last block would be missing; it adds the PKCS7
                // padding, so output is the input length rounded up to a multiple of 16, with a
                // whole extra block when already a multiple: 20 bytes give 32, and 16 give 32.
                cs.FlushFinalBlock();

                return ms.ToArray();
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.ToString());
                return null;
            }
            finally
            {
                if (cs != null) cs.Close();
                if (ms != null) ms.Close();
                if (cte != null) cte.Dispose();
                if (rm != null) rm.Clear();
            }
        }

        /// <summary>
        /// Reverses EncryptBytes with the same key and IV; any failure, such as padding that does
        /// not check out after decryption, is logged and gives null.
        /// </summary>
        static public byte[] DecryptBytes(byte[] encryptedBytes, byte[] key, byte[] iv)
        {
            if (encryptedBytes == null) return null;


            /*
             *  This is for byte-based encryption. It will use the default
             *  configuration that RijndaelManaged uses, which seems to be a
             *  256-bit key, 128-bit block size, PKCS7 padding, CBC mode.
             */

            RijndaelManaged rm         = null;
            ICryptoTransform ctd       = null;
            MemoryStream ms            = null;
            CryptoStream cs            = null;


            try
            {
                /*
                 *  Perform the decryption.
                 */
                rm = new RijndaelManaged();
                ctd = rm.CreateDecryptor(key, iv);

                ms = new MemoryStream(encryptedBytes);
                cs = new CryptoStream(ms, ctd, CryptoStreamMode.Read);

                // The buffer is as long as the ciphertext, which the plaintext never exceeds; Read
                // is repeated until the stream ends and the result is cut to the bytes read.
                byte[] res = new byte[encryptedBytes.Length];
                int len = 0, read;
                while ((read = cs.Read(res, len, res.Length - len)) > 0)
                    len += read;
                Array.Resize(ref res, len);
                return res;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                // Closing the stream would run the failed final block again and throw.
                cs = null;
                return null;
            }
            finally
            {
                if (cs != null) cs.Close();
                if (ms != null) ms.Close();
                if (ctd != null) ctd.Dispose();
                if (rm != null) rm.Clear();
            }



        }


        static public byte[] EncryptString(string str, byte[] key, byte[] iv)
        {
            if (str == null) return null;

            /*
             *  We will encrypt an UTF8 string into an array of bytes.
             */

            byte[] bytes = Encoding.UTF8.GetBytes(str);
            return EncryptBytes(bytes, key, iv);
        }

        /// <summary>
        /// Null input and failed decryption both come back as null, so callers need not catch
        /// cryptographic exceptions.
        /// </summary>
        static public string DecryptString(byte[] encryptedString, byte[] key, byte[] iv)
        {
            if (encryptedString == null) return null;

            /*
             *  We expect that we will receive an UTF8 array of encrypted bytes.
             */
            byte[] bytes = DecryptBytes(encryptedString, key, iv);
            if (bytes == null) return null;
            string str = Encoding.UTF8.GetString(bytes);

            // This removes any '\0' at either end of the original string.
            return str.Trim(new char[] { '\0' });
        }

        static public string EncryptString64(string str, byte[] key, byte[] iv)
        {
            if (str == null) return null;

            /*
             *  This is string-based encryption. It will simply encrypt the UTF8 bytes
             *  from the string and then convert them to base64.
             */
            byte[] encryptedBytes = EncryptString(str, key, iv);
            // If encryption failed, EncryptString returns null and Convert.ToBase64String throws
            // ArgumentNullException here instead of returning null.
            return Convert.ToBase64String(encryptedBytes);
        }


        static public string DecryptString64(string encryptedString64, byte[] key, byte[] iv)
        {
            if (encryptedString64 == null) return null;

            /*
             *  This is string-based decryption. It assumes the incoming
             *  string64 was setup with EncryptString64().
             */

            byte[] encryptedBytes = Convert.FromBase64String(encryptedString64);
            return DecryptString(encryptedBytes, key, iv);
        }

        static public string ComputeHMacSha1String64(string str, byte[] key)
        {
            // The 20-byte HMAC-SHA1 result becomes a 28-character base64 string.
            byte[] hashBytes = ComputeHMacSha1(str, key);
            return Convert.ToBase64String(hashBytes);
        }

        static public byte[] ComputeHMacSha1(string str, byte[] key)
        {
            // The key may be any length, since HMAC hashes a key longer than its 64-byte block
            // first; a null str throws from GetBytes.
            HMACSHA1 hmac = new HMACSHA1(key);
            // UTF-8, so non-ASCII characters keep their own bytes; ASCII text gives the same MAC.
            byte[] strBytes = Encoding.UTF8.GetBytes(str);

            return hmac.ComputeHash(strBytes);
        }







    }

}
