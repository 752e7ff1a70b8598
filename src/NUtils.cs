/*
 * Static helpers for numbers: rounding up to multiples or to a ladder of round steps, converting
 * byte counts to rounded kilobytes, counting set bits, lenient parsing that yields 0 instead of
 * throwing, GUID checks, and writing integers into byte buffers. No method keeps state between
 * calls, and the two static arrays are only read, as lookup tables. ParseInt2 cuts off the numeric
 * prefix of a string and hands it to ParseInt, so any failure along that path ends as 0.
 */
using System;
using System.Text;
using System.Globalization;



namespace SelnoVan
{
    public class NUtils
    {
        /// <summary>
        /// Entry n is the number of set bits in the 4-bit value n, e.g. entry 11 (binary 1011) is
        /// 3; CountBits reads it once per nibble.
        /// </summary>
        static int[] bits = { 0, 1, 1, 2, 1, 2, 2, 3, 1, 2, 2, 3, 2, 3, 3, 4 };
        /// <summary>
        /// Ascending steps for RoundSpecial; a positive value is rounded up to the first step
        /// strictly greater than it.
        /// </summary>
        static int[] roundRanges = { 5, 10, 20, 40, 50, 60, 80 };


        /// <summary>
        /// Rounds val up in place to the next multiple of align, leaving exact multiples unchanged:
        /// 23 with align 5 has remainder 3, so 2 is added to give 25. An align of 0 throws
        /// DivideByZeroException from the modulo.
        /// </summary>
        static public void RoundInt(ref int val, int align)
        {
            int rem = val % align;
            if (rem == 0) return;
            val = val + (align - rem);
        }

        static public int RoundInt(int val, int align)
        {
            int rem = val % align;
            if (rem == 0) return val;
            else return val + (align - rem);
        }

        /// <summary>
        /// Below 80 a value takes the next entry of roundRanges (3 gives 5, 5 gives 10, 45 gives
        /// 50); from 80 up the last digit is dropped, the rest is rounded recursively and
        /// multiplied by 10, so 85 gives 10 * RoundSpecial(8) = 100 and 150 gives 200. Negative
        /// values are rounded by magnitude and the sign is restored.
        /// </summary>
        static public int RoundSpecial(int val)
        {
            if (val == 0) return 0;
            else if (val > 0)
            {
                foreach (int v in roundRanges)
                {
                    if (val < v) return v;
                }

                return 10 * RoundSpecial(val / 10);
            }
            else return -1 * RoundSpecial(-1 * val);

        }

        /// <summary>
        /// Converts a byte count to kilobytes rounded to nearest: a remainder above 511 rounds up,
        /// so 1535 gives 1 and 1536 gives 2. Any value from 1 to 1023 gives 1, so a small nonzero
        /// size never shows as 0; the overloads below repeat this for other integer types.
        /// </summary>
        static public long Divide1024(long val)
        {
            if (val == 0) return 0;

            long rval = val / 1024;

            if (rval == 0) return 1;
            else
            {
                if ((val % 1024) > 0x1FF) rval += 1;
                return rval;
            }
        }

        static public ulong Divide1024(ulong val)
        {
            if (val == 0) return 0;

            ulong rval = val / 1024;

            if (rval == 0) return 1;
            else
            {
                if ((val % 1024) > 0x1FF) rval += 1;
                return rval;
            }
        }

        static public int Divide1024(int val)
        {
            if (val == 0) return 0;

            int rval = val / 1024;

            if (rval == 0) return 1;
            else
            {
                if ((val % 1024) > 0x1FF) rval += 1;
                return rval;
            }
        }

        static public uint Divide1024(uint val)
        {
            if (val == 0) return 0;

            uint rval = val / 1024;

            if (rval == 0) return 1;
            else
            {
                if ((val % 1024) > 0x1FF) rval += 1;
                return rval;
            }
        }


