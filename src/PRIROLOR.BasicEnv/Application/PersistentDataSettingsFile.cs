/*
 * Keeps named string settings in memory and mirrors them to one XML file. The constructor loads
 * the file if it exists, the getters read only memory, and every SetString or Set rewrites the
 * whole file through Save. Set and the typed getters share one invariant-culture text form, so a
 * value written by Set reads back the same under any machine culture.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Named string values of a persistent data object, kept in one small XML file
    /// (&lt;Settings&gt;&lt;Value Name="..."&gt;text&lt;/Value&gt;...&lt;/Settings&gt;). The file is read when
    /// the object is made and written again after each change.
    /// </summary>
    internal class PersistentDataSettingsFile
    {
        private readonly string fileName;
        /// <summary>
        /// Keys and values are both strings; a missing key reads as null.
        /// </summary>
        private readonly Hashtable values = new Hashtable();

        internal PersistentDataSettingsFile(string fileName)
        {
            this.fileName = fileName;
            // A missing file leaves the table empty, so every getter returns its default.
            if (File.Exists(fileName))
            {
                XmlDocument document = new XmlDocument();
                document.Load(fileName);
                // Text, whitespace and comment nodes are skipped. If two elements share a Name,
                // the later one wins.
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null)
                        values[element.GetAttribute("Name")] = element.InnerText;
                }
            }
        }

        internal string FileName
        {
            get { return fileName; }
        }

        internal string GetString(string name, string defaultValue)
        {
            string value = (string)values[name];
            return value ?? defaultValue;
        }

        internal void SetString(string name, string value)
        {
            // Storing null removes the key, so later reads fall back to their default.
            if (value == null)
                values.Remove(name);
            else
                values[name] = value;
            Save();
        }

        internal bool GetBool(string name, bool defaultValue)
        {
            string value = GetString(name, null);
            // Set(name, true) writes "True", which bool.Parse accepts. Stored text that is not a
            // boolean throws FormatException rather than returning the default.
            return value == null ? defaultValue : bool.Parse(value);
        }

        internal int GetInt(string name, int defaultValue)
        {
            string value = GetString(name, null);
            return value == null ? defaultValue : int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal double GetDouble(string name, double defaultValue)
        {
            string value = GetString(name, null);
            return value == null ? defaultValue : double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal void Set(string name, IConvertible value)
        {
            // Invariant culture writes 0.05 as "0.05" even where the decimal separator is a comma,
            // matching the parse in GetDouble.
            SetString(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        internal void Save()
        {
            string directory = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // Replaces the whole file. Entries come out in the Hashtable's enumeration order, not
            // in the order they were set.
            using (XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("Settings");
                foreach (DictionaryEntry entry in values)
                {
                    writer.WriteStartElement("Value");
                    writer.WriteAttributeString("Name", (string)entry.Key);
                    writer.WriteString((string)entry.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
