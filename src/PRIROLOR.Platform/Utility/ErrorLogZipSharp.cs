using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using ICSharpCode.SharpZipLib.Zip;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// ICSharp zip error log class.
    /// </summary>
    [ComVisible(false)]
    internal class ErrorLogZipSharp : ErrorLogZipBase, IErrorLog, INotifyPropertyChanged
    {
        #region public methods

        #region Properties

        /// <summary>
        /// Returns true is Zip is supported.
        /// </summary>
        private static bool? m_isSupported;
        /// <summary>
        /// The answer is computed once and then cached for the process, and any exception during
        /// the check counts as unsupported.
        /// </summary>
        public static bool IsSupported
        {
            get
            {
                // Calculate it if needed
                if (!m_isSupported.HasValue)
                {
                    try
                    {
                        // This call sits in a try because a missing zip library surfaces as a load
                        // exception when the probe method is called, not inside the probe.
                        m_isSupported = ZipSharpSupport.IsSupported;
                    }
                    catch (Exception)
                    {
                        m_isSupported = false;
                    }
                }

                // Return it
                return (bool)m_isSupported;
            }
        }

        /// <summary>
        /// Returns true if the passed file can be opened as a zip.
        /// </summary>
        /// <param name="path">Zip path.</param>
        /// <returns></returns>
        public static bool Supports(string path)
        {
            // This checks library support first, so a missing library gives false without
            // attempting to open the path.
            if (!IsSupported)
                return false;
            try
            {
                // Any failure to open the path, including a missing file, a bad path or a non-zip
                // file, ends in false through the catch below.
                return ZipSharpSupport.Supports(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Zip comment
        public const string ZipComment = "F&C error log for ";

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes a new instance of the ErrorLog class.
        /// </summary>
        /// <param name="directory">The containing error log directory.</param>
        /// <param name="baseName">The error log base name.</param>
        /// <param name="exists">True if the file set should exist already. (May not be the case for manual construction.)</param>
        /// <exception cref="ArgumentNullException">Thrown if directory is a null reference.</exception>
        /// <exception cref="ArgumentException">Thrown if baseName is an invalid file name, zero length or a null reference.</exception>
        public ErrorLogZipSharp(IErrorLogDirectory directory, string baseName, bool exists)
            : base(directory, baseName, exists)
        {
        }

        #endregion END public methods

        #endregion

        #region private methods

        /// <summary>
        /// Read the zip file using SharpZip library.
        /// </summary>
        protected override void ReadZip()
        {
            ZipFile zipFile = null;
            try
            {
                // The archive is opened and then always closed in the finally. An open failure is
                // swallowed, so the constructor still completes.
                zipFile = new ZipFile(PathZip);  // Open it all for reading
            }
            catch (Exception)
            {
            }
            finally
            {
                // Close it, even if we get an exception somewhere else
                if (zipFile != null)
                    zipFile.Close();
            }
        }

        /// <summary>
        /// Write the zip file using SharpZip library.
        /// </summary>
        protected override void WriteZip()
        {
            // Ensure that the current content is up to date
            CreateXmlContent();

            // Write it out...
            Stream fsOut = null;
            // The archive is rebuilt from scratch on every write: the manifest is regenerated
            // first, then every dictionary entry is written.
            ZipOutputStream zipOutputStream = null;
            try
            {
                // Make sure it doesn't already exist
                if (File.Exists(PathZip))
                    File.Delete(PathZip);

                // Open it all for writing
                fsOut = File.Create(PathZip, 65536);
                // The unqualified ZipComment used below resolves to this class's constant, which
                // hides the base class constant of the same name.
                zipOutputStream = new ZipOutputStream(fsOut);

                // Add a comment
                zipOutputStream.SetComment(ZipComment + BaseName);

                // Add files once at a time...
                foreach (KeyValuePair<string, ZipEntryContent> keyValue in FileContent)
                {
                    // Pick up the contents
                    string name = keyValue.Key;
                    ZipEntryContent zeContent = keyValue.Value;

                    // Add the entry and write its content...
                    ZipEntry zipEntry = new ZipEntry(name);
                    zipOutputStream.PutNextEntry(zipEntry);
                    // Text types are written UTF-8 encoded and pictures as stored. Entries are
                    // written in dictionary enumeration order.
                    byte[] buffer = zeContent.ContentBytes();
                    zipOutputStream.Write(buffer, 0, buffer.Length);
                }
                // Finish writes the central directory, and without it the archive cannot be opened
                // as a zip.
                zipOutputStream.Finish();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closing the zip stream also closes fsOut by default, and a second Close on an
                // already closed stream has no effect.
                if (zipOutputStream != null)
                    zipOutputStream.Close();
                if (fsOut != null)
                    fsOut.Close();
            }
        }

        #endregion private methods

        #region ZipSharpSupport Class

        /// <summary>
        /// ZipSharp Support Class.
        /// </summary>
        internal class ZipSharpSupport
        {
            /// <summary>
            /// Return true is Zip is supported.
            /// </summary>
            public static bool IsSupported
            {
                get
                {
                    // The probe builds a zip stream in memory only, so no file is created or
                    // touched.
                    MemoryStream msMemory = null;
                    ZipOutputStream zipOutputStream = null;
                    try
                    {
                        // Open it all for writing
                        msMemory = new MemoryStream();
                        zipOutputStream = new ZipOutputStream(msMemory);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    finally
                    {
                        // Close it, even if we get an exception somewhere else
                        if (zipOutputStream != null)
                            zipOutputStream.Close();
                        if (msMemory != null)
                            msMemory.Close();
                    }
                    return true;
                }
            }

            /// <summary>
            /// Returns true if the passed file can be opened as a zip.
            /// </summary>
            /// <param name="path">Path of the file to test.</param>
            /// <returns>True if the file is supported.</returns>
            public static bool Supports(string path)
            {
                ZipFile zipFile = null;
                try
                {
                    // Open it all for reading
                    zipFile = new ZipFile(path);
                }
                catch (Exception)
                {
                    // Any exception while opening means the file is not treated as a zip. The file
                    // is closed in the finally whenever it did open.
                    return false;
                }
                finally
                {
                    // Close it, even if we get an exception somewhere else
                    if (zipFile != null)
                        zipFile.Close();
                }
                return true;
            }
        }

        #endregion
    }
}
