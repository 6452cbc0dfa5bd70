using System;
using System.Collections;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Time axis of a data buffer: numberOfEntries entries used as a ring. The oldest entry
	/// (offset 0) has firstTime; each later entry is one periodTime later, except from entries
	/// whose time was fixed with FixTime on, which count on from their fixed time. Time 0 is
	/// StartTime.
	/// </summary>
	public class TimeAxis : IDataBufferTimeAxis
	{
		private long periodTime;
		private DateTime startTime;
		private ISignalGroup signalGroup;
		private int numberOfEntries;
		private int firstIndex;
		private long firstTime;
		// buffer index -> fixed time (long)
		private Hashtable fixedTimes = new Hashtable();
		private DataDescriptors dataDescriptors;

		public TimeAxis()
		{
			Initialize(new DataBufferTimeAxisParams());
		}

		public void Initialize(DataBufferTimeAxisParams timeAxisParams)
		{
			periodTime = timeAxisParams.PeriodTime;
			startTime = timeAxisParams.StartTime;
			signalGroup = timeAxisParams.SignalGroup;
			numberOfEntries = timeAxisParams.NumberOfEntries;
			firstIndex = 0;
			firstTime = 0;
			fixedTimes.Clear();
			dataDescriptors = new DataDescriptors(this);
		}

		public DataDescriptors DataDescriptors
		{
			get { return dataDescriptors; }
		}

		public long PeriodTime
		{
			get { return periodTime; }
		}

		public DateTime StartTime
		{
			get { return startTime; }
		}

		public ISignalGroup SignalGroup
		{
			get { return signalGroup; }
		}

		public int NumberOfEntries
		{
			get { return numberOfEntries; }
		}

		public int NormalizeIndex(int index)
		{
			index %= numberOfEntries;
			return index < 0 ? index + numberOfEntries : index;
		}

		/// <summary>
		/// Position of a buffer index counted from the oldest entry.
		/// </summary>
		internal int IndexToOffset(int index)
		{
			return NormalizeIndex(index - firstIndex);
		}

		public long IndexToTime(int index)
		{
			return OffsetToTime(IndexToOffset(index));
		}

		/// <summary>
		/// The index whose time is nearest, or -1 when the time lies before the oldest entry or
		/// after the last one.
		/// </summary>
		public int TimeToIndex(long time)
		{
			if (time < firstTime)
				return -1;

			// Find the last section (start or fixed entry) that begins at or before the time
			int baseOffset = 0;
			long baseTime = firstTime;
			int nextOffset = numberOfEntries;
			foreach (DictionaryEntry entry in fixedTimes)
			{
				int offset = IndexToOffset((int)entry.Key);
				long fixedTime = (long)entry.Value;
				if (fixedTime <= time && offset >= baseOffset)
				{
					baseOffset = offset;
					baseTime = fixedTime;
				}
			}
			foreach (DictionaryEntry entry in fixedTimes)
			{
				int offset = IndexToOffset((int)entry.Key);
				if (offset > baseOffset && offset < nextOffset)
					nextOffset = offset;
			}

			long steps = (time - baseTime + periodTime / 2) / periodTime;
			if (baseOffset + steps >= nextOffset)
			{
				if (nextOffset == numberOfEntries)
					return -1;
				steps = nextOffset - 1 - baseOffset;
			}
			return NormalizeIndex(firstIndex + baseOffset + (int)steps);
		}

		public void AdvanceTime(int deltaIndex)
		{
			long newFirstTime = OffsetToTime(deltaIndex);

			ArrayList freed = new ArrayList();
			foreach (DictionaryEntry entry in fixedTimes)
			{
				if (IndexToOffset((int)entry.Key) < deltaIndex)
					freed.Add(entry.Key);
			}
			foreach (object index in freed)
				fixedTimes.Remove(index);

			dataDescriptors.Release(firstIndex, deltaIndex);

			firstIndex = NormalizeIndex(firstIndex + deltaIndex);
			firstTime = newFirstTime;
		}

		public void FixTime(int index, long time)
		{
			fixedTimes[NormalizeIndex(index)] = time;
		}

		/// <summary>
		/// The first index at or after the given one whose time is fixed, or -1.
		/// </summary>
		public int GetNextFixedTimeIndex(int index)
		{
			int startOffset = IndexToOffset(index);
			int foundIndex = -1;
			int foundOffset = int.MaxValue;
			foreach (DictionaryEntry entry in fixedTimes)
			{
				int offset = IndexToOffset((int)entry.Key);
				if (offset >= startOffset && offset < foundOffset)
				{
					foundOffset = offset;
					foundIndex = (int)entry.Key;
				}
			}
			return foundIndex;
		}

		public bool AnyFixedTimeIndices
		{
			get { return fixedTimes.Count > 0; }
		}

		private long OffsetToTime(int offset)
		{
			int baseOffset = 0;
			long baseTime = firstTime;
			foreach (DictionaryEntry entry in fixedTimes)
			{
				int fixedOffset = IndexToOffset((int)entry.Key);
				if (fixedOffset <= offset && fixedOffset >= baseOffset)
				{
					baseOffset = fixedOffset;
					baseTime = (long)entry.Value;
				}
			}
			return baseTime + (offset - baseOffset) * periodTime;
		}
	}
}