        /// <summary>
        /// Adds the table entry for the low nibble, then shifts it away until no bits remain: 0xF3
        /// counts 2 for 3 and 4 for F, giving 6.
        /// </summary>
        static public int CountBits(uint val)
        {
            int cnt = 0;
            while (val != 0)
            {
                cnt += bits[val & 0xF];
                val >>= 4;
            }

            return cnt;
        }

        /// <summary>
        /// Null, empty, non-numeric and out-of-range input all give 0, so a result of 0 alone does
        /// not show that parsing succeeded.
        /// </summary>
        static public int ParseInt(string intStr)
        {
            if (intStr == null || intStr.Length == 0) return 0;

            int val;
            if (!Int32.TryParse(intStr, out val))
            {
                return 0;
            }

            return val;
        }

        static public uint ParseUInt(string uintStr)
        {
            if (uintStr == null || uintStr.Length == 0) return 0;

            uint val;
            if (!UInt32.TryParse(uintStr, out val))
            {
                return 0;
            }

            return val;
        }

        /// <summary>
        /// NumberStyles.HexNumber takes bare hex digits with no "0x" prefix; "FF" gives 255 and
        /// "FFFFFFFF" gives -1 because the bits fill the signed int.
        /// </summary>
        static public int ParseIntHex(string intStr)
        {
            if (intStr == null || intStr.Length == 0) return 0;

            int val;
            if (!Int32.TryParse(intStr, NumberStyles.HexNumber, null, out val))
            {
                return 0;
            }

            return val;
        }


        /// <summary>
        /// Parses the leading numeric part, so "12kg" gives 12. The prefix ends at the first
        /// character that is not a digit, sign or whitespace and goes to ParseInt, so a prefix such
        /// as "1 2" or "+-3" fails there and gives 0, as does a string starting with a letter.
        /// </summary>
        static public int ParseInt2(string intStr)
        {
            if (intStr == null || intStr.Length == 0) return 0;

            int len = intStr.Length;
            int i = 0;
            while (i < len)
            {
                char c = intStr[i];
                if ((char.IsDigit(c)) || (c == '+') || (c == '-') || (char.IsWhiteSpace(c)))
                {
                }
                else
                {
                    break;
                }

                i++;
            }

            if (i == 0) return 0;
            else return ParseInt(intStr.Substring(0, i));
        }


        /// <summary>
        /// Works like ParseInt2 but also accepts '.', so "3.5kg" gives 3.5. The invariant culture
        /// is used, so '.' is the decimal point whatever the current culture.
        /// </summary>
        static public double ParseDouble2(string dstr)
        {
            if (dstr == null || dstr.Length == 0) return 0;

            int len = dstr.Length;
            int i = 0;
            while (i < len)
            {
                char c = dstr[i];
                if ((char.IsDigit(c)) || (c == '+') || (c == '.') || (c == '-') || (char.IsWhiteSpace(c)))
                {
                }
                else
                {
                    break;
                }

                i++;
            }

            if (i == 0) return 0;
            else
            {
                double rdval;
                // A prefix with two points, such as "1.2.3", fails TryParse and gives 0 like any
                // other failure.
                if (double.TryParse(dstr.Substring(0, i), NumberStyles.Any, CultureInfo.InvariantCulture, out rdval))
                {
                    return rdval;
                }

                return 0;
            }
        }



        /**
         *  Return the number of digits (characters) required to display this number.
         */
        static public int CountDigits(int i)
        {
            int rval;
            // A minus sign counts as one character, so -42 gives 1 + 2 = 3; the value is then made
            // positive for the range checks.
            if (i < 0)
            {
                rval = 1;
                i = -1 * i;
            }
            else rval = 0;


            // Each bound is the next power of ten; 1000000000 and above take 10 digits, the most
            // an int has.
            if (i < 10) return rval + 1;
            else if (i < 100) return rval + 2;
            else if (i < 1000) return rval + 3;
            else if (i < 10000) return rval + 4;
            else if (i < 100000) return rval + 5;
            else if (i < 1000000) return rval + 6;
            else if (i < 10000000) return rval + 7;
            else if (i < 100000000) return rval + 8;
            else if (i < 1000000000) return rval + 9;
            else return rval + 10;
        }


