/*
 * Describes one signal of a DiskSignalGroup and where its data lies in the group's storage. Every
 * constructor ends in the one that rejects a null group, and InitializeOffsets must run before
 * GetOffset gives real positions.
 */
#region Using directives

using System;
using PRIROLOR.Platform.Data;

#endregion

namespace PRIROLOR.BasicEnv.Storage
{
    /// <summary>Interface of an open session presently open for a signal
    ///</summary>
    public class DiskSignal : IStorageSignal
    {
        private string name;
        private DiskSignalGroup signalGroup;

        private int dataSize;
        /// <summary>
        /// Stays -1 until InitializeOffsets assigns the signal's start position.
        /// </summary>
        private int offset = -1;

        protected bool disposed = false;

        public DiskSignal(DiskSignalGroup signalGroup, string name) : this(signalGroup)
        {
            if (name == null)
            {
                throw new System.NullReferenceException("DiskSignal must have a name");
            }

            this.name = name;
        }

        public DiskSignal(DiskSignalGroup signalGroup, ISignal signal) : this(signalGroup)
        {
            if (signal.Name == null)
            {
                throw new System.NullReferenceException("DiskSignal must have a name");
            }

            this.name = signal.Name;
        }

        public DiskSignal(DiskSignalGroup signalGroup, int signalNumber) : this(signalGroup)
        {
            // Example: signal number 7 gives the name "Signal7".
            name = "Signal" + signalNumber.ToString();
        }

        public DiskSignal(DiskSignalGroup signalGroup)
        {
            if (signalGroup == null)
            {
                throw new System.NullReferenceException("DiskSignal must reference a signal group");
            }
            this.signalGroup = signalGroup;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public ISignalGroup SignalGroup
        {
            get { return signalGroup; }
        }

        public bool IsConfigured
        {
            get { return true; }
        }

        #region Destructors and Dispose

        ~DiskSignal()
        {
            Dispose(false);
        }

        /// <summary>Implement IDisposable. </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Only the disposed flag changes; no resources are released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!disposed)
                {
                    disposed = true;
                }
            }
        }

        #endregion //System.IDisposable Members

        /// <summary>
        /// Each call claims blockSize samples for this signal and moves the shared running offset
        /// past them. Example: dimensions {2, 3}, an element size of 4 and blockSize 10 give
        /// dataSize 24; starting at 0 the signal gets offset 0 and theOffset becomes 240 for the
        /// next signal. With no dimensions count stays 1, as for a scalar.
        /// </summary>
        internal void InitializeOffsets(int blockSize, ref int theOffset)
        {
            int count = 1;

            for (int i = 0; i < signalGroup.Dimensions.Length; i++)
            {
                count *= signalGroup.Dimensions[i];
            }

            dataSize = DataFormatUtil.SizeOfDataType(signalGroup.DataType) * count;
            offset = theOffset;
            theOffset += blockSize * dataSize;
        }

        /// <summary>
        /// Index 3 in that example gives 0 + 3 * 24 = 72; idx is not checked against blockSize.
        /// </summary>
        internal int GetOffset(int idx)
        {
            return this.offset + (idx * this.dataSize);
        }
    }
}
