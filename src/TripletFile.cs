/*
 * Keeps an in-memory list of Triplet entries and loads or saves it as a UTF-8 text file with one
 * tab-delimited triplet per line. Entries are reached by position or by their First value, and
 * lookups by First return the first match in list order. Load replaces the list, and Save rewrites
 * the whole file, so changes made through Add, Remove, Set and the rest reach disk only on the
 * next Save. Most methods that store or return a single Triplet go through Clone.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace SelnoVan
{
    public class TripletFile
    {
        /// <summary>
        /// Triplets are kept in list order, and several may share a First value, since only
        /// AddUnique checks for an existing key.
        /// </summary>
        private ArrayList _Entries;

        public TripletFile()
        {
            _Entries = new ArrayList();
        }

        public void Load(string filePath)
        {
            StreamReader file = null;
            try
            {
                // The list is cleared first, so if reading throws midway it holds only the lines
                // read so far.
                _Entries.Clear();
                file = new StreamReader(filePath, Encoding.UTF8);
                // Every line, blank ones included, goes through DeserializeTabDelimited, and its
                // result is added.
                while (file.Peek() > -1)
                {
                    string line = file.ReadLine();
                    Triplet entry = Triplet.DeserializeTabDelimited(line);
                    _Entries.Add(entry);
                }
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }

        /// <summary>
        /// Writes to file in UTF8 format
        /// </summary>
        public void Save(string filePath)
        {
            StreamWriter file = null;
            try
            {
                // Passing false for append truncates the file, so it is rewritten from scratch
                // each time.
                file = new StreamWriter(filePath, false, Encoding.UTF8);
                int count = _Entries.Count;
                for (int n = 0; n < count; n++)
                {
                    Triplet entry = (Triplet)_Entries[n];
                    file.WriteLine(entry.SerializeTabDelimited());
                }
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }

        public void Add(Triplet entry)
        {
            _Entries.Add(entry.Clone());
        }

        /// <summary>
        /// These entries are added as they are, without Clone; a null list is ignored.
        /// </summary>
        public void Add(ArrayList entries)
        {
            if (entries == null)
                return;

            _Entries.AddRange(entries);
        }

        public void Add(string first, string second, string third)
        {
            _Entries.Add(new Triplet(first, second, third));
        }

        /// <summary>
        /// Removes entries whose First equals tripletFirst by the string == operator rather than
        /// StringUtils.Compare, which FindPos uses. It returns how many entries were removed, at
        /// most 1 when removeAll is false.
        /// </summary>
        public int Remove(string tripletFirst, bool removeAll)
        {
            int removed = 0;
            int count = _Entries.Count;
            for (int n = 0; n < count; n++)
            {
                Triplet entry = (Triplet)_Entries[n];
                if ((string)entry.First == tripletFirst)
                {
                    // RemoveAt shifts later entries down, so decrementing n and count re-examines
                    // the same index. For example, removing a from [a, b, a] removes index 0,
                    // keeps b, removes the next a, and returns 2.
                    _Entries.RemoveAt(n);
                    n--;
                    count--;
                    removed++;
                    if (!removeAll)
                        return removed;
                }
            }
            return removed;
        }

        public void RemoveAt(int pos)
        {
            _Entries.RemoveAt(pos);
        }

        public void Clear()
        {
            _Entries.Clear();
        }

        public void SortByFirst(bool reverse)
        {
            // Sorting then reversing gives descending order of First.
            _Entries.Sort(Triplet.FirstComparer);
            if (reverse)
                _Entries.Reverse();
        }

        /// <returns>position if found, -1 if not</returns>
        public int FindPos(string tripletFirst)
        {
            int count = _Entries.Count;
            for (int n = 0; n < count; n++)
            {
                Triplet entry = (Triplet)_Entries[n];
                if (StringUtils.Compare((string)entry.First, tripletFirst))
                    return n;
            }
            return -1;
        }

        /// <summary>
        /// Find, clone, and return matching Triplet.
        /// </summary>
        /// <returns>Returns a copy of the triplet with the specified triplet.First value, null if this value does not exist</returns>
        public Triplet FindTriplet(string tripletFirst)
        {
            int count = _Entries.Count;
            for (int n = 0; n < count; n++)
            {
                Triplet entry = (Triplet)_Entries[n];
                if (StringUtils.Compare((string)entry.First, tripletFirst))
                    return (Triplet)entry.Clone();
            }
            return null;
        }

        public Triplet Get(int position)
        {
            Triplet entry = (Triplet)_Entries[position];
            return (Triplet)entry.Clone();
        }

        /// <returns>second item</returns>
        public string GetSecond(string firstVal)
        {
            Triplet tri = FindTriplet(firstVal);
            if (tri == null)
                return null;

            return (string)tri.Second;
        }

        /// <returns>third item</returns>
        public string GetThird(string firstVal)
        {
            Triplet tri = FindTriplet(firstVal);
            if (tri == null)
                return null;

            return (string)tri.Third;
        }

        /// <summary>
        /// Returns null for a missing key, otherwise a new Pair built from the found copy's Second
        /// and Third.
        /// </summary>
        public Pair GetSecondAndThird(string firstVal)
        {
            Triplet tri = FindTriplet(firstVal);
            if (tri == null)
                return null;

            return new Pair(tri.Second, tri.Third);
        }

        /// <param name="pos">Assume to be vaild (between 0 and Count-1)</param>
        public void Set(int pos, Triplet entry)
        {
            // A pos outside 0..Count-1 makes the ArrayList indexer throw
            // ArgumentOutOfRangeException.
            _Entries[pos] = entry.Clone();
        }

        /// <returns>false if tripletFirst not found or replacement failed</returns>
        public bool Replace(string tripletFirst, Triplet newEntry)
        {
            int pos = FindPos(tripletFirst);
            if (pos == -1)
                return false;
            // Only the first entry with a matching First is replaced.
            _Entries[pos] = newEntry.Clone();
            return true;
        }
        
        /// <returns>true if entry overwritten in file, false if added instead</returns>
        public bool AddUnique(Triplet entry)
        {
            // A null entry returns false, the same result as the added case, although nothing is
            // added.
            if (entry == null)
                return false;
            int pos = FindPos((string)entry.First);
            if (pos == -1)
                _Entries.Add(entry.Clone());
            else
                _Entries[pos] = entry.Clone();
            return (pos != -1);
        }

        public int Count
        {
            get
            {
                return _Entries.Count;
            }
        }
    }
}
