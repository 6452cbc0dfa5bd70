/*
 * Reads and writes setup files as a sequence of framed records, each holding one parameter group.
 * DiskSetup only checks the .setup suffix and hands out a DiskOpenSetup. With FileMode.Open that
 * object starts a reader (plus a writer for ReadWrite) at once; with FileMode.Create it waits for
 * CreateEnd. Callers register groups with AddGroup before reading or writing. ReadGroup matches
 * each record to a registered group by id and keeps unmatched records as OpaqueGroup objects, and
 * WriteToStorageSetup writes registered groups followed by those opaque ones, so unknown records
 * survive a read-write round trip.
 */
#region Using directives

using System;
using System.IO;
using System.Globalization;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using System.Collections;
using System.Text;

#endregion

namespace PRIROLOR.BasicEnv.Storage
{
    /// <summary>Interface for a setup file
    /// </summary>
    public class DiskSetup : DiskFile, IStorageSetup
    {
        public override StorageNodeType Type { get { return StorageNodeType.Setup; } }

        public DiskSetup(IStorageFolder parentFolder, string fileName)
            : base(parentFolder, fileName)
        {
            // The suffix is compared after lower-casing with the invariant culture, so
            // "Plant.SETUP" passes while "plant.setup.bak" throws; the check runs only after the
            // base constructor has run.
            if (!fileName.ToLower(CultureInfo.InvariantCulture).EndsWith(".setup"))
            {
                throw new ArgumentOutOfRangeException("DiskSetup: name must end with .setup. It's: " + fileName);
            }
        }

        public override IStorageOpenNode Open(FileAccess access)
        {
            // Opening with FileAccess.Write reaches the default branch of InternalOpen and throws
            // NotImplementedException.
            return new DiskOpenSetup(this, access, FileMode.Open);
        }

        public IStorageOpenSetup CreateBegin()
        {
            // Create mode starts no writer here; the caller adds groups and then calls CreateEnd
            // before writing anything.
            return new DiskOpenSetup(this, FileAccess.ReadWrite, FileMode.Create);
        }
    }

    /// <summary>
    /// Interface for an open session presently having an open a setup file
    /// </summary>
    public class DiskOpenSetup : DiskOpenFile, IStorageOpenSetup
    {
        /// <summary>
        /// Each record on disk is the magic word, group id, version, payload length, payload, the
        /// length again and a checksum, each fixed field two bytes wide.
        /// </summary>
        private const int magicWordLength = 2;
        private const int idLength = 2;
        private const int versionLength = 2;
        private const int firstLength16Length = 2;
        private const int secondLength16Length = 2;
        private const int checksumLength = 2;

        /// <summary>
        /// By these constants prologLength is 8, epilogLength is 4 and fixedLength is 12. The
        /// reader and writer Length values are checked against them.
        /// </summary>
        private const int prologLength = magicWordLength + idLength + versionLength +
                                         firstLength16Length;

        private const int epilogLength = checksumLength + secondLength16Length;

        private const int fixedLength = prologLength + epilogLength;

        private byte[] magicWordValue = new byte[2] { (byte)'G', (byte)(':') };

        /// <summary>
        /// Set once a reader or writer exists; opening for reading sets it too, not only creation.
        /// </summary>
        private bool isCreated = false;

        private SetupFileWriter setupFileWriter;
        private SetupFileReader setupFileReader;

        /// <summary>
        /// Groups registered by the caller through AddGroup; only these are filled from file
        /// records with a matching id.
        /// </summary>
        ArrayList groups;

        /// <summary>
        /// Records whose id matched no registered group, kept so WriteToStorageSetup can write them
        /// back.
        /// </summary>
        ArrayList opaqueGroups;

        public DiskOpenSetup(DiskSetup diskSetup, FileAccess access, FileMode fileMode)
            : base(diskSetup, fileMode, access)
        {
            groups = new ArrayList();
            opaqueGroups = new ArrayList();

            switch (fileMode)
            {
                case FileMode.Open:
                    {
                        InternalOpen(access);
                        break;
                    }
                case FileMode.Create:
                    break;
                default:
                    {
                        throw new ArgumentOutOfRangeException("fileMode", string.Format("DiskOpenSetup constructor. FileMode: '{0}' must be create or open", fileMode.ToString()));
                    }

            }
        }

        private void InternalOpen(FileAccess access)
        {
            if (groups == null)
            {
                throw new System.InvalidOperationException("Cannot open empty setup");
            }

            switch (access)
            {

                case FileAccess.Read:
                    {
                        // Read and ReadWrite both wrap the base Stream; with ReadWrite the reader
                        // and writer share that one stream.
                        setupFileReader = new SetupFileReader((FileStreamWin32)Stream);
                        isCreated = true;
                        break;
                    }

                case FileAccess.ReadWrite:
                    {
                        setupFileReader = new SetupFileReader((FileStreamWin32)Stream);
                        setupFileWriter = new SetupFileWriter((FileStreamWin32)Stream);
                        isCreated = true;
                        break;
                    }

                case FileAccess.Write:
                default:
                    throw new NotImplementedException("InternalOpen only implemented for FileAccess.Read and FileAccess.ReadWrite");
            }
        }

