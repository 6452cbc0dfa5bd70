/*
 * A named member of a DiskSignalGroup that records where its values sit in a block of records laid
 * out signal after signal. Every constructor chains to the one that rejects a null group and then
 * takes a name from a string, from another signal or from a number. InitializeOffsets fixes the
 * per-record byte size and start offset, and GetOffset then turns a record index into a byte
 * position.
 */
using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	public class DiskSignal: IStorageSignal
	{
		/// <summary>
		/// The chained constructor checks the group before the name is checked here.
		/// </summary>
		public DiskSignal(DiskSignalGroup signalGroup, string name): this(signalGroup)
		{
			if (name == null)
			{
				throw new NullReferenceException("DiskSignal must have a name");
			}
			this.name = name;
		}
		public DiskSignal(DiskSignalGroup signalGroup, ISignal signal): this(signalGroup)
		{
			if (signal.Name == null)
			{
				throw new NullReferenceException("DiskSignal must have a name");
			}
			name = signal.Name;
		}
		public DiskSignal(DiskSignalGroup signalGroup, int signalNumber): this(signalGroup)
		{
			// For example, signalNumber 3 gives the name "Signal3".
			name = "Signal" + signalNumber.ToString();
		}
		private string name = null;
		private DiskSignalGroup signalGroup = null;
		/// <summary>
		/// Stays -1 until InitializeOffsets runs, so GetOffset is only meaningful after that call.
		/// </summary>
		private int offset = -1;
		private int dataSize = 0;
		// simplified disposable interface
		protected bool disposed=false;

		public DiskSignal(DiskSignalGroup signalGroup)
		{
			if (signalGroup == null)
			{
				throw new NullReferenceException("DiskSignal must reference a signal group");
			}
			this.signalGroup = signalGroup;
		}

		public String Name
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


		~DiskSignal()
		{
			Dispose(false);
		}
		

		public void Dispose()
		{
			System.GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Only sets the flag, because a signal holds no resources of its own.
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


		/// <summary>
		/// Example: dimensions {2,3} and a 4-byte type give 6 elements and dataSize 24. With
		/// blockSize 10 and theOffset 100, offset becomes 100 and theOffset becomes 340. Empty
		/// dimensions count as one element.
		/// </summary>
		internal void InitializeOffsets(int blockSize, ref int theOffset)
		{
			int noOfDataElements = 1;
			for (int i = 0, n = signalGroup.Dimensions.Length; i < n; i++)
			{
				noOfDataElements *= signalGroup.Dimensions[i];
			}
			dataSize = DataFormatUtil.SizeOfDataType(signalGroup.DataType)*noOfDataElements;
			offset = theOffset;
			theOffset += blockSize*dataSize;
		}
		internal int GetOffset(int idx)
		{
			// With the numbers above, idx 2 gives 100 + 48 = 148.
			return offset + idx*dataSize;
		}
	}
}
