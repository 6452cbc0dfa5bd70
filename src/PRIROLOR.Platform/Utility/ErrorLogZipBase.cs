using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.IO;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Base zip error log class.
    /// </summary>
    [ComVisible(false)]
    internal abstract class ErrorLogZipBase : IErrorLog, INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the standard content file.
        /// </summary>
        public const string ContentName = "Content";

        /// <summary>
        /// Zip comment.
        /// </summary>
        public const string ZipComment = "Fabrikam & Co error log for ";

        // Xml content file
        private const string XmlProcessingInstructionName = "xml";                                      // Xml processing instruction name
        /// <summary>
        /// The 'xml' name above with this data makes CreateXmlContent emit the &lt;?xml
        /// version="1.0" encoding="utf-8"?&gt; declaration.
        /// </summary>
        private const string XmlProcessingInstruction = "version=\"1.0\" encoding=\"utf-8\"";           // Xml processing instruction

        private const string XmlTopElementName = "ErrorLog";                                            // Top element
        private const string XmlVersionAttributeName = "Version";                                       // Version number
        private const string XmlNameAttributeName = "Name";                                             // The file name
        private const string XmlNamespaceAttributeName = "xmlns";                                       // Namespace attribute name
        /// <summary>
        /// Written as a plain attribute named xmlns on the top element. The elements themselves are
        /// created with no namespace.
        /// </summary>
        private const string XmlNamespaceAttribute = "http://www.vendor.example/2007/PRIROLOR.Platform.Utility.ErrorLogZipBase.xsd";   // Namespace attribute

        private const string XmlFilesElementName = "Files";                                             // File element
        private const string XmlFileElementName = "File";                                               // File element
        private const string XmlFileTypeAttributeName = "Type";                                         // Type attribute name

        // Xml file version
        private static readonly Version XmlVersion = new Version(1, 0, 0, 0);

        // Property changed handlers
        private PropertyChangedEventHandler m_propertyChanged;

        // Private variables
        private bool m_exists;                                                      // Error log exists flag
        /// <summary>
        /// DateTime.MinValue means "not loaded yet". Created keeps retrying on each get until the
        /// primary file is found on disk.
        /// </summary>
        private DateTime m_created = DateTime.MinValue;                             // Created time
        private IErrorLogDirectory m_directory;                                     // Error log directory
        private IErrorLogFileCollection m_files;                                    // Error log file collection
        private string m_baseName;                                                  // Error log base name
        private ErrorLogType m_type;                                                // Error log type

        private string m_pathZip;                                                   // Path name
        /// <summary>
        /// Keyed by file name plus "." and extension, for example "Content.xml". Values hold a
        /// string for text types or a byte[] for pictures.
        /// </summary>
        private IDictionary<string, ZipEntryContent> m_fileContent;                 // Zip content

        /// <summary>
        /// Initializes a new instance of the ErrorLog class.
        /// </summary>
        /// <param name="directory">The containing error log directory.</param>
        /// <param name="baseName">The error log base name.</param>
        /// <param name="exists">True if the file set should exist already. (May not be the case for manual construction.)</param>
        /// <exception cref="ArgumentNullException">Thrown if directory is a null reference.</exception>
        /// <exception cref="ArgumentException">Thrown if baseName is an invalid file name, zero length or a null reference.</exception>
        public ErrorLogZipBase(IErrorLogDirectory directory, string baseName, bool exists)
        {
            if (directory == null)
                throw ErrorUtility.NullArgument("directory", "ErrorLog(IErrorLogDirectory, string, bool) constructor");
            // An empty base name is rejected here as well as null, because it would give a zip
            // path with no base name.
            if (baseName == null || baseName.Length == 0)
                throw ErrorUtility.NullBlankString("baseName", "ErrorLog(IErrorLogDirectory, string, bool) constructor");

            // A name that already carries a log type prefix is stripped to its bare base name, so
            // the zip path below is built from the same name however the caller passed it.
            if (ErrorHandlingManager.GetErrorLogType(baseName) != ErrorLogType.None)
                baseName = ErrorHandlingManager.GetBaseName(baseName);  // Strip off prefix if exists

            m_directory = directory;
            m_files = new ErrorLogFileCollection(this);
            m_baseName = baseName;
            m_type = ErrorLogType.Zip;

            // Calculate zip file name
            m_pathZip = Path.Combine(directory.Path, baseName) + ".BKErrorLog.zip";
            // Whether the log exists is decided from the disk here, not from the exists argument.
            m_exists = File.Exists(m_pathZip);

            // Must be assigned before the branch below. ReadZip is a virtual call from the base
            // constructor, so the derived override runs before the derived constructor body, and
            // it relies on this dictionary already existing.
            m_fileContent = new Dictionary<string, ZipEntryContent>();

            // A new log gets a content file named "Content" with extension "xml". Its key
            // therefore matches the "Content.xml" entry that CreateXmlContent stores.
            if (!m_exists)
            {
                // Create standard content file
                m_files.Create(ContentName, XmlProcessingInstructionName, ErrorLogFileType.Content, true);
            }
            else
            {
                // Read zip file
                ReadZip();
            }
        }

        /// <summary>
        /// Read the zip file.
        /// </summary>
        protected abstract void ReadZip();

        /// <summary>
        /// Write the zip file.
        /// </summary>
        protected abstract void WriteZip();

        /// <summary>
        /// Gets the zip content.
        /// </summary>
        protected IDictionary<string, ZipEntryContent> FileContent { get { return m_fileContent; } }

        /// <summary>
        /// Gets or sets the zip path.
        /// </summary>
        protected string PathZip
        {
            get { return m_pathZip; }
            set { m_pathZip = value; }
        }

        #region IErrorLog Members

        #region Properties

        /// <summary>
        /// The error log base name.
        /// </summary>
        public virtual string BaseName { get { return m_baseName; } }

        /// <summary>
        /// The creation date/time for this error log.
        /// </summary>
        public virtual DateTime Created
        {
            get
            {
                // Only the first successful lookup is cached. If there is no primary file, or it
                // is not on disk, MinValue is returned and the lookup runs again on the next get.
                if (m_created == DateTime.MinValue)
                {
                    // Attempt to load create time from primary file
                    IErrorLogFile filePrimary = Files.Primary;
                    if (filePrimary != null)
                    {
                        // Error log file exists - load stats
                        string pathErrorLog = Path.Combine(Directory.Path, filePrimary.FullName);
                        if (File.Exists(pathErrorLog))
                        {
                            // Use file attributes to get create time
                            m_created = (new FileInfo(pathErrorLog)).CreationTime;
                        }
                    }
                }

                // Set value
                return m_created;
            }
        }

        /// <summary>
        /// Gets the log container.
        /// </summary>
        public virtual IErrorLogDirectory Directory { get { return m_directory; } }

        /// <summary>
        /// Gets the associated files.
        /// </summary>
        public virtual IErrorLogFileCollection Files { get { return m_files; } }

        /// <summary>
        /// The Error Log type.
        /// </summary>
        public virtual ErrorLogType Type { get { return m_type; } }

        #endregion

        #region Methods

        /// <summary>
        /// Delete all files in this file set.
        /// </summary>
        public virtual void Delete()
        {
            // The finally removes this log from Directory.Logs even when File.Delete throws, for
            // example when the file is locked. The exception still propagates after the removal.
            try
            {
                // Delete zip file
                if (File.Exists(m_pathZip))
                    File.Delete(m_pathZip);
            }
            finally
            {
                // Remove it from the directory, even if we get an exception somewhere else
                Directory.Logs.Remove(this);
            }
        }

        #region Read/Write file content

        /// <summary>
        /// Reads file contents as binary data.
        /// </summary>
        /// <param name="file">The file to read.</param>
        /// <returns>If successful, the file content data, otherwise null.</returns>
        /// <exception cref="ArgumentNullException">Thrown if file is a null reference.</exception>
        /// <exception cref="ArgumentException">Thrown if file does not exists within the current error log.</exception>
        public virtual byte[] ReadFileContentBinary(IErrorLogFile file)
        {
            // Check file
            if (file == null)
                throw ErrorUtility.NullArgument("file", "ErrorLog.ReadFileContentBinary(IErrorLogFile)");

            // Check that this file belongs to this error log
            if (file.Log != this)
                throw ErrorUtility.Argument("file", "{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'", "ErrorLog.ReadFileContentBinary(IErrorLogFile)", file.FullName, this.BaseName);

            // Read file contents from zip
            string fileName = file.Name;
            // The key rule is the same in every read, write and manifest method: "Trace" with
            // "txt" gives "Trace.txt", and an empty extension leaves just "Trace". Changing it in
            // one place breaks lookups.
            if (file.Extension.Length > 0)
                fileName += "." + file.Extension;

            // A file that has no stored content yields an empty array, not null.
            if (m_fileContent.ContainsKey(fileName))
                return (byte[])m_fileContent[fileName].Content;

            return new byte[0];
        }

        /// <summary>
        /// Reads file contents as text data.
        /// </summary>
        /// <param name="file">The file to read.</param>
        /// <returns>If successful, the file content text, otherwise null.</returns>
        /// <exception cref="ArgumentNullException">Thrown if file is a null reference.</exception>
        /// <exception cref="ArgumentException">Thrown if file does not exists within the current error log.</exception>
        public virtual string ReadFileContentText(IErrorLogFile file)
        {
            // Check file
            if (file == null)
                throw ErrorUtility.NullArgument("file", "ErrorLog.ReadFileContentText(IErrorLogFile)");

            // Check that this file belongs to this error log
            if (file.Log != this)
                throw ErrorUtility.Argument("file", "{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'", "ErrorLog.ReadFileContentText(IErrorLogFile)", file.FullName, this.BaseName);

            // Read file contents from zip
            string fileName = file.Name;
            if (file.Extension.Length > 0)
                fileName += "." + file.Extension;

            // Content stored as byte[], as pictures are, would make this cast throw. Text reads
            // expect Text, Trace or Content entries.
            if (m_fileContent.ContainsKey(fileName))
                return (string)m_fileContent[fileName].Content;

            // A file that has no stored content yields an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Writes file contents as binary data.
        /// </summary>
        /// <param name="file">The file to read.</param>
        /// <param name="content">The binary content to write.</param>
        /// <exception cref="ArgumentNullException">Thrown if file or content is a null reference.</exception>
        /// <exception cref="ArgumentException">Thrown if file does not exists within the current error log.</exception>
        public virtual void WriteFileContentBinary(IErrorLogFile file, byte[] content)
        {
            // Check file
            if (file == null)
                throw ErrorUtility.NullArgument("file", "ErrorLog.WriteFileContentBinary(IErrorLogFile, byte[])");

            // Check that this file belongs to this error log
            if (file.Log != this)
                throw ErrorUtility.Argument("file", "{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'", "ErrorLog.WriteFileContentBinary(IErrorLogFile, byte[])", file.FullName, this.BaseName);

            // Check content
            if (content == null)
                throw ErrorUtility.NullArgument("content", "ErrorLog.WriteFileContentBinary(IErrorLogFile, byte[])");

            // Write file contents to zip
            string fileName = file.Name;
            if (file.Extension.Length > 0)
                fileName += "." + file.Extension;

            // Writing to an existing key replaces its content and type, so a file keeps exactly
            // one entry.
            ZipEntryContent zipContent = new ZipEntryContent(file.Type, content);
            if (m_fileContent.ContainsKey(fileName))
                m_fileContent[fileName] = zipContent;
            else
                m_fileContent.Add(fileName, zipContent);

            // Each write rebuilds the whole archive from the dictionary, including a regenerated
            // manifest.
            WriteZip();
        }

        /// <summary>
        /// Writes file contents as text data.
        /// </summary>
        /// <param name="file">The file to read.</param>
        /// <param name="content">The text content to write.</param>
        /// <exception cref="ArgumentNullException">Thrown if file or content is a null reference.</exception>
        /// <exception cref="ArgumentException">Thrown if file does not exists within the current error log.</exception>
        public virtual void WriteFileContentText(IErrorLogFile file, string content)
        {
            // Check file
            if (file == null)
                throw ErrorUtility.NullArgument("file", "ErrorLog.WriteFileContentText(IErrorLogFile, string)");

            // Check that this file belongs to this error log
            if (file.Log != this)
                throw ErrorUtility.Argument("file", "{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'", "ErrorLog.WriteFileContentText(IErrorLogFile, string)", file.FullName, this.BaseName);

            // Check content
            if (content == null)
                throw ErrorUtility.NullArgument("content", "ErrorLog.WriteFileContentText(IErrorLogFile, string)");

            // Write file contents to zip
            string fileName = file.Name;
            if (file.Extension.Length > 0)
                fileName += "." + file.Extension;

            // The content is kept as a string and converted to UTF-8 only when the archive is
            // written.
            ZipEntryContent zipContent = new ZipEntryContent(file.Type, content);
            if (m_fileContent.ContainsKey(fileName))
                m_fileContent[fileName] = zipContent;
            else
                m_fileContent.Add(fileName, zipContent);

            // The whole archive is rewritten on every text write too.
            WriteZip();
        }

        #endregion Read/Write file content

        #endregion methods

        #region Events

        /// <summary>
        /// Called after a certain property on this instance has changed.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized takes a lock on this instance, so concurrent add and remove cannot lose
            // handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_propertyChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_propertyChanged -= value; }
        }

        /// <summary>
        /// Called by OnPropertyChanged after a certain property on this instance has changed.
        /// </summary>
        /// <param name="name">The name of the changed property, as a string.</param>
        protected virtual void OnPropertyChanged(string name)
        {
            // Copying to a local means a remove racing between the null check and the call cannot
            // leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.m_propertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #endregion IErrorLog Members

        #endregion

        #region private methods

        /// <summary>
        /// Create the zip Xml content file.
        /// </summary>
        protected void CreateXmlContent()
        {
            // Create Xml document
            XmlDocument xmlContent = new XmlDocument();

            // Add processing instruction <?xml version="1.0" encoding="utf-8" ?>
            XmlAttribute xmlAttribute;
            XmlNode xmlProcessingInstruction = xmlContent.CreateProcessingInstruction(XmlProcessingInstructionName, XmlProcessingInstruction);
            xmlContent.AppendChild(xmlProcessingInstruction);

            // Add ErrorLog element <ErrorLog Version="X.Y">
            XmlNode xmlErrorLog = xmlContent.CreateElement(XmlTopElementName);

            // Add Version and name attributes
            xmlAttribute = xmlContent.CreateAttribute(XmlVersionAttributeName);
            xmlAttribute.Value = XmlVersion.ToString(2);
            xmlErrorLog.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlContent.CreateAttribute(XmlNameAttributeName);
            xmlAttribute.Value = this.BaseName;
            xmlErrorLog.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlContent.CreateAttribute(XmlNamespaceAttributeName);
            xmlAttribute.Value = XmlNamespaceAttribute;
            xmlErrorLog.Attributes.Append(xmlAttribute);

            // Add ErrorLog document element
            xmlContent.AppendChild(xmlErrorLog);

            // Add files element <Files>
            XmlNode xmlFiles = xmlContent.CreateElement(XmlFilesElementName);

            // Create <File Type="X">FILENAME</File> elements
            string nameFile;
            XmlNode xmlFile;
            XmlNode xmlTextNode;
            // The manifest lists the Files collection, not the dictionary keys. A dictionary entry
            // with no matching file object is not listed.
            foreach (IErrorLogFile file in this.Files)
            {
                nameFile = file.Name;
                if (file.Extension.Length > 0)
                    nameFile += "." + file.Extension;

                xmlFile = xmlContent.CreateElement(XmlFileElementName);

                // Add file type attribute
                xmlAttribute = xmlContent.CreateAttribute(XmlFileTypeAttributeName);
                // The type is written as the enum name, for example "Picture". This is the same
                // form that ZipEntryContent parses back case-insensitively.
                xmlAttribute.Value = file.Type.ToString();
                xmlFile.Attributes.Append(xmlAttribute);

                // Add file name node
                xmlTextNode = xmlContent.CreateTextNode(nameFile);
                xmlFile.AppendChild(xmlTextNode);

                xmlFiles.AppendChild(xmlFile);
            }
            xmlErrorLog.AppendChild(xmlFiles);

            // Write Xml to internal content
            using (MemoryStream ms = new MemoryStream())
            using (XmlTextWriter xmlTextWriter = new XmlTextWriter(ms, System.Text.Encoding.UTF8))
            {
                // Standard indenting and then output to memory stream
                xmlTextWriter.Formatting = Formatting.Indented;
                // WriteContentTo writes the declaration and the root element, so the processing
                // instruction appears as the first line of the output.
                xmlContent.WriteContentTo(xmlTextWriter);
                // The flush is needed before ToArray; otherwise buffered output is missing from
                // the memory stream.
                xmlTextWriter.Flush();

                // Get string from memory
                string buffer = new string((System.Text.Encoding.UTF8.GetChars(ms.ToArray())));

                // Put buffer into internal storage
                string fileName = ContentName + ".xml";
                // The manifest is stored as Content type under "Content.xml" and replaced on every
                // call, so it always reflects the current Files list.
                ZipEntryContent zipContent = new ZipEntryContent(ErrorLogFileType.Content, buffer);
                if (m_fileContent.ContainsKey(fileName))
                    m_fileContent[fileName] = zipContent;
                else
                    m_fileContent.Add(fileName, zipContent);
            }
        }

        // Zip class used to hold content temp
        internal class ZipEntryContent
        {
            /// <summary>
            /// Holds a string for Text, Trace and Content, and a byte[] for Picture. A null here is
            /// possible after a failed conversion.
            /// </summary>
            public object Content;                  // string || byte[]
            public ErrorLogFileType Type;           // None, Text, Trace, Content, Picture

            /// <summary>
            /// Content as a byte array.
            /// </summary>
            /// <returns>Byte[] sequence.</returns>
            public byte[] ContentBytes()
            {
                // Strings are encoded as UTF-8. Any other content, including null, gives null.
                if (Content is string)
                {
                    string text = (string)Content;
                    return System.Text.Encoding.UTF8.GetBytes(text);
                }
                else if (Content is byte[])
                {
                    return (byte[])Content;
                }
                return null;
            }

            /// <summary>
            /// Content as an sbyte array.
            /// </summary>
            /// <returns>Sbyte[] sequence.</returns>
            public sbyte[] ContentSBytes()
            {
                byte[] bytes = null;
                if (Content is string)
                {
                    string text = (string)Content;
                    bytes = System.Text.Encoding.UTF8.GetBytes(text);
                }
                else if (Content is byte[])
                {
                    bytes = (byte[])Content;
                }
                // Unlike ContentBytes, this returns an empty array rather than null when there is
                // nothing to convert.
                if (bytes == null)
                    return new sbyte[0];

                sbyte[] buffer = new sbyte[bytes.Length];
                // BlockCopy copies the bits unchanged, so byte 0xFF becomes sbyte -1 and the
                // length stays the same.
                Buffer.BlockCopy(bytes, 0, buffer, 0, bytes.Length);
                return buffer;
            }

            /// <summary>
            /// Type of content as a byte array.
            /// </summary>
            /// <returns>Byte[] sequence.</returns>
            public byte[] TypeBytes()
            {
                return System.Text.Encoding.UTF8.GetBytes(Type.ToString());
            }

            /// <summary>
            /// Type of content as a byte array.
            /// </summary>
            /// <returns>Byte[] sequence.</returns>
            public sbyte[] TypeSBytes()
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Type.ToString());
                sbyte[] buffer = new sbyte[bytes.Length];
                Buffer.BlockCopy(bytes, 0, buffer, 0, bytes.Length);
                return buffer;
            }

            // Initialize
            public ZipEntryContent(ErrorLogFileType type, object content)
            {
                Type = type;
                Content = content;
            }

            // Initialize
            public ZipEntryContent(sbyte[] typeBytes, sbyte[] contentBytes)
            {
                // Initialize to defaults for both
                Type = ErrorLogFileType.None;
                // A null type, or one that cannot be parsed, leaves the type as None. Parsing
                // ignores case, so "picture" and "Picture" both match.
                if (typeBytes != null)
                    try
                    {
                        // Convert to string and then to an enum
                        byte[] bytes = new byte[typeBytes.Length];
                        Buffer.BlockCopy(typeBytes, 0, bytes, 0, typeBytes.Length);
                        string sType = new string(System.Text.Encoding.UTF8.GetChars(bytes));
                        Type = (ErrorLogFileType)Enum.Parse(typeof(ErrorLogFileType), sType, true);
                    }
                    catch (Exception)
                    {
                    }

                // Initialize content in accordance with Type
                Content = null;
                // Content stays null when contentBytes is null, when the conversion throws, or
                // when the type is None or another value the switch does not list.
                if (contentBytes != null)
                {
                    try
                    {
                        // Convert to byte[]
                        byte[] bytes = new byte[contentBytes.Length];
                        Buffer.BlockCopy(contentBytes, 0, bytes, 0, contentBytes.Length);

                        // Now convert to appropriate type
                        switch (Type)
                        {
                            case ErrorLogFileType.Text:
                            case ErrorLogFileType.Trace:
                            case ErrorLogFileType.Content:
                                Content = new string(System.Text.Encoding.UTF8.GetChars(bytes));
                                break;
                            // Picture data is kept as raw bytes. The three text types are decoded
                            // from UTF-8.
                            case ErrorLogFileType.Picture:
                                Content = bytes;
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion
    }
}