        public void CreateEnd()
        {
            if (groups == null)
            {
                throw new System.InvalidOperationException("Cannot create empty setup");
            }

            // IsConfigured needs at least one added group, so a setup with no groups cannot be
            // created.
            if (!IsConfigured)
            {
                throw new System.InvalidOperationException("Cannot create a setup that isn't fully configured");
            }

            setupFileWriter = new SetupFileWriter((FileStreamWin32)Stream);
            isCreated = true;
        }

        public void Close()
        {

            // Group lists are emptied before the streams close, so a reused object starts with no
            // registered or opaque groups.
            groups = new ArrayList();
            opaqueGroups = new ArrayList();

            try
            {
                if (setupFileWriter != null)
                {
                    setupFileWriter.Close();
                }

                if (setupFileReader != null)
                {
                    setupFileReader.Close();
                }
            }
            finally
            {
                // The finally block clears both helpers and closes the base file even if closing
                // the writer or reader throws.
                setupFileWriter = null;
                setupFileReader = null;
                base.Close();
            }
        }

        public void AddGroup(IStorageParameterGroup groupToAdd)
        {
            groups.Add(groupToAdd);
        }

        public bool IsConfigured
        {
            get
            {
                if (groups == null || groups.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool IsCreated
        {
            get { return isCreated; }
        }

        public void WriteToStorageSetup()
        {
            // Registered groups come first, then opaque groups captured by earlier reads, each
            // written as its own record.
            foreach (IStorageParameterGroup group in groups)
            {
                WriteGroup(group);
            }

            foreach (IStorageParameterGroup group in opaqueGroups)
            {
                WriteGroup(group);
            }
        }

        public void ReadFromStorageSetup()
        {
            // Reads until the reader reports end of file; a record that fails any framing check
            // throws IOException and ends the loop.
            while (!setupFileReader.EndOfFile)
            {
                ReadGroup();
            }
        }

        public void ReadFromStorageSetupReadOnlyAddedGroups()
        {
            // Stops early once every registered group has been filled, leaving later records
            // unread and not captured as opaque groups. With no registered groups the check passes
            // after the first record, so exactly one record is read, or none if the file is
            // already at its end.
            bool readAll = false;

            // mark all added groups as not read
            for (int gldx = 0; gldx < groups.Count; gldx++)
            {
                ((IStorageParameterGroup)groups[gldx]).GroupRead = false;
            }

            while (!setupFileReader.EndOfFile && !readAll)
            {
                ReadGroup();

                // assume all groups read 
                readAll = true;

                // if any group not read, we did not read all groups 
                for (int gldx = 0; gldx < groups.Count; gldx++)
                {
                    if (!((IStorageParameterGroup)groups[gldx]).GroupRead)
                    {
                        readAll = false;
                        break;
                    }
                }
            }
        }

        private void WriteGroup(IStorageParameterGroup group)
        {

            // Id, version and length are narrowed to ushort for their two-byte fields;
            // ParameterGroup.ParametersToBytes rejects payloads above 65535 bytes before this
            // cast.
            ushort id = (ushort)group.GroupId;
            ushort version = (ushort)group.Version;
            byte[][] byteRepresentations = null;

            int length = group.ParametersToBytes(out byteRepresentations);
            ushort lengthValue = (ushort)length;

            if (setupFileWriter == null)
            {
                throw new System.IO.IOException("WriteGroup: File is not open for write access");
            }


            // Reset comes before each record so that CheckSum and Length relate to this record
            // only. Example: a 20-byte payload must give Length 32 (12 + 20).
            setupFileWriter.Reset();
            setupFileWriter.Write(magicWordValue);
            setupFileWriter.Write(id);
            setupFileWriter.Write(version);
            setupFileWriter.Write(lengthValue);
            // Each parameter's bytes follow one another with no separators; only the length field
            // marks where the payload ends.
            for (int i = 0; i < byteRepresentations.GetLength(0); i++)
            {
                setupFileWriter.Write(byteRepresentations[i]);
            }
            setupFileWriter.Write(lengthValue);
            // CheckSum is taken from the writer after the second length field and before the
            // checksum itself is written; ReadGroup samples the reader's CheckSum at the same
            // point, so both sides cover the same span.
            setupFileWriter.Write(setupFileWriter.CheckSum);

            int tmpLength = setupFileWriter.Length;

            if (tmpLength != fixedLength + length)
            {
                throw new System.IO.IOException("Number of bytes written is inconsistent with length fields.");
            }
        }

        private void ReadGroup()
        {
            /* local variables for fileunpacking */
            byte[] tmpMagicWord = new byte[magicWordLength];
            ushort tmpId = 0;
            ushort tmpVersion = 0;
            ushort tmpLen1 = 0;
            ushort tmpLen2 = 0;
            ushort tmpCheckSum1 = 0;
            ushort tmpCheckSum2 = 0;


            // Reset mirrors the writer side, so Length and CheckSum below count only this record.
            setupFileReader.Reset();
            setupFileReader.Read(out tmpMagicWord, tmpMagicWord.GetLength(0));
            setupFileReader.Read(out tmpId);
            setupFileReader.Read(out tmpVersion);
            setupFileReader.Read(out tmpLen1);

            // The payload buffer is sized from the first length field, and Read then supplies the
            // payload through its out parameter.
            byte[] tmpByteRepresentation = new byte[(int)tmpLen1];

            setupFileReader.Read(out tmpByteRepresentation, tmpLen1);

            // Length here covers prolog plus payload: with a 20-byte payload it must be 8 + 20 =
            // 28, and fullLength after the epilog must be 12 + 20 = 32.
            int tmpLength = setupFileReader.Length;

            setupFileReader.Read(out tmpLen2);
            // The running checksum is sampled before the stored checksum is read, at the point
            // where WriteGroup took it.
            tmpCheckSum1 = setupFileReader.CheckSum;
            setupFileReader.Read(out tmpCheckSum2);

            // All checks below run only after the whole record has been consumed, so the reader
            // has already moved past a bad record when IOException is thrown.
            int fullLength = setupFileReader.Length;

            /* checking, if no error occurs when reading from file */

            if (tmpMagicWord[0] != magicWordValue[0] || tmpMagicWord[1] != magicWordValue[1])
            {
                throw new IOException("Invalid Magic Word read from file.");
            }

            if (tmpLen1 != tmpLen2)
            {
                throw new IOException("Two different length fields read from file.");
            }

            if (tmpLength != tmpLen1 + prologLength || fullLength != fixedLength + tmpLen1)
            {
                throw new IOException("Length fields inconsistent with number of bytes read from file.");
            }

            if (tmpCheckSum2 != tmpCheckSum1)
            {
                throw new IOException("Wrong checksum read from file");
            }

            bool groupFound = false;
            int maxGroups = groups.Count;
            IStorageParameterGroup group = null;

            // The first registered group with a matching id takes the payload and the file's
            // version; if two records share an id, the later one overwrites the earlier values.
            for (int index = 0; (index < maxGroups && !groupFound); index++)
            {
                group = (IStorageParameterGroup)groups[index];

                if (group.GroupId == tmpId)
                {
                    group.BytesToParameters(tmpByteRepresentation, tmpLen1, tmpVersion);
                    group.GroupRead = true;
                    groupFound = true;
                }
            }

            if (!groupFound)
            {
                /* create a new opaque group keeping id, version and byte representation as read. */
                IStorageParameterGroup tmpGroup = new OpaqueGroup(tmpId, tmpVersion, tmpByteRepresentation);
                // Each unmatched record adds another opaque entry; opaque groups are never matched
                // on later reads.
                opaqueGroups.Add(tmpGroup);
            }
        }

        public void WriteToTextFile(string textFileName)
        {
            Stream fileStream = new FileStreamWin32(textFileName, FileMode.Create, FileAccess.Write,
                                                FileShare.Write,4096);
            StreamWriter writer = new StreamWriter(fileStream, Encoding.ASCII);

            // Only registered groups are listed; opaque groups are left out, and registered groups
            // that are not ParameterGroup instances get a one-line note instead.
            foreach (IStorageParameterGroup group in groups)
            {
                if (group is ParameterGroup)
                {
                    ((ParameterGroup)group).WriteToTextFile(writer);
                }
                else
                {
                    writer.WriteLine("Could NOT write parameter group {0} to stream as it is not of type ParameterGroup", group.GroupId);
                }
            }

            writer.Close();
            fileStream.Close();
        }

        public ArrayList Groups
        {
            get { return groups; }
        }

        /// <summary>
        /// Stands in for a record whose id nobody registered: it has no parameters, returns the
        /// stored payload as one chunk and does nothing when loaded.
        /// </summary>
        private class OpaqueGroup : ParameterGroup
        {
            private byte[] variablePart;

            public OpaqueGroup(int id, int version, byte[] variablePart)
            {
                GroupId = id;
                Version = version;
                // The payload is cloned, so later changes to the array passed in do not alter what
                // gets written back.
                this.variablePart = (byte[])variablePart.Clone();
            }
            public override int ParametersToBytes(out byte[][] byteRepresentations)
            {
                byteRepresentations = new byte[1][];
                byteRepresentations[0] = variablePart;
                return variablePart.GetLength(0);
            }
            protected override void SetupLoaded(int savedVersion)
            {
            }
        }
    }
}
