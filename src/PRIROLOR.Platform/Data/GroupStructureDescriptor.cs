/*
 * Stores the shape of one signal group and moves it to and from a stream as a single record. Write
 * puts the common header through the base Write, then the version, group name, signal count, entry
 * size and one name per signal. Read takes the same fields in the same order after the base Read,
 * then checks the checksum. DataLength gives the size of that body from the current name lengths,
 * so it has to match what Write puts. Clone makes a copy with its own name array.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Describes one signal group of a recording: its name, the number of signals, the size in
    /// bytes of one entry of a signal, and the signal names.
    /// </summary>
    [Serializable]
    public class GroupStructureDescriptor : DataDescriptorBase, IDataDescriptor
    {
        public const long DescriptorType = 1;

        /// <summary>
        /// Written ahead of the fields; Read rejects a record whose version differs.
        /// </summary>
        protected const short version = 1;

        private string groupName;
        private int numberOfSignals;
        private int signalEntrySize;
        private string[] signalNames;

        /// <summary>
        /// Chains to the default constructor for the base setup, then overwrites category, group
        /// index and index. All names start as null until AddSignalName fills them.
        /// </summary>
        public GroupStructureDescriptor(string groupName, DataDescriptorCategory category, int groupIndex, int index, int numberOfSignals, int signalEntrySize) : this()
        {
            this.category = category;
            this.groupIndex = groupIndex;
            this.index = index;
            this.groupName = groupName;
            this.numberOfSignals = numberOfSignals;
            this.signalEntrySize = signalEntrySize;
            this.signalNames = new string[numberOfSignals];
        }

        public GroupStructureDescriptor() : base("GroupStructureDescriptor", DataDescriptorCategory.SignalGroup, 0, 0)
        {
            groupName = "";
            signalNames = new string[0];
        }

        public override object Clone()
        {
            GroupStructureDescriptor clone = new GroupStructureDescriptor(groupName, category, groupIndex, index, numberOfSignals, signalEntrySize);
            // Copies the names into the clone's own array, so setting a name on the clone leaves
            // this object unchanged.
            signalNames.CopyTo(clone.signalNames, 0);
            return clone;
        }

        public override long Type
        {
            get
            {
                return DescriptorType;
            }
        }

        public string GroupName
        {
            get { return groupName; }
        }

        public int NumberOfSignals
        {
            get { return numberOfSignals; }
        }

        public int SignalEntrySize
        {
            get { return signalEntrySize; }
        }

        public void AddSignalName(int signalIndex, string signalName)
        {
            // signalIndex must be in 0 to NumberOfSignals minus 1; otherwise the array access
            // throws IndexOutOfRangeException.
            signalNames[signalIndex] = signalName;
        }

        public string GetSignalName(int signalIndex)
        {
            return signalNames[signalIndex];
        }

        /// <summary>
        /// Returns true if the record was not completely written yet. Returns false after the
        /// checksum passes.
        /// </summary>
        public override bool Read(Stream stream, byte[] byteArray)
        {
            // Stored on the instance because the base Read and the Get methods take no stream or
            // buffer argument.
            this.stream = stream;
            this.byteArray = byteArray;
            Read();
            short actualVersion;
            try
            {
                actualVersion = GetInt16();
                // Fields are replaced only when the version matches. With any other version the
                // object keeps its old contents, and the throw below follows.
                if (actualVersion == version)
                {
                    groupName = GetString();
                    numberOfSignals = GetInt32();
                    signalEntrySize = GetInt32();
                    signalNames = new string[numberOfSignals];
                    for (int i = 0; i < numberOfSignals; i++)
                    {
                        signalNames[i] = GetString();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // A getter that runs out of written data ends the read here without checking the
                // version or the checksum.
                return true;
            }
            if (actualVersion != version)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot de-serialize 'GroupStructureDescriptor' object - expected version: {0}, serialized data has version: {1}", GroupStructureDescriptor.version, actualVersion));
            }
            // The checksum is computed and checked only after the whole body has been read.
            CalculateCheckSum();
            CheckSumCheck();
            return false;
        }

        public override void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;
            Write(time, entryNumber);
            PutInt16(version);
            PutString(groupName);
            PutInt32(numberOfSignals);
            PutInt32(signalEntrySize);
            for (int i = 0; i < numberOfSignals; i++)
            {
                // A null name is written as an empty string, so after Read that signal has an
                // empty name instead of null.
                PutString(signalNames[i] == null ? "" : signalNames[i]);
            }
            WriteRecord();
        }

        /// <summary>
        /// Bytes of data after the common header: version, name, count, size and the names
        /// (each string is a 4 byte length and 2 bytes per character).
        /// </summary>
        protected override short DataLength
        {
            get
            {
                // Counts 2 bytes for the version, 4 plus 2 per character for the group name, then
                // 4 and 4 for the two counts.
                int length = 2 + 4 + 2 * groupName.Length + 4 + 4;
                for (int i = 0; i < numberOfSignals; i++)
                {
                    // Null names count as zero characters, matching what Write puts. Example:
                    // group "Temp" with names "a" and "bc" gives 2+4+8+4+4 = 22, then 22+6+8 = 36
                    // bytes.
                    length += 4 + 2 * (signalNames[i] == null ? 0 : signalNames[i].Length);
                }
                return (short)length;
            }
        }
    }
}
