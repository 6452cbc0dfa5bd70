namespace PRIROLOR.Platform.Storage
{
	using System;

	/// <summary>
	/// Computes the sum of bytes in segments, ignoring the case when
	/// the sum exceeds 64K. This class is useful for computing a simple,
	/// but invariant checksum on binary data sets.
	/// </summary>
	public class CheckSum16
	{
		/// <summary>
		/// Index keeps track of the number of bytes added to the computation.
		/// This is significant because the composition of the checksum
		/// depends on the order and grouping. It is especially important
		/// to check the BytesIncluded property when adding many bytes in multiple
		/// steps in order to determine if the Add operation should be broken
		/// up into smaller segments.
		/// </summary>
		private int index;

		/// <summary>
		/// The current checksum of the bytes added so far.
		/// </summary>
		private ushort checkSum;

		/// <summary>
		/// Initializes a new instance of the <see cref='CheckSum16'/> class.
		/// </summary>
		public CheckSum16()
		{
			this.Reset();
		}

		/// <summary>
		/// Resets the checksum.
		/// </summary>
		public void Reset()
		{
			index = 0;
			checkSum = 0;
		}

		/// <summary>
		/// Adds the specified bytes into the checksum.
		/// </summary>
		/// <param name="v">The bytes to add to the checksum.</param>
		public void Add(byte[] v)
		{
			// Bytes at even running positions add to the low byte and odd ones to the high byte,
			// so {0x01, 0x02} gives 0x0201. Parity carries across calls through index, and sums
			// wrap past 0xFFFF. A null array throws.
			for (int i = v.Length, j = 0; j < i; j++) {
				if ((index % 2) == 0) {
					checkSum += v[j];
				}
				else {
					checkSum += (ushort) (256 * v[j]);
				}

				++index;
			}
		}

		/// <summary>
		/// Gets the check sum.
		/// </summary>
		/// <value>The check sum.</value>
		public byte[] CheckSum {
			get {
				// BitConverter uses the machine's byte order, so on little-endian hardware 0x0201
				// comes back as {0x01, 0x02}.
				return BitConverter.GetBytes(checkSum);
			}
		}

		/// <summary>
		/// Gets the bytes included.
		/// </summary>
		/// <value>The bytes included.</value>
		public int BytesIncluded {
			get {
				return index;
			}
		}
	}
}
