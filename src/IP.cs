/*
 * Holds an IPv4 address as one unsigned 32-bit number, with the first dotted part in the top byte.
 * Instances compare and hash by that number alone. Parse, TryParse and IsValidIP apply the same
 * checks to dotted text and differ only in throwing, returning a default or returning false. All
 * three rely on ParseIPNumber for each part.
 */
using System;

namespace SelnoVan
{
	public class IP
	{
		public static readonly IP Empty = new IP(0);
		public static readonly IP Broadcast = new IP(0xFFFFFFFF);
		public static readonly IP Localhost = new IP( 127, 0, 0, 1 );

		private uint _Address;

		public IP()
		{
			_Address = 0;
		}

		public IP(uint address)
		{
			_Address = address;
		}

		public IP(byte dotQuad1, byte dotQuad2, byte dotQuad3, byte dotQuad4)
		{
			// Puts each part in its own byte, e.g. 192,168,1,10 gives 3221225472 + 11010048 + 256
			// + 10 = 3232235786.
			_Address = 16777216 * (uint)dotQuad1 + 65536 * (uint)dotQuad2 + 256 * (uint)dotQuad3 + (uint)dotQuad4;
		}

		public uint Address {
			get { return _Address; }
		}

		public override bool Equals(object obj)
		{
			if (!(obj is IP))
				return false;
			return ((IP)obj)._Address == _Address;
		}

		public override int GetHashCode()
		{
			return _Address.GetHashCode();
		}

		public override string ToString()
		{
			return (_Address>>24) + "." +  (_Address>>16 & 0xff) + "." + (_Address>>8 & 0xff) + "." + (_Address & 0xff);
		}

		public static bool operator ==(IP lhs, IP rhs)
		{
			// object.Equals handles nulls: two nulls are equal, and a null against an instance is
			// unequal without calling Equals on null.
			return object.Equals(lhs, rhs);
		}

		public static bool operator !=(IP lhs, IP rhs)
		{
			return !object.Equals(lhs, rhs);
		}

		public static IP Parse(string dotQuad)
		{
			if (dotQuad == null || dotQuad.Length < 7 || dotQuad.Length > 15)
				throw new ArgumentException("Value is not a valid IP-address in dot-quad notation.");

			string[] ipNums = dotQuad.Split('.');
			if (ipNums.Length != 4)
				throw new ArgumentException("Value is not a valid IP-address in dot-quad notation.");

			uint address = 0;
			for( int i=0; i<4; i++)
			{
				uint num;
				if ((num = ParseIPNumber(ipNums[i])) > 255)
					throw new ArgumentException("Valid is not a valid IP-Address.");
				address = (address<<8) + num;
			}

			return new IP(address);
		}

		public static IP TryParse(string dotQuad, IP defaultValue) 
		{
			if (dotQuad == null || dotQuad.Length < 7 || dotQuad.Length > 15)
				return defaultValue;

			string[] ipNums = dotQuad.Split('.');
			if (ipNums.Length != 4)
				return defaultValue;

			uint address = 0;
			for( int i=0; i<4; i++)
			{
				uint num;
				if ((num = ParseIPNumber(ipNums[i])) > 255)
					return defaultValue;
				address = (address<<8) + num;
			}

			return new IP(address);
		}

		public static bool IsValidIP(string dotQuad)
		{
			if (dotQuad == null || dotQuad.Length < 7 || dotQuad.Length > 15)
				return false;

			string[] ipNums = dotQuad.Split('.');
			if (ipNums.Length != 4)
				return false;

			for( int i=0; i<4; i++)
				if (ParseIPNumber(ipNums[i]) > 255)
					return false;

			return true;
		}

		/// <summary>
		/// Returns one part's decimal value, or 256 for null, empty, over three characters or a
		/// non-digit, so callers need only the &gt; 255 test. Leading zeros pass ("010" gives 10),
		/// and at most 999 cannot overflow.
		/// </summary>
		private static uint ParseIPNumber(string n)
		{
			if (n == null) return 256;

			int len = n.Length;
			if (len == 0 || len > 3)
				return 256;

			uint result = 0;
			foreach(char c in n)
			{
				if (c < '0' || c > '9')
					return 256;
				result = result*10 + (uint)(c-'0');
			}
			return result;
		}
	}
}
