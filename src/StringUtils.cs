using System;
using System.Collections;
using System.Text;

namespace SelnoVan {
	/// <summary>
	/// Class that has useful code for manipulating strings.
	/// </summary>
	public class StringUtils {

		const string _lorem_ipsum = "Lorem ipsum dolor sit amet, consec tetur adipi sicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum. Cras sit amet dolor. Fusce ultrices. Fusce vitae nisl elementum nulla porta nonummy. Maecenas vel nunc. Proin sagittis erat ornare libero. Nam commodo. Donec varius convallis erat. Sed at enim. Praesent ac nulla. Sed diam erat, ullamcorper sit amet, bibendum egestas, hendrerit et, pede. Suspendisse id eros. Fusce augue ipsum, laoreet eget, tincidunt sed, viverra vel, est. Suspendisse vehicula tincidunt enim. Curabitur justo sem, ullamcorper a, sodales ut, adipiscing sollicitudin, est turpis duis.";

		/// <summary>
		/// Checks to see if <var>val</var> has a value, ie, it is not null and not all whitespace.
		/// </summary>
		/// <returns>False if <var>val</var> is null or entirely whitespace.</returns>
		static public bool HasValue(string val) {
			if (val == null || val.Length == 0)
				return false;
				
			foreach (char c in val) {
				if (! char.IsWhiteSpace(c))
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Encodes a string as a C-style escaped string suitable for storing in our text-based file formats.
		/// </summary>
		/// <param name="val">The string to encode</param>
		/// <returns>An encoded string</returns>
		static public string EncodeCString(string val) {
			
			if (val == null || val.Length == 0)
				return val;
			
			int n = val.Length;
			// Assume room for 5% encoding overhead, plus a constant buffer
			StringBuilder sb = new StringBuilder(21*n/20+16);
			
			// Optimization: Accumulate a span of unscanned "pristine" chars within the string,
			// then append that span at once into the StringBuilder
			
			int spanStart = 0;  // First character of each unscanned "pristine" span in the source string
			int i;
			for (i = 0; i < n; i++) {
				char c = val[i];
				string entity;
				switch (c)
				{
				case '\\':
					entity = "\\\\";
					break;
				case '\t':
					entity = "\\t";
					break;
				case '\n':
					entity = "\\n";
					break;
				case '\r':
					entity = "\\r";
					break;
				// Characters needing no escape are not copied one by one; they are copied as one
				// span when the next escape is hit or at the end.
				default:
					// Any other control character below 32 is dropped, so it does not survive a
					// round trip.
					if (c < 32) {
						entity = "";
					}
					else
						continue;
					break;
				}

				// Append any "uninteresting" characters that we skipped since the last entity, if any
				if (i > spanStart)
					sb.Append(val, spanStart, i-spanStart);

				// Append the encoded entity
				sb.Append(entity);

				// The next span starts right after the character that was just replaced.
				spanStart = i + 1;
			}
			// Append any leftover "uninteresting" characters at the end
			if (i > spanStart)
			  sb.Append(val, spanStart, i - spanStart);

			return sb.ToString();
		}

		/// <summary>
		/// Undoes the encoding done by <see cref="EncodeCString"/>
		/// </summary>
		/// <param name="val">The encoded string</param>
		/// <returns>The decoded string</returns>
		static public string UnencodeCString (string val) {
			if (val == null || val.Length < 1)
				return val;

			int n = val.Length;
			// A backslash at this index has no character after it, so it is copied through as is.
			int lastPosNotToRead = n-1;    // We will be looking at this character and its successor
			// there will be no escape sequences indicated by an initial backslash in the last position, or in any position after that
			StringBuilder sb = new StringBuilder(n);
			int spanStart = 0; // First character of each unscanned "pristine" span in the source string

			int i;
			for (i=0; i < n; i++) {
				char c = val[i];
				
				if (c != '\\')
					continue;
				
				// Transfer accummulated span
				if (i > spanStart) {
					sb.Append(val, spanStart, i - spanStart);
					// After the span is copied, spanStart points at this backslash, so a trailing
					// lone backslash is still appended after the loop.
					spanStart = i;
				}
					
				// a backslash in the last position cannot start an escape sequence
				if (i >= lastPosNotToRead) // >= because we are about to encounter an escape sequence requiring 2 chars
					break;
			
				// Figure out which two-char escape sequence comes after this backslash
				++i;  // Move onto the second char because we know the current char is \
				
				// Here's the escapes we handle:
				// \n - linefeed
				// \r - carraige return
				// \t - horizontal tab
				// \\ - backslash
				// \s - semicolon - now dead
				
				switch (val[i])
				{case 'n':
						sb.Append('\n');
						break;
				 case 'r':
						sb.Append('\r');
						break;
				 case 't':
					 sb.Append('\t');
					 break;
				 case '\\':
					 sb.Append('\\');
					 break;
				 // "\s" decodes to nothing. Any other unknown escape is also dropped, backslash
				 // and character both, because spanStart moves past it.
				 case 's':
					 break;
				}
				
				// zero out span position beyond the escape sequence
				spanStart = i + 1;
			} // end for each character in the source string

			// if there's a span right at the end of the string, transfer it, too
			if (n > spanStart)
			  sb.Append(val, spanStart, n-spanStart);

			return sb.ToString();
		}
		
		static public bool HasLowerCase(string str) {
			if (str == null || str.Length == 0)
				return false;
			
			foreach (char c in str)
				if (char.IsLower(c))
					return true;
			
			return false;
		}

		static public bool HasUpperCase(string str) {
			if (str == null || str.Length == 0)
				return false;
			
			foreach (char c in str)
				if (char.IsUpper(c))
					return true;
			
			return false;
		}

		/// <summary>
		/// Characters after which TruncateLink may cut a link.
		/// </summary>
		static private char[] _linkTruncChars = "&/\\ ".ToCharArray();
		/// <summary>
		/// Trims leading and trailing whitespace from the specified string.
		/// </summary>
		/// <param name="str">String to trim</param>
		/// <returns>The trimmed string, or null if nothing is left</returns>
		static public string Trim(string str) {
			if (str == null)
				return null;
			// Unlike string.Trim, a blank result becomes null, so callers can test for null alone.
			str = str.Trim();
			if (str.Length == 0)
				return null;
			return str;
		}

		static public string Trim(string str, string defaultText) {
			str = Trim(str);
			if (str == null)
				return defaultText;
			return str;
		}

		static public string TrimLower(string str) {
			if (str == null)
				return null;
			str = str.Trim();
			if (str.Length == 0)
				return null;
			return str.ToLower();
		}

		static public string TrimLower(string str, string defaultText) {
			str = TrimLower(str);
			if (str == null)
				return defaultText;
			return str;
		}

		static public int IndexOfNonWhiteSpace(string str) {
			
			if (str == null || str.Length == 0)
				return -1;
			
			for (int i=0; i < str.Length; i++) {
				if (! char.IsWhiteSpace(str[i]))
					return i;
			}
			
			return -1;
		}

		static public int IndexOfNonWhiteSpace(string str, int start) {
			
			if (str == null || str.Length == 0)
				return -1;
			
			if (start >= str.Length)
				return -1;
			
			for (int i=start; i < str.Length; i++) {
				if (! char.IsWhiteSpace(str[i]))
					return i;
			}
			
			return -1;
		}
		
		static public int IndexOfNonWhiteSpace(string str, int start, int count) {
			
			if (str == null || str.Length == 0)
				return -1;
			
			if (start >= str.Length)
				return -1;
			
			if (count <= 0)
				return -1;
			
			// start + count can overflow for a very large count; a negative start makes str[i]
			// throw.
			int end = start + count;
			if (end > str.Length)
				end = str.Length;
			
			for (int i=start; i < end; i++) {
				if (! char.IsWhiteSpace(str[i]))
					return i;
			}
			
			return -1;
		}

		static public int IndexOfWhiteSpace(string str) {
			
			if (str == null || str.Length == 0)
				return -1;
			
			for (int i=0; i < str.Length; i++) {
				// Control characters count as breaks here and in the two-argument overload, but
				// not in the three-argument overload below.
				if (char.IsWhiteSpace(str[i]) || char.IsControl(str[i]))
					return i;
			}
			
			return -1;
		}

		static public int IndexOfWhiteSpace(string str, int start) {
			
			if (str == null || str.Length == 0)
				return -1;
			
			if (start >= str.Length)
				return -1;
			
			for (int i=start; i < str.Length; i++) {
				if (char.IsWhiteSpace(str[i]) || char.IsControl(str[i]))
					return i;
			}
			
			return -1;
		}

		static public int IndexOfWhiteSpace(string str, int start, int count) {
			
			if (str == null || str.Length == 0)
				return -1;
			
			if (start >= str.Length)
				return -1;
			
			if (count <= 0)
				return -1;
			
			int end = start + count;
			if (end > str.Length)
				end = str.Length;
			
			for (int i=start; i < end; i++) {
				if (char.IsWhiteSpace(str[i]))
					return i;
			}

			return -1;
		}
		
		static public void ArrayToLower(ArrayList al) {
			if (al == null || al.Count == 0)
				return;
			
			for (int i=0; i<al.Count; i++) {
				string str = (string)al[i];
				if (str == null || str.Length == 0)
					continue;
				al[i] = str.ToLower();
			}
		}
		
		/// <summary>
		/// Compare the two strings, disregarding case and ignoring nulls.  This method is guaranteed to
		/// not throw an exception.
		/// <br/>
		/// If both strings are null, this method returns true.  If one string is null and
		/// the other is not, this method returns false.  Otherwise, the value of
		/// String.Compare is returned.
		/// </summary>
		/// <param name="str1">First string</param>
		/// <param name="str2">Second string</param>
		/// <returns>True if the strings are equal</returns>
		static public bool Compare(string str1, string str2) {
			// If both are null this returns true; if only one is null it returns false. A null
			// never reaches String.Compare.
			if (str1 == null) {
				if (str2 == null)
					return true;
			} else if (str2 == null)
				return false;

			return String.Compare(str1, str2, true) == 0;
		}
		
		static public bool CompareIgnoreWhitespace(string str1, string str2) {
			if (str1 == null) {
				return str2 == null;
			} else if (str2 == null)
				return false;
			
			StringBuilder sb = new StringBuilder(str1);
			sb.Replace(" ", "");
			sb.Replace("\t", "");
			sb.Replace("\r", "");
			sb.Replace("\n", "");
			str1 = sb.ToString();
			
			// The builder is cleared and reused for the second string.
			sb.Remove(0, sb.Length);
			sb.Append(str2);
			sb.Replace(" ", "");
			sb.Replace("\t", "");
			sb.Replace("\r", "");
			sb.Replace("\n", "");
			str2 = sb.ToString();

			return String.Compare(str1, str2, true) == 0;
		}
		
		/// <summary>
		/// Checks to see if the string <var>strFull</var> begins with the string <var>strStart</var>,
		/// disregarding case.  This method is guaranteed to not throw an exception.
		/// <br/>
		/// If either strings is null, this method returns false.  Else, the value of
		/// String.Compare is returned.
		/// </summary>
		/// <returns>True if <var>strFull</var> begins with <var>strStart</var>.</returns>
		static public bool StartsWith(string strFull, string strStart) {
			if (strFull == null || strStart == null) {
				return false;
			}
			int count = strStart.Length;
			if (count > strFull.Length)
				return false;
			return String.Compare(strFull, 0, strStart, 0, count, true) == 0;
		}
		
		/// <summary>
		/// Checks to see if the string <var>strFull</var> ends with the string <var>strEnd</var>,
		/// disregarding case.  This method is guaranteed to not throw an exception.
		/// <br/>
		/// If either strings is null, this method returns false.  Else, the value of
		/// String.Compare is returned.
		/// </summary>
		/// <returns>True if <var>strFull</var> ends with <var>strEnd</var>.</returns>
		static public bool EndsWith(string strFull, string strEnd) {
			if (strFull == null || strEnd == null)
				return false;
			
			int count = strEnd.Length;
			// For example "photo.JPG" with ".jpg": start = 9 - 4 = 5, and the comparison ignores
			// case.
			int start = strFull.Length - count;
			
			if (start < 0)
				return false;
			
			return String.Compare(strFull, start, strEnd, 0, count, true) == 0;
		}
		
		/// <summary>
		/// Truncates a link by removing the http:// that is found at the start of most links
		/// and then chopping off the rest of <var>link</var> at <var>maxChars</var> (adding
		/// ellipsis).
		/// </summary>
		/// <param name="link">The link to truncate</param>
		/// <param name="maxChars">The maximum length of the final string</param>
		/// <returns>A truncated link.</returns>
		static public string TruncateLink(string link, int maxChars) {
			if (link == null || link.Length == 0)
				return link;
			// Only lower-case schemes are removed, since string.StartsWith is case-sensitive here.
			if (link.StartsWith("http://"))
				link = link.Substring(7);
			else if (link.StartsWith("https://"))
				link = link.Substring(8);

			// The floor of 16 keeps maxChars - 15 at 1 or more, so the search count below is
			// valid.
			if (maxChars < 16)
				maxChars = 16;
			
			if (link == null || link.Length <= maxChars)
				return link;
			
			// First try to break off the link after one of our special characters
			int breaker = link.LastIndexOfAny(_linkTruncChars, maxChars, maxChars - 15);
			if (breaker == -1)
				return link.Substring(0, maxChars) + "...";
			return link.Substring(0, breaker + 1) + "...";
		}
		
		/// <summary>
		/// Trims the phrase so that it is no longer than <var>maxChars</var> but does not break any words.
		/// Notice that the length of the phrase will be at least 50% of maxChars, if not <var>maxChars</var>
		/// -3.
		/// <br/>
		/// As a special condition, if there is not enough room to add even one word to the resulting
		/// string, we return <var>maxChars</var>-3 characters with an ellipsis.
		/// </summary>
		/// <param name="phrase">Phrase to trim</param>
		/// <param name="maxChars">Maximum length of resulting string</param>
		/// <returns>A trimmed phrase</returns>
		static public string TruncatePhrase(string phrase, int maxChars) {
			// The floor of 8 leaves room for at least 5 characters plus the ellipsis.
			if (maxChars < 8)
				maxChars = 8;
			
			phrase = Trim(phrase);
			if (phrase == null || phrase.Length <= maxChars)
				return phrase;
			
			int halfChars = maxChars / 2;
			
			int cut = maxChars - 3;
			// Walks back from index maxChars-3, which leaves room for the ellipsis, looking for
			// whitespace, punctuation or a symbol to break on. The result is 'cut' characters
			// plus "...".
			while (cut > halfChars) {
				char c = phrase[cut];
				if (char.IsLetterOrDigit(c)) {
				// We are ok
				} else if (char.IsWhiteSpace(c)) {
					break;
				} else if (char.IsPunctuation(c) || char.IsSeparator(c) || char.IsSymbol(c)) {
					break;
				}
				--cut;
			}
			
			// No break was found in the upper half, so the cut is a hard one at maxChars-3
			// characters, which leaves room for the ellipsis.
			if (cut == halfChars) {
				return phrase.Substring(0, maxChars - 3) + "...";
			}
			
			return phrase.Substring(0, cut) + "...";
		}
		
		
		/// <summary>
		/// Truncates a string by removing correctly handles leading and trailing whitespace
		/// and lopping off any text greater than <var>maxChars</var>, adding an ellipsis
		/// to mark the point of truncation. 
		/// </summary>
		/// <param name="text">String to truncate</param>
		/// <param name="maxChars">Maximum length of the result string</param>
		/// <returns>A possibly truncated string</returns>
		static public string Truncate(string text, int maxChars) {
			text = Trim(text);
			if (text == null)
				return null;
			// The floor of 8 keeps maxChars - 3 positive. The result is exactly maxChars long: for
			// example, 10 gives 7 characters plus "...".
			if (maxChars < 8)
				maxChars = 8;
			if (text.Length <= maxChars)
				return text;

			text = text.Substring(0, maxChars - 3) + "...";
			return text;
		}
		
		/// <summary>
		/// Truncates a string but by removing correctly handles leading and trailing whitespace
		/// and lopping off any text greater than <var>maxChars</var>. This version uses true cold hard truncation, no trailing ellipsis are used
		/// </summary>
		/// <param name="text">String to truncate</param>
		/// <param name="maxChars">Maximum length of the result string</param>
		/// <returns>A possibly truncated string</returns>
		static public string TruncateCold(string text, int maxChars) {
			text = Trim(text);
			if (text == null)
				return null;
			if (maxChars < 1)
				maxChars = 1;
			if (text.Length <= maxChars)
				return text;

			return text.Substring(0, maxChars);
		}
		


		static private char[] _NewLine = new char[]{'\r', '\n'};
		/// <summary>
		/// Splits a string of text into individual lines by splitting on \r and \n.   The array
		/// elements have all whitespace trimmed.  Elements which
		/// are empty after that are not added to the array; thus every element will
		/// have a value.
		/// <br/>
		/// If the string is null, the array returned will actually be ArrayUtils.EmptyArray.
		/// </summary>
		static public ArrayList SplitNewLine(string text) {
			// "\r\n" yields an empty piece between the two characters; Split drops it.
			return Split(text, StringUtils._NewLine);
		}
		
		static private char[] _SemiColon = new char[]{';'};
		static public ArrayList SplitSemiColon(string text) {
			return Split(text, StringUtils._SemiColon);
		}
		
		static private char[] _NewLineSemiColon = new char[]{'\r', '\n', ';'};
		static public ArrayList SplitSemiColonOrNewLine(string text) {
			return Split(text, _NewLineSemiColon);
		}
		
		/// <summary>
		/// Splits a string into elements, using the list of sep characters passed as a parameter.
		/// The values of each element have all whitespace trimmed.  Empty
		/// lines get dropped.
		/// <br/>
		/// If the string is null, the array returned will actually be ArrayUtils.EmptyArray.
		/// </summary>
		static public ArrayList Split(string text, char[] separators) {
			
			if (text == null || text.Length == 0)
				return ArrayUtils.EmptyArray;
			
			string[] rawVals = text.Split(separators);
			if (rawVals == null || rawVals.Length == 0)
				return ArrayUtils.EmptyArray;

			ArrayList al = new ArrayList(rawVals.Length);
			foreach (string s in rawVals) {
				string retVal = Trim(s);
				if (retVal != null)
					al.Add(retVal);
			}
			al.TrimToSize();
			return al;
		}
		
		/// <summary>
		/// Splits a string into elements, using the sep character passed as a parameter.
		/// The values of each element have all whitespace trimmed.  Empty
		/// lines get dropped.
		/// <br/>
		/// If the string is null, the array returned will actually be ArrayUtils.EmptyArray.
		/// </summary>
		static public ArrayList Split(string text, char separator) {
			
			if (text == null || text.Length == 0)
				return ArrayUtils.EmptyArray;
			
			string[] rawVals = text.Split(separator);
			if (rawVals == null || rawVals.Length == 0)
				return ArrayUtils.EmptyArray;

			ArrayList al = new ArrayList(rawVals.Length);
			foreach (string s in rawVals) {
				string retVal = Trim(s);
				if (retVal != null)
					al.Add(retVal);
			}
			al.TrimToSize();
			return al;
		}
		
		static public string Join(string separator, params string[] strings) {
			if (strings == null || strings.Length == 0)
				return "";
			
			if (strings.Length == 1)
				return strings[0];
				
			// The size is only a capacity estimate, where 3 is spare room. The single-element
			// shortcut above returns that element even if it is null or blank, while with more
			// elements blank ones are skipped.
			int length = 3;
			for (int i=0; i < strings.Length; ++i) {
				string str = strings[i];
				if (str == null)
					continue;
				length += str.Length + separator.Length;
			}
			
			StringBuilder sb = new StringBuilder(length);
			for (int i=0; i < strings.Length; ++i) {
				string str = strings[i];
				if (! HasValue(str))
					continue;
				
				if (sb.Length > 0)
					sb.Append(separator);
				sb.Append(str);
			}
			return sb.ToString();
		}

		static public string Join(string separator, ArrayList al) {
			if (al == null || al.Count == 0)
				return "";
			
			// A single element is returned as it is, even when it is blank; a null single element
			// makes ToString throw.
			if (al.Count == 1)
				return al[0].ToString();

			ArrayList nonEmpties = new ArrayList(al.Count);
			int len = 3;
			for (int i=0; i < al.Count; ++i) {
				if (al[i] == null)
					continue;
				string str = al[i].ToString();
				if (! HasValue(str))
					continue;
				nonEmpties.Add(str);
				len += str.Length + separator.Length;
			}
			
			StringBuilder sb = new StringBuilder(len);
			for (int i=0; i < nonEmpties.Count; ++i) {
				string str = (string)nonEmpties[i];	
				if (sb.Length > 0)
					sb.Append(separator);
				sb.Append(str);
			}
			
			return sb.ToString();
		}
		
		static public string JoinSemiColon(params string[] strings) {
			return Join(";", strings);
		}

		static public string JoinSemiColon(IEnumerable strings) {
			StringBuilder sb = new StringBuilder();
			// Nothing is filtered here, and a null or empty entry followed by another adds no
			// separator before that next entry.
			foreach (string s in strings) {
				if (sb.Length != 0)
					sb.Append(";");
				sb.Append(s);
			}
			return sb.ToString();
		}

		static public string NormalizeSemicolons(string s) {
			// Drops empty and blank entries and trims each one. For example " a;;b ; " becomes
			// "a;b".
			return JoinSemiColon(Split(s, ';'));
		}
		
		private static bool IsEmptyString(string obj) { return obj==null || obj==""; }
		static public string[] MakeStringArray(params string[] strings) {
			if (strings == null || strings.Length == 0)
				return new string[0];
			
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>(strings);
			// Only null and "" are removed; strings that are whitespace only are kept.
			list.RemoveAll(IsEmptyString);

			return list.ToArray();
		}
		
		static public string FirstNotEmpty(params string[] strings) {
			if (strings == null || strings.Length == 0)
				return null;
			
			foreach (string str in strings)
				if (HasValue(str))
					return str;
			
			return null;
		}

		static public string CapitalizeFirstLetter(string str) {
			if (str == null || str.Length == 0)
				return str;
			if (str.Length == 1)
				return str.ToUpper();
				
			return char.ToUpper(str[0]) + str.Substring(1);
		}
		
		static public string GetRandomString(int length) {
			if (length == 0)
				return "";
			
			// Takes length+20 characters and then cuts back to the last space, so the result can
			// be longer than length. This throws once length+20 goes past the text's length.
			StringBuilder sb = new StringBuilder(_lorem_ipsum.Substring(0, length+20));
			while (sb[sb.Length-1] != ' ') {
				sb.Remove(sb.Length-1, 1);
			}
			sb.Remove(sb.Length-1, 1);
			return sb.ToString();
		}
		
		static public bool Contains(string text, string textToFind) {
			if (text == null || text.Length == 0)
				return false;
			if (textToFind == null || textToFind.Length == 0)
				return false;
			
			return text.IndexOf(textToFind, StringComparison.InvariantCultureIgnoreCase) >= 0;
		}
		
		static public int CountInstances(string text, char c) {
			if (text == null || text.Length == 0 || c == '\0')
				return 0;

			int count = 0;
			foreach (char tc in text)
				if (tc == c)
					count++;
			
			return count;
			
		}
		
		static public int CountInstances(string text, char c, int startPos, int count) {
			if (text == null || text.Length == 0 || c == '\0')
				return 0;
			if (startPos >= text.Length)
				return 0;

			// startPos + count is capped at the text length. A negative startPos makes text[i]
			// throw.
			int endPos = startPos + count;
			if (endPos > text.Length)
				endPos = text.Length;
			int total = 0;
			for (int i=startPos; i < endPos; ++i) {
				char tc = text[i];
				if (tc == c)
					total++;
			}
			
			return total;
		}

		
		static public int CountInstancesCaseInsensitive(string text, char c) {
			if (text == null || text.Length == 0 || c == '\0')
				return 0;

			int count = 0;
			c = char.ToLowerInvariant(c);
			foreach (char tc in text)
				if (char.ToLowerInvariant(tc) == c)
					count++;
			
			return count;
			
		}
		
		static public int CountInstances(string text, string textToCount) {
			if (text == null || textToCount == null)
				return 0;
			if (text.Length == 0 || textToCount.Length == 0 || text.Length < textToCount.Length)
				return 0;
			
			int lastIndex = text.Length - 1;
			int count = 0;
			int startPos = 0;
			do {
				// After each match the search skips past it, so overlapping matches are not
				// counted: "aaa" holds "aa" once.
				startPos = text.IndexOf(textToCount, startPos, StringComparison.InvariantCultureIgnoreCase); 
				if (startPos == -1)
					break;
				
				count++;
				startPos += textToCount.Length;
			} while (startPos <= lastIndex);

			return count;
			
		}

		
		static public string CreateTabDelimited(params string[] values) {
			return String.Join("\t", values);
		}
		
		static public string Intern(string str) {
			if (str == null)
				return null;
			// Long strings are not interned, so they do not stay pooled for the life of the
			// process.
			if (str.Length > 256)
				return str;
			return string.Intern(str);
		}
		
		static public string ToString(string text) {
			if (text == null)
				return "";
			return text;
		}

		static public bool ToBool(string s) {
			if (s==null)
				return false;
			s = s.Trim().ToLower();
			// Matches only after trimming and lower-casing; anything not in this list, including
			// null, is false.
			return s=="true" || s=="1" || s=="yes" || s=="on" || s=="t";
		}
	}
}
