/*
 * Keeps debug settings from a text file of key=value lines in two static tables, one for booleans
 * and one for integers. ReadKeys fills the tables from a file, and the ReadBool and ReadInt
 * overloads either look a key up with a fallback default or hand out a table itself. The Write
 * overloads rewrite one key in the file on disk but leave the in-memory tables unchanged, so
 * ReadKeys must run again before a written value can be read back.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;



namespace PRIROLOR.Platform.Tools {
	public class DebugConfigFile {
		private DebugConfigFile() {
		}

		/// <summary>
		/// Both tables are shared process-wide and build up across ReadKeys calls; a later line
		/// with the same key overwrites the earlier value.
		/// </summary>
		private static Hashtable integers = new Hashtable();
		private static Hashtable booleans = new Hashtable();

		/// <summary>
		/// Returns defaultSetting when the key is absent or its stored value is not a bool.
		/// </summary>
		public static bool ReadBool(string key, bool defaultSetting) {
			Object o = booleans[key];
			if (o == null) return defaultSetting;

			try {
				return (bool)o;
			}catch(InvalidCastException dummy) {
				return defaultSetting;
			}
		}

		/// <summary>
		/// Hands out the live table rather than a copy, so changes made by the caller affect later
		/// ReadBool lookups.
		/// </summary>
		public static Hashtable ReadBool() {
			return booleans;
		}

		public static int ReadInt(string key, int defaultSetting) {
			Object o = integers[key];
			if (o == null) return defaultSetting;

			try {
				return (int)o;
			} catch(InvalidCastException dummy) {
				return defaultSetting;
			}
		}

		public static Hashtable ReadInt() {
			return integers;
		}

		public static void ReadKeys(string fileName) {
			FileStream stream = null;
			StreamReader reader = null;

			try {
				// If access is denied, the catch below ends reading quietly and keeps any entries
				// already stored.
				stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
				reader = new StreamReader(stream);
				string line;
				char[] KeySet = new char[] { '=' };

				while ((line = reader.ReadLine()) != null) {
					string[] pair = line.Split(KeySet);
					// Only lines with exactly one '=' count: "Level=3" splits into two parts,
					// while "a=b=c" gives three and "Level" gives one, so both of those are
					// skipped.
					if (2 == pair.Length) {
						// The match is exact and case-sensitive against "True" and "False", the
						// text Write produces; "true" falls through to the integer parse, fails it
						// and is dropped.
						if (pair[1] == true.ToString(CultureInfo.InvariantCulture)) {
							booleans[pair[0]] = true;
						} else if (pair[1] == false.ToString(CultureInfo.InvariantCulture)) {
							booleans[pair[0]] = false;
                        } else {
                           try {
                                // Parses with the current culture, and text that is not a number
                                // is silently ignored.
                                integers[pair[0]] = Convert.ToInt32(pair[1]);
                           } catch(FormatException) {
                            }
                        }
					}
				}

			} catch (UnauthorizedAccessException) {
			} finally {
				if (reader != null) {
					reader.Close();
					reader = null;
				}
			}
		}

		public static void Write(string fileName, string key, bool setting) {
			FileStream stream = null;
			StreamReader reader = null;
			StreamWriter writer = null;

			try {
				stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
				reader = new StreamReader(stream);
				ArrayList lines = new ArrayList();
                string line;
				
                while ((line = reader.ReadLine()) != null) {
					lines.Add(line);
				}
				
				// The reader must close before the file is reopened for writing, because the read
				// stream shares only read access.
				reader.Close();

				// FileMode.Create truncates the file, so every cached line has to be written back.
				stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
				writer = new StreamWriter(stream);
				bool found = false;

				foreach (String cached in lines) {
					// Every line that starts with key= is replaced, so duplicates all take the new
					// value; for key "Level", "Level=3" matches but "LevelMax=3" does not.
					if(cached.StartsWith(key + "=")) {
						writer.WriteLine(key + "=" + setting.ToString(CultureInfo.InvariantCulture));
						found = true;
					} else {
						writer.WriteLine(cached);
					}
				}

				// A key not already in the file is appended as a new last line.
				if (!found) writer.WriteLine(key + "=" + setting.ToString(CultureInfo.InvariantCulture));
			} finally {
				if (reader != null) {
					reader.Close();
					reader = null;
				}
				if (writer != null) {
					writer.Close();
					writer = null;
				}
			}
		}

		public static void Write(string fileName, string key, int setting) {
			FileStream stream = null;
			StreamReader reader = null;
			StreamWriter writer = null;

			try {
				stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
				reader = new StreamReader(stream);
				ArrayList lines = new ArrayList();
                string line;
				
                while ((line = reader.ReadLine()) != null) {
					lines.Add(line);
				}
				
				reader.Close();

				stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
				writer = new StreamWriter(stream);
				bool found = false;

				foreach(String cached in lines) {
					if(cached.StartsWith(key + "=") ) {
						// Written with the current culture, which ReadKeys also uses when it
						// parses the value back.
						writer.WriteLine(key + "=" + setting.ToString());
						found = true;
					} else {
						writer.WriteLine(cached);
					}
				}

				if(!found) writer.WriteLine(key + "=" + setting.ToString());
			} finally {
				if (reader != null) {
					reader.Close();
					reader = null;
				}
				if (writer != null) {
					writer.Close();
					writer = null;
				}
			}
		}
	}
}
