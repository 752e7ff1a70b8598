/*
 * Static helpers over the non-generic ArrayList and Array types: deep copying, set-style
 * intersection, union and exclusion, ordered and unordered equality tests, paging, duplicate
 * removal, biased reordering and shuffling. Each set operation comes in two forms. The plain form
 * matches elements with Equals, and the String form routes every match through Contains(ArrayList,
 * string), which uses StringUtils.Compare. Several methods return the shared read-only EmptyArray
 * on empty input, so callers must not add to such results. The only state shared between calls is
 * EmptyArray.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace SelnoVan
{
	/// <summary>
	/// Array utility functions.
	/// </summary>
	public class ArrayUtils
	{
		/// <summary>
		/// Shared read-only wrapper, so Add or Remove on it throws NotSupportedException. The same
		/// instance is handed out by several methods.
		/// </summary>
		public static readonly ArrayList EmptyArray = ArrayList.ReadOnly(new ArrayList());

		/// <summary>
		/// Deep copy of an ArrayList
		/// </summary>
		/// <param name="alSrc">Source ArrayList</param>
		/// <returns></returns>
		public static ArrayList DeepCopy( ArrayList alSrc )
		{
			// A null source gives null, while an empty source gives a new writable list.
			if ( alSrc == null )
				return null;
			if ( alSrc.Count == 0 )
				return new ArrayList();
			
			ArrayList alDst = new ArrayList( alSrc.Count );
			
			for ( int i = 0; i < alSrc.Count; i++ )
			{
				object o = alSrc[i];
				// Nulls are kept in place, so surviving items stay in source order.
				if ( o == null )
				{
					alDst.Add( null );
					continue;
				}
					
				// Nested collections are rejected, except byte[] and char[]. Those two fall
				// through to ICloneable below, and Array.Clone copies them element by element.
				ICollection iSrc = alSrc[i] as ICollection;
				if ( iSrc != null )
				{
					if ( ! ( o is byte[] || o is char[] ) )
						throw new ArgumentException( "The ArrayList cannot contains collections on itself.", "alSrc" );
				}
				
				ICloneable cSrc = alSrc[i] as ICloneable;
				if ( cSrc != null )
				{
					alDst.Add( cSrc.Clone() );
					continue;
				}

				// A reference type that is neither a collection nor cloneable is not added, so the
				// copy can hold fewer items than alSrc.
				Type t = o.GetType();
				if ( ! t.IsValueType )
					continue;

				// If I reached this point, then I have a ValueType that should be copied

				switch( t.Name )
				{
					// The type is matched by its simple name, and each listed primitive or struct
					// is unboxed and boxed again. Any other value type, such as an enum, reaches
					// the default case and throws.
					case "Boolean":
						alDst.Add( (bool) o );
						break;
					case "Byte":
						alDst.Add( (byte) o );
						break;
					case "SByte":
						alDst.Add( (sbyte) o );
						break;
					case "Char":
						alDst.Add( (char) o );
						break;
					case "Int16":
						alDst.Add( (short) o );
						break;
					case "UInt16":
						alDst.Add( (ushort) o );
						break;
					case "Int32":
						alDst.Add( (int) o );
						break;
					case "UInt32":
						alDst.Add( (uint) o );
						break;
					case "Int64":
						alDst.Add( (long) o );
						break;
					case "UInt64":
						alDst.Add( (ulong) o );
						break;
					case "Double":
						alDst.Add( (double) o );
						break;
					case "Decimal":
						alDst.Add( (decimal) o );
						break;
					case "Single":
						alDst.Add( (float) o );
						break;
					case "DateTime":
						alDst.Add( (DateTime) o );
						break;
					case "Guid":
						alDst.Add( (Guid) o );
						break;
					default:
						throw new ArgumentException( "Invalid Value Type: " + t.Name, "alSrc" );
				}			
			}	
		
			return alDst;
		}

		/// <summary>
		/// Quickier than the System.Linq version of Intersect 
		/// because alDst starts at full size.
		/// </summary>
		/// <param name="al1"></param>
		/// <param name="al2"></param>
		/// <returns></returns>
		public static ArrayList Intersect( ArrayList al1, ArrayList al2 )
		{
			// A null or empty input yields the shared read-only EmptyArray rather than a new list.
			if ( al1 == null || al2 == null )
				return EmptyArray;
			int n1 = al1.Count;
			if ( n1 == 0 )
				return EmptyArray;
			int n2 = al2.Count;
			if ( n2 == 0 )
				return EmptyArray;

			// At most Math.Min(n1, n2) items can match when al1 has no repeats, so this presizes
			// the result without growing.
			int nMax = Math.Min( n1, n2 );
			ArrayList alDst = new ArrayList( nMax );

			for ( int i = 0; i < n1; i++ )
			{
				object o = al1[i];
				// Matching uses Equals through a linear scan, giving O(n1*n2) work. Order and
				// repeats follow al1, so [1,1,2] with [1] gives [1,1].
				if ( al2.Contains( o ) )
					alDst.Add( o );
			}

			return alDst;
		}
		
		/// <summary>
		/// Checks if the arraylist contains a specified string.  Not case sensitive.
		/// </summary>
		/// <param name="al"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool Contains( ArrayList al, string value )
		{
			if ( al == null )
				return false;

			// Each element is cast to string, so a non-string element throws InvalidCastException.
			foreach ( string s in al )
			{
				if ( StringUtils.Compare( s, value ) )
					return true;
			}
			return false;
		}
		
		public static ArrayList IntersectString( ArrayList al1, ArrayList al2 )
		{
			if ( al1 == null || al2 == null )
				return EmptyArray;
			int n1 = al1.Count;
			if ( n1 == 0 )
				return EmptyArray;
			int n2 = al2.Count;
			if ( n2 == 0 )
				return EmptyArray;

			int nMax = Math.Min( n1, n2 );
			ArrayList alDst = new ArrayList( nMax );

			for ( int i = 0; i < n1; i++ )
			{
				object o = al1[i];
				// A non-string element in al1 throws on this cast.
				if ( Contains( al2, (string) o ) )
					alDst.Add( o );
			}

			return alDst;
		}

		/// <summary>
		/// Quickier than the System.Linq version of Union
		/// </summary>
		/// <param name="al1"></param>
		/// <param name="al2"></param>
		/// <returns></returns>
		public static ArrayList Union( ArrayList al1, ArrayList al2 )
		{
			// Two nulls give null here, unlike Intersect, which returns EmptyArray.
			if ( al1 == null )
			{
				if ( al2 == null )
					return null;
				return new ArrayList( al2 );
			}
			if ( al2 == null )
			{
				return new ArrayList( al1 );
			}
			int n1 = al1.Count;
			// When one side is empty, the other is copied unchanged with its own repeats kept. For
			// example, [1,2,2] with an empty list gives [1,2,2].
			if ( n1 == 0 )
				return new ArrayList( al2 );
			int n2 = al2.Count;
			if ( n2 == 0 )
				return new ArrayList( al1 );

			ArrayList alDst = new ArrayList( n1 + n2 );
			int i;

			// Each candidate is checked against the growing result, so repeats within either input
			// are dropped. For example, [1,2,2] with [2,3] gives [1,2,3]. The cost grows with the
			// square of n1+n2.
			for ( i = 0; i < n1; i++ )
			{
				object o = al1[i];
				if ( alDst.Contains( o ) )
					continue;
				alDst.Add( o );
			}
			
			for ( i = 0; i < n2; i++ )
			{
				object o = al2[i];
				if ( alDst.Contains( o ) )
					continue;
				alDst.Add( o );
			}

			return alDst;
		}

		public static ArrayList UnionString( ArrayList al1, ArrayList al2 )
		{
			if ( al1 == null )
			{
				if ( al2 == null )
					return null;
				return new ArrayList( al2 );
			}
			if ( al2 == null )
			{
				return new ArrayList( al1 );
			}
			int n1 = al1.Count;
			if ( n1 == 0 )
				return new ArrayList( al2 );
			int n2 = al2.Count;
			if ( n2 == 0 )
				return new ArrayList( al1 );

			ArrayList alDst = new ArrayList( n1 + n2 );
			int i;

			for ( i = 0; i < n1; i++ )
			{
				object o = al1[i];
				// Matching goes through StringUtils.Compare rather than Equals, so each element
				// must be a string or null.
				if ( Contains( alDst, (string) o ) )
					continue;
				alDst.Add( o );
			}
			
			for ( i = 0; i < n2; i++ )
			{
				object o = al2[i];
				if ( Contains( alDst, (string) o ) )
					continue;
				alDst.Add( o );
			}

			return alDst;
		}

		/// <summary>
		/// Quickier than the System.Linq version of Except
		/// </summary>
		/// <param name="master"></param>
		/// <param name="toExclude"></param>
		/// <returns></returns>
		public static ArrayList Exclusion( ArrayList master, ArrayList toExclude )
		{
			// A null or empty master gives the shared EmptyArray. A null or empty toExclude gives
			// a writable copy of master.
			int n = master == null ? 0 : master.Count;
			if ( master == null || n == 0 )
				return EmptyArray;

			if ( toExclude == null || toExclude.Count == 0 )
				return new ArrayList( master );

			ArrayList alDst = new ArrayList( n );

			// Master order and repeats are preserved, and any item Equal to something in toExclude
			// is skipped.
			for ( int i = 0; i < n; i++ )
			{
				object o = master[i];
				if ( toExclude.Contains( o ) )
					continue;
				alDst.Add( o );
			}

			return alDst;
		}

		public static ArrayList ExclusionString( ArrayList master, ArrayList toExclude )
		{
			int n = master == null ? 0 : master.Count;
			if ( master == null || n == 0 )
				return EmptyArray;

			if ( toExclude == null || toExclude.Count == 0 )
				return new ArrayList( master );

			ArrayList alDst = new ArrayList( n );

			for ( int i = 0; i < n; i++ )
			{
				object o = master[i];
				// Same as Exclusion, but membership goes through StringUtils.Compare.
				if ( Contains( toExclude, (string) o ) )
					continue;
				alDst.Add( o );
			}

			return alDst;
		}

		/// <summary>
		/// Works with two arrays of unsorted values.
		/// </summary>
		/// <param name="al1"></param>
		/// <param name="al2"></param>
		/// <returns></returns>
		public static bool CompareUnordered( ArrayList al1, ArrayList al2 )
		{
			int n1 = 0;
			int n2 = 0;

			// Null is treated as length zero, so null and an empty list compare equal.
			if ( al1 != null )
				n1 = al1.Count;
			if ( al2 != null )
				n2 = al2.Count;
			if ( n1 != n2 )
				return false;
			if ( n1 == 0 )
				return true;

			// Each al2 slot can be paired once, so repeat counts must match. For [1,1,2] against
			// [1,2,2], the first 1 takes slot 0, the second 1 finds no partner, and the method
			// returns false.
			bool[] matched = new bool[n2];
			for ( int i1 = 0; i1 < n1; i1++ )
			{
				object o1 = al1[i1];
				bool found = false;
				for ( int i2 = 0; i2 < n2; i2++ )
				{
					if ( matched[i2] )
						continue;
					object o2 = al2[i2];
					if ( o1 == null )
					{
						if ( o2 == null )
						{
							found = true;
							matched[i2] = true;
							break;
						}
					}
					else
					{
						if ( o1.Equals(o2) )
						{
							found = true;
							matched[i2] = true;
							break;
						}
					}
				}
				if ( !found )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Works with two arrays of unsorted values.
		/// </summary>
		/// <param name="a1"></param>
		/// <param name="a2"></param>
		/// <returns></returns>
		public static bool CompareUnordered( Array a1, Array a2 )
		{
			// A null array and an empty array are treated as equal.
			if ( a1 == null || a1.Length == 0 )
			{
				return a2 == null || a2.Length == 0;
			}
			else if ( a2 == null || a2.Length == 0 )
				return false;

			if ( a1.Length != a2.Length )
				return false;

			// The lengths are already equal here, so the limit covers every element.
			return CompareUnordered( a1, a2, a1.Length );
		}

		/// <summary>
		/// Works with two arrays of unsorted values.
		/// Only compare to a maxCount of elements.
		/// </summary>
		/// <param name="a1"></param>
		/// <param name="a2"></param>
		/// <param name="maxCount"></param>
		/// <returns></returns>
		public static bool CompareUnordered( Array a1, Array a2, int maxCount )
		{
			int n1 = 0;
			int n2 = 0;

			if ( a1 != null )
				n1 = a1.Length;
			if ( a2 != null )
				n2 = a2.Length;
			// Only the first maxCount elements of each array take part. For example, [1,2,3] and
			// [2,1,9] with maxCount 2 give true.
			if ( n1 > maxCount )
				n1 = maxCount;
			if ( n2 > maxCount )
				n2 = maxCount;
			if ( n1 != n2 )
				return false;
			if ( n1 == 0 )
				return true;

			// Paired slots are marked here, with the same multiplicity rule as the ArrayList
			// overload.
			bool[] matched = new bool[n2];
			for ( int i1 = 0; i1 < n1; i1++ )
			{
				object o1 = a1.GetValue(i1);
				bool found = false;
				for ( int i2 = 0; i2 < n2; i2++ )
				{
					if ( matched[i2] )
						continue;
					object o2 = a2.GetValue(i2);
					if ( o1 == null )
					{
						if ( o2 == null )
						{
							found = true;
							matched[i2] = true;
							break;
						}
					}
					else
					{
						if ( o1.Equals(o2) )
						{
							found = true;
							matched[i2] = true;
							break;
						}
					}
				}
				if ( !found )
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Works with two arrays of ordered values.
		/// </summary>
		/// <param name="al1"></param>
		/// <param name="al2"></param>
		/// <returns></returns>
		public static bool CompareOrdered( ArrayList al1, ArrayList al2 )
		{
			int n1 = 0;
			int n2 = 0;

			// Null counts as empty, and after that the elements are compared pairwise by position.
			if ( al1 != null )
				n1 = al1.Count;
			if ( al2 != null )
				n2 = al2.Count;
			if ( n1 != n2 )
				return false;
			if ( n1 == 0 )
				return true;

			for ( int i = 0; i < n1; i++ )
			{
				object o1 = al1[i];
				object o2 = al2[i];
				// Two nulls at the same index count as equal.
				if ( o1 == null )
				{
					if ( o2 != null )
						return false;
				}
				else
				{
					if ( !o1.Equals(o2) )
						return false;
				}
			}
			return true;
		}

		#region DoPagination
		/// <summary>
		/// Clamps curPage into the valid range and writes it back to the caller. The maxPages out
		/// value receives the page count.
		/// </summary>
		public static ArrayList DoPagination( ArrayList entries, int rpp, ref int curPage, out int maxPages )
		{
			maxPages = 0;

			// The rpp check runs only in debug builds, so a zero rpp fails at the division below.
			Debug.Assert( rpp > 0 );

			if ( entries == null )
				return null;
			// For an empty list, maxPages stays 0 and curPage is left as passed.
			if ( entries.Count == 0 )
				return ArrayList.ReadOnly( entries );

			Debug.Assert( entries != null );
			// This is a ceiling division. With 25 entries and rpp 10, maxPages is 3.
			maxPages = 1 + ( entries.Count - 1 ) / rpp;
			// With curPage 5 it is clamped to 2. Then iFirst is 20, and iLast is cut from 30 to
			// 25, so five items come back.
			if ( curPage >= maxPages )
				curPage = maxPages - 1;
			if ( curPage < 0 )
				curPage = 0;

			int iFirst = curPage * rpp;
			int iLast = iFirst + rpp;
			if ( iLast > entries.Count )
				iLast = entries.Count;

			// GetRange returns a view over entries, not a copy. Wrapping it keeps callers from
			// writing through that view.
			return ArrayList.ReadOnly( entries.GetRange( iFirst, iLast - iFirst ) );
		}
		#endregion

		/// <summary>
		/// Remove the duplicate values in a sorted array of strings.
		/// </summary>
		/// <param name="al"></param>
		public static void RemoveSortedStringsDuplicate( ArrayList al )
		{
			if ( al == null || al.Count <= 1 )
				return;

			// Only neighbours are compared, so duplicates are removed only if the list is sorted
			// consistently with StringUtils.Compare.
			for ( int i = 0; i < al.Count - 1; i++ )
			{
				string s1 = (string) al[i];
				string s2 = (string) al[i+1];
				if ( StringUtils.Compare( s1, s2 ) )
				{
					al.RemoveAt( i );
					// Stepping back re-checks the same index, because the next element has shifted
					// into it. With ["a","a","a"] this removes twice and leaves ["a"].
					i -= 1;
				}
			}
		}

		/// <summary>
		/// Sort an array list and remove any duplicate values.
		/// </summary>
		/// <param name="al"></param>
		public static void RemoveDuplicatesAndSort( ArrayList al )
		{
			if ( al == null || al.Count <= 1 )
				return;

			// Sort uses each element's IComparable implementation, so mixed or non-comparable
			// types make it throw.
			al.Sort();

			for ( int i = 0; i < al.Count - 1; i++ )
			{
				object o1 = al[i];
				object o2 = al[i+1];
				// Equal neighbours are collapsed using the same step-back pattern as the string
				// version.
				if ( o1.Equals( o2 ) )
				{
					al.RemoveAt( i );
					i -= 1;
				}
			}
		}

		/// <summary>
		/// Reorder allValues so that every biasValue that also exists in allValues comes first,
		/// in the order of biasValues, followed by the remaining values in their original order.
		/// </summary>
		/// <param name="allValues"></param>
		/// <param name="biasValues"></param>
		/// <returns></returns>
		public static ArrayList SortIntWithBias( ArrayList allValues, ArrayList biasValues )
		{
			// In these cases the caller's own list is returned, not a copy.
			if ( allValues == null || allValues.Count <= 1 || biasValues == null || biasValues.Count == 0 )
				return allValues;

			int n = allValues.Count;
			byte[] confirmed = new byte[n];
			ArrayList dstValues = new ArrayList( n );

			foreach ( object bv in biasValues )
			{
				// IndexOf finds only the first occurrence, so later duplicates in allValues stay
				// in the tail. A value repeated in biasValues is added once per repeat. For
				// example, allValues [5,7,9] with biasValues [9,5] gives [9,5,7].
				int i = allValues.IndexOf( bv );
				if ( i >= 0 )
				{
					dstValues.Add( bv );
					confirmed[i] = 1;
				}
			}

			int i2;
			// The unmarked values are appended in their original order.
			for ( i2 = 0; i2 < n; i2++ )
			{
				if ( confirmed[i2] == 0 )
					dstValues.Add( allValues[i2] );
			}
	
			return dstValues;
		}

		public static ArrayList ReadOnly( ArrayList al )
		{
			// The caller's list is trimmed in place. The returned wrapper reflects any later
			// changes made to al.
			al.TrimToSize();
			return ArrayList.ReadOnly( al );
		}

		/// <summary>
		/// Randomize the objects in an ArrayList
		/// </summary>
		/// <param name="al"></param>
		/// <returns></returns>
		public static ArrayList Randomize( ArrayList al )
		{
			// An empty or null input returns the shared EmptyArray. A single item returns a new
			// copy.
			if ( al == null || al.Count == 0 )
				return EmptyArray;
			if ( al.Count == 1 )
				return new ArrayList(al);

			// The caller's list is left untouched, and items are drawn from this working copy
			// instead.
			ArrayList alSrc = new ArrayList(al);
			ArrayList alDst = new ArrayList(al.Count);

			Random r = new Random();
			while ( alSrc.Count > 0 )
			{
				// Each step picks uniformly among the items left and removes the chosen one, so
				// every item appears exactly once in alDst.
				int i = r.Next( 0, alSrc.Count );
				alDst.Add( alSrc[i] );
				alSrc.RemoveAt(i);
			}

			return alDst;
		}
	}
}
