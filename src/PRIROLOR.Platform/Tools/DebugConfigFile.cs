/*
 * Keeps two static tables of settings parsed from a text file of "key=value" lines. Values equal
 * to the invariant strings "True" or "False" go into the boolean table, and other values go into
 * the integer table if they parse as integers. ReadKeys fills the tables, so ReadBool and ReadInt
 * return only their defaults until it has run. Write rewrites a key in the file on disk but leaves
 * the in-memory tables unchanged, so ReadKeys must run again to see the new value.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace PRIROLOR.Platform.Tools
{
    /// <summary>
    /// Encapsulates access to to trace settings stored in the app trace config file.
    /// </summary>
    public static class DebugConfigFile
    {
        #region Public methods

        /// <summary>
        /// Gets a boolean value from the config file
        /// </summary>
        public static bool ReadBool(string key, bool defaultSetting)
        {
            // The Hashtable indexer yields null for a missing key, which falls back to the
            // default.
            object setting = booleans[key];

            if (setting == null)
                return defaultSetting;
            
            try
            {
                // The cast guard covers values of another type placed in the table through the
                // Hashtable that ReadBool() returns.
                return (bool)setting;
            }
            catch (InvalidCastException)
            {
                return defaultSetting;
            }
        }

        /// <summary>
        /// Gets the whole list of booleans stored in the config file
        /// </summary>
        public static Hashtable ReadBool()
        {
            // Returns the live table, not a copy, so a caller's edits affect later reads.
            return booleans;
        }

        /// <summary>
        /// Gets an Integer value from the config file
        /// </summary>
        public static int ReadInt(string key, int defaultSetting)
        {
            object setting = integers[key];

            if (setting == null)
                return defaultSetting;

            try
            {
                return (int)setting;
            }
            catch (InvalidCastException)
            {
                return defaultSetting;
            }
        }

        /// <summary>
        /// Gets the whole list of integers stored in the config file
        /// </summary>
        public static Hashtable ReadInt()
        {
            return integers;
        }

        /// <summary>
        /// Read all entries 
        /// </summary>
        /// <param name="fileName"></param>
        public static void ReadKeys(string fileName)
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                // OpenOrCreate creates an empty file if none exists, so a missing config gives
                // empty tables.
                fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
                sr = new StreamReader(fs);

                string line;
                while ((line = sr.ReadLine( )) != null)
                {
                    // Only a line with exactly one '=' splits into two parts; other lines are
                    // skipped. For example, "Trace=True" sets booleans["Trace"] to true, and
                    // "Level=3" sets integers["Level"] to 3.
                    string[] items = line.Split('=');
                    if (items.Length == 2)
                    {
                        // The match is case-sensitive, so "true" is not treated as a boolean; it
                        // goes on to integer parsing, fails, and the line is ignored.
                        if (items[1] == true.ToString(CultureInfo.InvariantCulture))
                            booleans[items[0]] = true;
                        else if (items[1] == false.ToString(CultureInfo.InvariantCulture))
                            booleans[items[0]] = false;
                        else
                        {
                            try
                            {
                                // Only FormatException is caught, so an out-of-range value such as
                                // 99999999999 passes an OverflowException to the caller. A key
                                // repeated later in the file overwrites its earlier value.
                                integers[items[0]] = Convert.ToInt32(items[1]);
                            }
                            catch (FormatException)
                            {
                                // ignore lines that aren't of the correct syntax
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                if (sr != null)
                {
                    // Closing the reader also closes the underlying FileStream.
                    sr.Close();
                    sr = null;
                }
            }
        }

        /// <summary>
        /// Static tables shared by all callers and filled only by ReadKeys, keyed by the text
        /// before '='.
        /// </summary>
        static Hashtable integers = new Hashtable();
        static Hashtable booleans = new Hashtable();

        /// <summary>
        /// Reads every line, then recreates the file. It replaces each line that starts with "key="
        /// with the new value, or appends one line if none matched.
        /// </summary>
        public static void Write(string fileName, string key, bool setting)
        {
            FileStream fs = null;
            StreamReader sr = null;
            StreamWriter sw = null;
            try
            {
                // read the whole config file
                fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
                sr = new StreamReader(fs);

                ArrayList lines = new ArrayList();

                string line;
                while ((line = sr.ReadLine()) != null)
                    lines.Add(line);

                // The reader is closed before the same file is reopened with FileMode.Create,
                // which truncates it.
                sr.Close();

                // write the file again, replacing the matching key
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                sw = new StreamWriter(fs);

                bool replacedLine = false;

                foreach (string myLine in lines)
                {
                    // Matching on "key=" keeps key "Trace" from replacing a "TraceLevel=…" line.
                    // Every matching line is replaced, so duplicates stay duplicated.
                    if (myLine.StartsWith(key + "="))
                    {
                        // The invariant "True"/"False" strings are exactly what ReadKeys
                        // recognises as booleans.
                        sw.WriteLine(key + "=" + setting.ToString(CultureInfo.InvariantCulture));
                        replacedLine = true;
                    }
                    else
                    {
                        sw.WriteLine(myLine);
                    }
                }
                if (!replacedLine)
                    sw.WriteLine(key + "=" + setting.ToString(CultureInfo.InvariantCulture));

            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
                if (sw != null)
                {
                    // Closing the writer flushes the buffered lines into the file.
                    sw.Close();
                    sw = null;
                }
            }
        }

        /// <summary>
        /// Same read-and-rewrite as the bool overload, but the value is written with
        /// setting.ToString(), which ReadKeys parses back through Convert.ToInt32.
        /// </summary>
        public static void Write(string fileName, string key, int setting)
        {
            FileStream fs = null;
            StreamReader sr = null;
            StreamWriter sw = null;
            try
            {
                // read the whole config file
                fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
                sr = new StreamReader(fs);

                ArrayList lines = new ArrayList();

                string line;
                while ((line = sr.ReadLine()) != null)
                    lines.Add(line);

                sr.Close();

                // write the file again, replacing the matching key
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                sw = new StreamWriter(fs);

                bool replacedLine = false;

                foreach (string myLine in lines)
                {
                    if (myLine.StartsWith(key + "="))
                    {
                        sw.WriteLine(key + "=" + setting.ToString());
                        replacedLine = true;
                    }
                    else
                    {
                        sw.WriteLine(myLine);
                    }
                }
                if (!replacedLine)
                    sw.WriteLine(key + "=" + setting.ToString());

            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }
        }
        #endregion
    }
}