        /// <summary>
        /// Both arguments are unboxed as int, so they must be boxed ints or enums whose underlying
        /// type is int, or InvalidCastException is thrown; the result is true when they share any
        /// bit, not only when every bit of flagToTest is set.
        /// </summary>
        static public bool HasFlag(object flags, object flagToTest)
        {
            return (((int)flags & (int)flagToTest) != 0);
        }






        /// <summary>
        /// Test a string for a guid.
        /// </summary>
        /// <param name="guid">The guid to test.</param>
        /// <returns>True if it's a Guid, false otherwise.</returns>
        static public bool IsValidGuid(string guid)
        {
            // Any exception from the Guid constructor, including the one for a null string, counts
            // as invalid.
            try
            {
                new Guid(guid);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parse a string into a guid.
        /// </summary>
        /// <param name="guid">The guid in string form.</param>
        static public Guid ParseGuid(string guid)
        {
            try
            {
                return new Guid(guid);
            }
            catch
            {
                // Every parse failure, null included, yields Guid.Empty instead of an exception.
                return Guid.Empty;
            }
        }


        /// <summary>
        /// Serialization.
        /// </summary>
        static public void Serialize(short val, byte[] data, int startOffset)
        {
            // Bytes are copied in the machine's byte order as BitConverter gives them (low byte
            // first on little-endian hardware); data needs room from startOffset for the value's
            // 2, 4 or 8 bytes, in this and the overloads below, or IndexOutOfRangeException is
            // thrown.
            byte[] bytes = BitConverter.GetBytes(val);
            data[startOffset + 0] = bytes[0];
            data[startOffset + 1] = bytes[1];
        }

        static public void Serialize(ushort val, byte[] data, int startOffset)
        {
            byte[] bytes = BitConverter.GetBytes(val);
            data[startOffset + 0] = bytes[0];
            data[startOffset + 1] = bytes[1];
        }

        static public void Serialize(int val, byte[] data, int startOffset)
        {
            byte[] bytes = BitConverter.GetBytes(val);
            data[startOffset + 0] = bytes[0];
            data[startOffset + 1] = bytes[1];
            data[startOffset + 2] = bytes[2];
            data[startOffset + 3] = bytes[3];
        }

        static public void Serialize(uint val, byte[] data, int startOffset)
        {
            byte[] bytes = BitConverter.GetBytes(val);
            data[startOffset + 0] = bytes[0];
            data[startOffset + 1] = bytes[1];
            data[startOffset + 2] = bytes[2];
            data[startOffset + 3] = bytes[3];
        }

        static public void Serialize(long val, byte[] data, int startOffset)
        {
            byte[] bytes = BitConverter.GetBytes(val);
            data[startOffset + 0] = bytes[0];
            data[startOffset + 1] = bytes[1];
            data[startOffset + 2] = bytes[2];
            data[startOffset + 3] = bytes[3];
            data[startOffset + 4] = bytes[4];
            data[startOffset + 5] = bytes[5];
            data[startOffset + 6] = bytes[6];
            data[startOffset + 7] = bytes[7];
        }

        static public void Serialize(ulong val, byte[] data, int startOffset)
        {
            byte[] bytes = BitConverter.GetBytes(val);
            data[startOffset + 0] = bytes[0];
            data[startOffset + 1] = bytes[1];
            data[startOffset + 2] = bytes[2];
            data[startOffset + 3] = bytes[3];
            data[startOffset + 4] = bytes[4];
            data[startOffset + 5] = bytes[5];
            data[startOffset + 6] = bytes[6];
            data[startOffset + 7] = bytes[7];
        }






    }

}
