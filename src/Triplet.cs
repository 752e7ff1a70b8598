/*
 * Holds three arbitrary objects and converts them to and from delimited text, using
 * StringUtils.EncodeCString and UnencodeCString so that tabs and line breaks inside a value cannot
 * be taken for field separators. The fields are set only by the constructors or by
 * DeserializeTabDelimited, and the properties expose them read-only. Equality checks all three
 * fields, while ordering through CompareTo or the shared FirstComparer looks at First alone. Clone
 * deep-copies those fields that implement ICloneable.
 */
using System;
using System.Collections;

namespace SelnoVan {
	/* A class that holds 3 values */
	
	public class Triplet : ICloneable, IComparable {
		
		private object _First;
		private object _Second;
		private object _Third;
		
		public Triplet() {
		}		
			
		public Triplet(object first, object second, object third) {
			_First = first;
			_Second = second;
			_Third = third;
		}

		public Triplet(object first, object second) {
			_First = first;
			_Second = second;
			_Third = null;
		}
		
		public string SerializeTabDelimited() {
			// A null field is written as an empty field, so after a round trip through
			// DeserializeTabDelimited it comes back as "" rather than null.
			return (_First == null ? "" : StringUtils.EncodeCString(_First.ToString())) + '\t' +
				(_Second == null ? "" : StringUtils.EncodeCString(_Second.ToString())) + '\t' +
				(_Third == null ? "" : StringUtils.EncodeCString(_Third.ToString()));
		}

		public string SerializeSemiColonDelimited() {
			// String concatenation turns null fields into empty text, and no escaping is applied
			// here.
			return _First + ";" + _Second + ";" + _Third;
		}

		/// <summary>
		/// Null matches only null; otherwise this instance's field's Equals decides, field by
		/// field.
		/// </summary>
		public override bool Equals(Object obj) {
			if (!(obj is Triplet))
				return false;
			
			Triplet t = (Triplet)obj;
			
			if (_First == null) {
			    if (t._First != null)
				    return false;
			} else if (!this._First.Equals(t._First))
			    return false;
			
			if (_Second == null) {
			    if (t._Second != null)
				    return false;
			} else if (!this._Second.Equals(t._Second))
			    return false;

			if (_Third == null) {
			    if (t._Third != null)
				    return false;
			} else if (!this._Third.Equals(t._Third))
			    return false;
			
			return true;
		}

		public override int GetHashCode() {
			int num = 0;
			
			if (_First != null)
				num = _First.GetHashCode();
			if (_Second!=null)
				num ^= _Second.GetHashCode()<<12;
			if (_Third!=null)
				num ^= _Third.GetHashCode()<<12;

			return num;
		}
		
		public override string ToString() {
			return (_First != null ? _First.ToString() : "(null)") + ":" + (_Second != null ? _Second.ToString() : "(null)") + ":" + (_Third != null ? _Third.ToString() : "(null)");
		}
		
		/// <summary>
		/// Each field ends at the next tab, CR or LF, or at the end of the line. For "a\tb", the
		/// fields are "a" and "b", and the third becomes "" because end already equals start past
		/// the line's end. All results are strings, not the original object types.
		/// </summary>
		public static Triplet DeserializeTabDelimited(string line) {
			Triplet triplet = new Triplet();
			int len = line.Length;
			int start = 0;
			int end = 0;

			for (int i = 0; i < 3; ++i) {
				while (end < len) {
					char c = line[end];
					if ("\t\n\r".IndexOf(c) > -1) // not using (c == '\t' || c == '\n' || c == '\r') to avoid branch dependency
						break;
					++end;
				}
				
				string s = (start == end) ? "" : line.Substring(start, end - start);

				switch (i) {
                                case 0:

                                        triplet._First = StringUtils.UnencodeCString(s);
                                        break;
                                case 1:
                                        triplet._Second = StringUtils.UnencodeCString(s);
                                        break;
                                case 2:
                                        triplet._Third = StringUtils.UnencodeCString(s);
                                        break;
				}
				
				// Stepping past the line's end is harmless, because the while guard stops further
				// reads and later fields become "".
				++end;  // skip \t, \r or \n
				start = end; // begin next field
			}
			return triplet;
		}
		
		public object First {
			get { return _First; }
		}
		
		public object Second {
			get { return _Second; }
		}
		
		public object Third {
			get { return _Third; }
		}
		
		public object Clone() {
			// MemberwiseClone shares every reference; the steps below replace only the fields
			// whose objects can clone themselves.
			Triplet copy = (Triplet)this.MemberwiseClone();
			
			if (_First != null) {
				ICloneable obj = _First as ICloneable;
				if (obj != null)
					copy._First = obj.Clone();
			}			
				
			if (_Second != null) {
				ICloneable obj = _Second as ICloneable;
				if (obj != null)
					copy._Second = obj.Clone();
			}

			if (_Third != null) {
				ICloneable obj = _Third as ICloneable;
				if (obj != null)
					copy._Third = obj.Clone();
			}
			
			return copy;
		}

		/// <summary>
		/// Only First decides the order. A null First equals another null First and sorts before a
		/// non-null one.
		/// </summary>
		public int CompareTo(object y) {
			Triplet yTriplet = y as Triplet;
			if (yTriplet == null)
				return -1;
			
			if (_First == null) {
				if (yTriplet._First == null)
					return 0;
				else
					return -1;
			} else {
				IComparable icomp = _First as IComparable;
				return icomp.CompareTo(yTriplet._First);
			}
		}
		
		/// <summary>
		/// The single shared instance orders null triplets before non-null ones, then applies the
		/// same First-only rule as CompareTo.
		/// </summary>
		public static FirstComparerClass FirstComparer = new FirstComparerClass();
		public class FirstComparerClass : IComparer {
			public int Compare(object x, object y) {
				if (x == null) {
					if (y == null)
						return 0;
					else
						return -1;
				} else if (y == null)
					return 1;
				
				Triplet xTriplet = (Triplet)x;
				Triplet yTriplet = (Triplet)y;
				
				if (xTriplet._First == null) {
					if (yTriplet._First == null)
						return 0;
					else
						return -1;
				} else {
					IComparable icomp = xTriplet._First as IComparable;
					return icomp.CompareTo(yTriplet._First);
				}
			}
		}
	}
}	
