/*
 * Produces hash values from bytes, strings and primitive values: MD5 digests returned as bytes or
 * as a Guid, a fast XOR-based hash over byte runs, an 8-bit bucket function, and a family of
 * GetStaticHashCode overloads. Every result depends only on the input value, so the same input
 * gives the same number on every run. The MD5 methods share one MD5 instance and serialize access
 * to it with a lock, and the string MD5 helpers encode text as UTF-8 first. The object overload
 * dispatches by runtime type to the typed overloads and returns 0 for null or for types it does
 * not handle.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
namespace SelnoVan {
    /// <summary>
    /// Summary description for Checksum.
    /// </summary>
    public class Checksum {
        /// <summary>
        /// One HashAlgorithm instance is shared by all callers. Such instances keep internal state
        /// during ComputeHash, so each use below takes a lock on it.
        /// </summary>
        private static MD5 MyMD5 = MD5.Create();

        public static Guid ComputeMD5ToGuid( byte[] bytes ) {
            byte[] hash = null;
            lock( MyMD5 ) {
                hash = MyMD5.ComputeHash( bytes );
            }
            // MD5 yields exactly 16 bytes, which is the size the Guid constructor requires. The
            // Guid's text form shows the first eight bytes in a different order than the hex
            // digest.
            return new Guid( hash );
        }

        public static byte[] ComputeMD5ToBytes( string str ) {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes( str );
            lock( MyMD5 ) {
                return MyMD5.ComputeHash( bytes );
            }
        }
        
        /// <summary>
        /// Same as ComputeMD5ToGuid over the UTF-8 bytes, so ComputeMD5 and ComputeMD5ToBytes on
        /// the same string hold the same 16 bytes, one wrapped in a Guid.
        /// </summary>
        public static Guid ComputeMD5( string str ) {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes( str );
            return ComputeMD5ToGuid( bytes );
        }

        public static int ComputeCheapHash( byte[] bytes ) {
            return ComputeCheapHash( bytes, bytes.Length );
        }

        /// <summary>
        /// Seeds with length &lt;&lt; 16. It XORs in each full 7-byte block as one 4-byte word and
        /// one 3-byte word, then XORs each leftover byte shifted by 0, 1, 2... bits. For length 10:
        /// remainder is 3, evenLength is 7 and the seed is 655360. The loop handles one block over
        /// bytes 0-6, then bytes 7, 8 and 9 are shifted by 0, 1 and 2 bits. Only the first length
        /// bytes are read, and length must not exceed bytes.Length.
        /// </summary>
        public static int ComputeCheapHash( byte[] bytes, int length ) {
            int remainder = length % 7;
            int evenLength = length - remainder;

            int ret = length << 16;
            for( int i = 0 ; i < evenLength ; i += 7 ) {
                ret = ret ^ ( 
                            ( bytes[ i + 0 ] ) ^ ( bytes[ i + 1 ] <<  8 ) ^ ( bytes[ i + 2 ] << 16 ) ^ ( bytes[ i + 3 ] << 24 ) ^
                            ( bytes[ i + 4 ] ) ^ ( bytes[ i + 5 ] <<  8 ) ^ ( bytes[ i + 6 ] << 16 ) );
            }

            int shift = 0;
            for( int i = evenLength ; i < length ; i++ ) {
                ret ^= bytes[i] << shift;
                shift++;
            }

            return ret;
        }

        /// <summary>
        /// XORs a fixed constant, the set-bit count from NUtils.CountBits and four byte-shifted
        /// copies of the value, then takes the remainder modulo 256.
        /// </summary>
        public static int Get8BitHash( int val ) {
            return ( 
                  ( 1985260493 )
                  ^ NUtils.CountBits( (uint)val )
                  ^ ( val       )
                  ^ ( val >> 8  )
                  ^ ( val >> 16 )
                  ^ ( val >> 24 ) ) % 256;
        }

        /// <summary>
        /// Null and empty strings both return 0. Characters are read in steps of four: the pair at
        /// i and i+1 feeds hash, and the pair at i+2 and i+3 feeds hash2. Each pair is packed as
        /// (first &lt;&lt; 16) + second, and a missing second character counts as 0.
        /// </summary>
        public static int GetStaticHashCode( string str ) {
            if( str == null || str.Length == 0 )
                return 0;

            int hash = 352654597;
            int hash2 = hash;
            
            int length = str.Length - 1;
            int length2 = str.Length - 2;
            int length3 = str.Length - 3;
            for( int i = 0 ; i < str.Length ; i += 4 ) {
                int val;
                
                if( i < length )
                    val = str[i + 1] + ( str[i]     << 16 );
                else
                    val = str[i]     <<               16 ;

                // Since + binds tighter than ^, this computes (hash * 33 + (hash >> 27)) ^ val.
                hash = ( ( hash << 5 ) + hash ) + ( hash >> 27 ) ^ val;

                // Stops when there is no character at i+2. For "ab" (length2 is 0) the loop ends
                // here after one step and hash2 keeps its seed. For "abc" the loop continues and
                // feeds 'c' << 16 into hash2.
                if( i >= length2 )
                    break;
                
                if( i < length3 )
                    val = str[i + 3] + ( str[i + 2] << 16 );
                else
                    val = str[i + 2] <<               16 ;

                hash2 = ( ( hash2 << 5 ) + hash2 ) + ( hash2 >> 27 ) ^ val;
            }

            // Combines both accumulators. Sums and products wrap on overflow, as in C#'s default
            // unchecked context.
            return hash + ( hash2 * 1566083941 );
        }

        /// <summary>
        /// Guid.Empty maps to 0. Any other Guid is hashed through its 16 bytes by the byte[]
        /// overload.
        /// </summary>
        public static int GetStaticHashCode( Guid g ) {
            if( g == Guid.Empty )
                return 0;

            byte[] bytes = g.ToByteArray();
            return GetStaticHashCode( bytes );
        }

        /// <summary>
        /// XORs the low and high 32-bit halves, so 0x0000000100000002 gives 1 ^ 2 = 3.
        /// </summary>
        public static int GetStaticHashCode( long l ) {
            int loWord = (int)( 0x00000000FFFFFFFF & ( l ) );
            int hiWord = (int)( l >> 32 );

            return loWord ^ hiWord;
        }

        public static int GetStaticHashCode( ulong ul ) {
            int loWord = (int)( 0x00000000FFFFFFFF & ul );
            int hiWord = (int)( ul >> 32 );

            return loWord ^ hiWord;
        }

        /// <summary>
        /// XORs little-endian 4-byte words, starting from the end of the array. The length % 4
        /// leading bytes that no word covered are XORed in afterwards at shifts 0, 8 and 16. For 6
        /// bytes, the loop takes bytes 2-5 as one word, then bytes 0 and 1 at shifts 0 and 8.
        /// </summary>
        public static int GetStaticHashCode( byte[] ab ) {
            if( ab == null || ab.Length == 0 )
                return 0;

            int length = ab.Length;

            int val = 0;
            for( int i = length - 4 ; i >= 0 ; i -= 4 ) {
                val = val ^ ab[i] ^ ( ab[i+1] << 8 ) ^ ( ab[i+2] << 16 ) ^ ( ab[i+3] << 24 );
            }

            int lead = length % 4;
            for( int i = 0 ; i < lead ; i++ ) {
                val ^= ab[i] << ( i * 8 );
            }
            
            return val;
        }

        /// <summary>
        /// Even positions XOR into the low 16 bits and odd positions into the high 16 bits, so an
        /// empty array gives 0 just like null.
        /// </summary>
        public static int GetStaticHashCode( char[] ac ) {
            if( ac == null )
                return 0;

            int val = 0;
            for( int i = ac.Length - 1 ; i >= 0 ; i-- ) {
                if( i % 2 == 0 )
                    val ^= ac[i];
                else
                    val ^= ac[i] << 16;
            }

            return val;
        }

        public static int GetStaticHashCode( byte b ) {
            return b;
        }

        /// <summary>
        /// Sign-extended, so -1 gives -1.
        /// </summary>
        public static int GetStaticHashCode( sbyte sb ) {
            return sb;
        }

        public static int GetStaticHashCode( char c ) {
            return c;
        }

        public static int GetStaticHashCode( Int16 s ) {
            return s;
        }

        public static int GetStaticHashCode( UInt16 us ) {
            return us;
        }

        public static int GetStaticHashCode( Int32 i ) {
            return i;
        }

        /// <summary>
        /// Values above int.MaxValue come out negative with the same bit pattern.
        /// </summary>
        public static int GetStaticHashCode( uint ui ) {
            return (int)ui;
        }

        /// <summary>
        /// Hashes only the tick count, so two DateTimes with equal ticks but a different Kind get
        /// the same value.
        /// </summary>
        public static int GetStaticHashCode( DateTime dt ) {
            return GetStaticHashCode( dt.Ticks );
        }

        /// <summary>
        /// Switches on the runtime TypeCode and unboxes to the matching overload; a Double goes
        /// through its 64-bit pattern. TypeCodes not listed, such as Boolean, Single and Decimal,
        /// fall through to the Guid, byte[] and char[] checks, and anything else returns 0.
        /// </summary>
        public static int GetStaticHashCode( object o ) {
            if( o == null )
                return 0;

            Type t = o.GetType();

            switch( Type.GetTypeCode( t ) ) {
                case TypeCode.Byte:
                    return GetStaticHashCode( (byte)o );

                case TypeCode.SByte:
                    return GetStaticHashCode( (sbyte)o );

                case TypeCode.Char:
                    return GetStaticHashCode( (char)o );

                case TypeCode.DateTime:
                    return GetStaticHashCode( (DateTime)o );

                case TypeCode.Double:
                    return GetStaticHashCode( BitConverter.DoubleToInt64Bits( (Double)o ) );

                case TypeCode.Int16:
                    return GetStaticHashCode( (Int16)o );

                case TypeCode.Int32:
                    return GetStaticHashCode( (Int32)o );

                case TypeCode.Int64:
                    return GetStaticHashCode( (Int64)o );

                case TypeCode.String:
                    return GetStaticHashCode( (string)o );

                case TypeCode.UInt16:
                    return GetStaticHashCode( (UInt16)o );

                case TypeCode.UInt32:
                    return GetStaticHashCode( (UInt32)o );

                case TypeCode.UInt64:
                    return GetStaticHashCode( (UInt64)o );
            }

            if( o is System.Guid )
                return GetStaticHashCode( (Guid)o );

            byte[] ab = o as byte[];
            if( ab != null )
                return GetStaticHashCode( ab );

            char[] ac = o as char[];
            if( ac != null )
                return GetStaticHashCode( ac );

            return 0;
        }
    }
}
#pragma warning restore 1591 // Missing XML comment for publicly visible type or member
