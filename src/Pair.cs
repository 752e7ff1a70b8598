using System;
using System.Collections;
using System.Collections.Specialized;
using SelnoVan;

namespace SelnoVan
{
	/// <summary>
	/// Represent a pair of objects that can be compared that can be held in a collection
	/// or given to another method.
	/// </summary>
	public class Pair : ICloneable, IComparable
	{
		/// <summary>
		/// Comparer that will compare two pairs using only First part of pair, if both objects
		/// are Pair classes.  If either object is not a Pair, they compare as equal.
		/// </summary>
		public static FirstComparerClass FirstComparer = new FirstComparerClass();
		public static SecondComparerClass SecondComparer = new SecondComparerClass();
		public static FirstComparerBinarySearchClass FirstComparerBinarySearch = new FirstComparerBinarySearchClass();

		private object _First;
		private object _Second;

		/// <summary>
		/// Create a new pair containing the two given objects as a constructor.
		/// </summary>
		public Pair( object first, object second )
		{
			_First = first;
			_Second = second;
		}


		#region implicit overrides
		/// <summary>
		/// Compare two pairs to see if they have the same contents.  Return true if they're
		/// both null or have the same First and Second items.
		/// </summary>
		public override bool Equals( object obj )
		{
			if ( !( obj is Pair ) )
				return false;

			Pair p = ( Pair)obj;
			if ( _First == null )
			{
				if ( p._First != null )
					return false;
			}
			else if ( !_First.Equals( p._First ) )
			{
				return false;
			}

			if ( _Second == null )
			{
				if ( p._Second != null )
					return false;
			}
			else if ( !_Second.Equals( p._Second ) ) 
			{
				return false;
			}
			
			return true;
		}

		/// <summary>Build a unique hash code from both objects in the pair.</summary>
		public override int GetHashCode()
		{
			int hc = 0;
			if ( _First != null )
				hc = _First.GetHashCode();

			// Second's hash is shifted by 16 so that swapping First and Second usually gives a
			// different value.
			if ( _Second != null )
				hc = hc ^ ( _Second.GetHashCode() << 16 );

			return hc;
		}

		/// <summary>Print out the pair with a colon separator.</summary>
		public override string ToString()
		{
			if ( _First != null )
			{
				if ( _Second != null )
					return _First.ToString() + ":" + _Second.ToString();
				else
					return _First.ToString() + ":(null)";
			}
			else
			{
				if ( _Second != null )
					return "(null):" + _Second.ToString();
				else
					return "(null):(null)";
			}
		}
		#endregion implicit overrides


		#region static functions

		/// <summary>
		/// Convert an array of Pairs to a HashTable, where left value is key
		/// and right value is value.
		/// </summary>
		public static Hashtable ConvertArrayToHash( ArrayList al )
		{
			if ( al == null || al.Count == 0 )
				return new Hashtable();

			Hashtable ha = new Hashtable( al.Count );
			// When First values repeat, a later Pair replaces an earlier one; a null First throws
			// from the Hashtable.
			foreach ( Pair p in al )
				ha[ p.First ] = p.Second;

			return ha;
		}


		/// <summary>
		/// Convert a hashtable to an ArrayList of pairs, each pair containing a key-value combo.
		/// </summary>
		public static ArrayList ConvertHashToArray( Hashtable ha )
		{
			if ( ha == null || ha.Count == 0 )
				return ArrayUtils.EmptyArray;

			ArrayList al = new ArrayList( ha.Count );
			foreach ( DictionaryEntry e in ha )
			{
				al.Add( new Pair( e.Key, e.Value ) );
			}

			return al;
		}


		/// <summary>
		/// Convert an array of Pairs to a NameValueCollection.  Save the LEFT object as the key
		/// and the RIGHT object as the value.
		/// </summary>
		public static NameValueCollection ConvertArrayToNameValueColl( ArrayList al )
		{
			if ( al == null || al.Count == 0 )
				return new NameValueCollection();

			NameValueCollection nvc = new NameValueCollection( al.Count );
			foreach ( Pair p in al )
			{
				if ( p.First == null )
					continue;

				// Values are stored as their ToString text, and a Pair whose First is null is left
				// out.
				string sc = ( p.Second == null ? null : p.Second.ToString() );

				nvc.Add( p.First.ToString(), sc );
			}

			return nvc;
		}


		/// <summary>
		/// Convert a NameValueCollection to an ArrayList of Pairs containing the same key-value
		/// result as the NVC.
		/// </summary>
		public static ArrayList ConvertNameValueCollToArray( NameValueCollection nvc )
		{
			if ( nvc == null || nvc.Count == 0 )
				return ArrayUtils.EmptyArray;

			ArrayList al = new ArrayList( nvc.Count );

			// NameValueCollection joins values that share a key with commas, so one Pair holds all
			// of that key's values.
			foreach ( string key in nvc )
			{
				al.Add( new Pair( key, nvc[ key ] ) );
			}

			return al;
		}


