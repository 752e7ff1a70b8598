/*
 * Keeps application preferences as key/value strings in one TripletFile shared by all callers,
 * with the key in First and the value in Second. The static constructor picks the file location
 * and loads or creates the file before any other member runs. Each SetEntry then rewrites the
 * whole file, while GetEntry reads only from memory, and both lock on the shared TripletFile.
 * Typed helpers store bools as "1" or "0" and ints as text, and parse them when reading back.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace SelnoVan
{
    public class UploaderPref
    {
        private static string _FilePath;
        private static TripletFile _File;

        static UploaderPref()
        {
            // if not found, write to current folder...
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // When LocalApplicationData does not exist, the current directory becomes the root.
            if (!Directory.Exists(root))
            {
                root = Environment.CurrentDirectory;
            }

            string dir = root + @"\SelnoVan";
            if (!Directory.Exists(dir))
            {
                if (!FileUtils.CreateDir(dir))
                    dir = root;
            }
            // The path is root\SelnoVan\SelnoVanPref.tfl, or root\SelnoVanPref.tfl when the
            // subfolder could not be created.
            _FilePath = dir + @"\SelnoVanPref.tfl";
            Debug.WriteLine("SelnoVanPreferences: " + _FilePath);
            _File = new TripletFile();
            try
            {
                // A missing file is written out empty right away.
                if (File.Exists(_FilePath))
                    _File.Load(_FilePath);
                else
                {
                    _File.Save(_FilePath);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                // A file that is there but could not be read is never saved over, so its entries
                // are not lost; SetEntry then keeps values in memory only.
                if (File.Exists(_FilePath))
                    _FilePath = null;
            }
        }

        public static void SetEntry(string key, string val)
        {
            if (_File == null)
                return;
            lock (_File)
            {
                // Third is always null; AddUnique overwrites an existing key's entry instead of
                // adding a second one.
                _File.AddUnique(new Triplet(key, val, null));
                try
                {
                    // Saving inside the lock keeps concurrent setters from interleaving the
                    // in-memory change and the write; a failed write is only traced, and the value
                    // stays in memory.
                    _File.Save(_FilePath);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
        }

        public static void SetEntry(string key, bool val)
        {
            // GetEntryBool reads "1" as true and "0" as false.
            if (val)
                SetEntry(key, "1");
            else
                SetEntry(key, "0");
        }

        public static void SetEntry(string key, int val)
        {
            SetEntry(key, val.ToString());
        }

        /// <returns>null if not found</returns>
        public static string GetEntry(string key)
        {
            if (_File == null)
                return null;
            Triplet entry = null;
            lock (_File)
            {
                entry = _File.FindTriplet(key);
            }
            if (entry == null)
                return null;

            return (string)entry.Second;
        }

        public static int GetEntryInt(string key, int defaultVal)
        {
            string val = GetEntry(key);
            // defaultVal applies only when the key is absent; a stored value is always passed to
            // NUtils.ParseInt.
            if (val == null)
                return defaultVal;

            return NUtils.ParseInt(val);
        }

        public static bool GetEntryBool(string key)
        {
            // A missing key, or any value other than yes, y, 1 or true after TrimLower, gives
            // false.
            string val = StringUtils.TrimLower(GetEntry(key));
            if (val == null)
                return false;

            switch (val)
            {
                case "yes":
                case "y":
                case "1":
                case "true":
                    {
                        return true;
                    }
            }
            return false;
        }
    }
}
