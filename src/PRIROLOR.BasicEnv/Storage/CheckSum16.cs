/*
 * Keeps a running 16-bit sum over bytes fed through one or more Add calls, so that consecutive
 * bytes form little-endian words.
 */
using System;

namespace PRIROLOR.BasicEnv.Storage
{
	public class CheckSum16
	{
		private int index;
		private ushort checkSum;
		
		public CheckSum16()
		{
			Reset();
		}

		public void Reset()
		{
			index = 0;
			checkSum = 0;
		}

		public void Add(byte[] v)
		{
			int n = v.Length;
			for (int i=0;i<n;++i)
			{
				// The position persists across Add calls. Even positions add to the low byte and
				// odd positions add times 256. For example, bytes 1 and 2 give 0x0201. The sum
				// wraps past 65535.
				if ((index&1)==0)
					checkSum += v[i];
				else
					checkSum += (ushort)(256 * v[i]);
				
				++index;
			}
		}

		public byte[] CheckSum
		{
			get
			{ return BitConverter.GetBytes(checkSum); }
		}

		public int BytesIncluded
		{
			get
			{ return index; }
		}
	}
}