		/// <summary>
		/// Convert a single line with a colon into a Pair.  If there is no colon on the line,
		/// then return all of the line as the first part.  If there is no coloon/empty space
		/// around the colon, then that's that part of the results which will be an empty string.
		/// </summary>
		public static Pair FromColonLine( string line )
		{
			line = StringUtils.Trim( line );
			if ( line == null )
				return new Pair( null, null );

			int colonPos = line.IndexOf( ':' );
			if ( colonPos == -1 )
				return new Pair( line, null );

			string left = StringUtils.Trim( line.Substring( 0, colonPos ), "" );
			string right = StringUtils.Trim( line.Substring( colonPos + 1 ), "" );

			return new Pair( left, right );
		}
		
		#endregion static functions


		#region easy get/set methods

		public object First
		{
			get
			{
				return _First;
			}
		}


		public object Second
		{
			get
			{
				return _Second;
			}
		}

		#endregion easy get/set methods



		#region ICloneable Members

		/// <summary>
		/// Return a hard clone of this pair (if objects allow cloning).
		/// </summary>
		public object Clone()
		{
			// MemberwiseClone copies both fields first; only those that implement ICloneable are
			// then replaced with their own clones.
			Pair p = ( Pair)MemberwiseClone();
			ICloneable ic;
			if ( _First != null )
			{
				ic = _First as ICloneable;
				if ( ic != null )
					p._First = ic.Clone();
			}
			if ( _Second != null )
			{
				ic = _Second as ICloneable;
				if ( ic != null )
					p._Second = ic.Clone();
			}

			return p;
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Given another object, compare this Pair to that object.  If both are pairs,
		/// then use First to compare with first, and then Second to compare with second if
		/// we need to.
		/// </summary>
		public int CompareTo( object obj )
		{
			// Pairs are ordered by First, and Second only breaks ties; a non-Pair compares as
			// equal to anything.
			int first = Pair.FirstComparer.Compare( this, obj );
			if ( first == 0 )
				return Pair.SecondComparer.Compare( this, obj );

			return first;
		}

		#endregion


		#region class Pair.FirstComparer

		/// <summary>
		/// Comparer that will compare two pairs using only First part of pair, if both objects
		/// are Pair classes.  If either object is not a Pair, they compare as equal.
		/// </summary>
		public class FirstComparerClass : IComparer
		{
			#region IComparer Members
			public int Compare( object x, object y )
			{
				// A null compares below any object; a null First is below any First that is not
				// null.
				if ( x == null )
				{
					if ( y == null )
						return 0;

					return -1;
				}

				if ( y == null )
					return 1;

				Pair px = x as Pair;
				Pair py = y as Pair;

				if ( px == null || py == null )
					return 0;

				if ( px._First == null )
				{
					if ( py._First == null )
						return 0;

					return -1;
				}

				// If First does not implement IComparable, icomp is null and the call throws.
				IComparable icomp = px._First as IComparable;

				return icomp.CompareTo( py._First );
			}

			#endregion
		}
		#endregion class Pair.FirstComparer


		#region class Pair.SecondComparer

		/// <summary>
		/// Comparer that will compare two pairs using only Second part of pair, if both objects
		/// are Pair classes.  If either object is not a Pair, they compare as equal.
		/// </summary>
		public class SecondComparerClass : IComparer
		{
			#region IComparer Members
			public int Compare( object x, object y )
			{
				if ( x == null )
				{
					if ( y == null )
						return 0;

					return -1;
				}

				if ( y == null )
					return 1;

				Pair px = x as Pair;
				Pair py = y as Pair;

				if ( px == null || py == null )
					return 0;

				if ( px._Second == null )
				{
					if ( py._Second == null )
						return 0;

					return -1;
				}

				IComparable icomp = px._Second as IComparable;

				return icomp.CompareTo( py._Second );
			}

			#endregion
		}
		#endregion class Pair.SecondComparer


		#region class Pair.FirstComparerBinarySearch

		/// <summary>
		/// Comparer that allows one of the objects to be a Pair and the other object to not
		/// be a pair, where the compare (i.e. intended to be used for binary search) calls
		/// the left member of the Pair's own compareTo value.
		/// </summary>
		public class FirstComparerBinarySearchClass : IComparer
		{
			#region IComparer Members
			public int Compare( object x, object y )
			{
				if ( x == null )
				{
					if ( y == null )
						return 0;

					return -1;
				}

				if ( y == null )
					return 1;

				//	allow one of the objects to not be a pair and pretend it was for the
				//	benefit of clients doing things like binary search where one object
				//	is the comparison target.

				object left, right;
				// Either argument may be the Pair; the First of the Pair is compared with the
				// other object as it stands, which fits a binary search key.
				Pair p = x as Pair;
				if ( p != null )
				{
					left = p.First;
					right = y;
				}
				else
				{
					// When x is not a Pair, y must be one, or p.First throws.
					p = y as Pair;
					left = x;
					right = p.First;
				}

				if ( left == null )
				{
					if ( right == null )
						return 0;

					return -1;
				}

				IComparable icomp = left as IComparable;

				return icomp.CompareTo( right );
			}

			#endregion
		}
		#endregion class Pair.FirstComparerBinarySearch
	}
}
