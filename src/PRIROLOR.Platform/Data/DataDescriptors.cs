using System;
using System.Collections;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// The data descriptors of a data buffer, kept by buffer index: a descriptor set at an index
	/// describes the data from that entry on. The initial descriptors describe the data from the
	/// oldest entry of the time axis on; when entries are freed, the descriptors set on them become
	/// initial descriptors. Indices are ordered from the oldest entry of the time axis.
	/// </summary>
	public class DataDescriptors
	{
		private TimeAxis timeAxis;
		private ArrayList initialDescriptors = new ArrayList();
		// buffer index -> ArrayList of IDataDescriptor
		private Hashtable descriptors = new Hashtable();

		public DataDescriptors(TimeAxis timeAxis)
		{
			this.timeAxis = timeAxis;
		}

		/// <summary>
		/// True when any descriptor is set on an entry (initial descriptors do not count).
		/// </summary>
		public bool AnyDataDescriptors
		{
			get { return descriptors.Count > 0; }
		}

		public void SetInitialDataDescriptor(IDataDescriptor descriptor)
		{
			Replace(initialDescriptors, descriptor);
		}

		public void SetDataDescriptor(int index, IDataDescriptor descriptor)
		{
			ArrayList list = (ArrayList)descriptors[index];
			if (list == null)
			{
				list = new ArrayList();
				descriptors[index] = list;
			}
			Replace(list, descriptor);
		}

		public IDataDescriptor[] GetChangedDataDescriptors(int index)
		{
			ArrayList list = (ArrayList)descriptors[index];
			if (list == null)
				return new IDataDescriptor[0];
			return (IDataDescriptor[])list.ToArray(typeof(IDataDescriptor));
		}

		/// <summary>
		/// The descriptor valid at the index: the last one set at or before it, else the initial
		/// one. Index -1 gives the initial descriptor.
		/// </summary>
		public IDataDescriptor GetDataDescriptor(int index, long type, DataDescriptorCategory category, int descriptorIndex)
		{
			if (index != -1)
			{
				int offset = timeAxis.IndexToOffset(index);
				IDataDescriptor found = null;
				int foundOffset = -1;
				foreach (DictionaryEntry entry in descriptors)
				{
					int entryOffset = timeAxis.IndexToOffset((int)entry.Key);
					if (entryOffset <= offset && entryOffset > foundOffset)
					{
						IDataDescriptor descriptor = Find((ArrayList)entry.Value, type, category, descriptorIndex);
						if (descriptor != null)
						{
							found = descriptor;
							foundOffset = entryOffset;
						}
					}
				}
				if (found != null)
					return found;
			}
			return Find(initialDescriptors, type, category, descriptorIndex);
		}

		/// <summary>
		/// The first index at or after the given one where descriptors are set, or -1.
		/// </summary>
		public int GetNextDataDescriptorIndex(int index)
		{
			IDataDescriptor foundDescriptor;
			return GetNextDataDescriptorIndex(index, 0, DataDescriptorCategory.Recording, 0, out foundDescriptor, false);
		}

		/// <summary>
		/// The first index at or after the given one where a descriptor of this type, category
		/// and index is set, or -1.
		/// </summary>
		public int GetNextDataDescriptorIndex(int index, long type, DataDescriptorCategory category, int dataDescriptorIndex, out IDataDescriptor foundDescriptor)
		{
			return GetNextDataDescriptorIndex(index, type, category, dataDescriptorIndex, out foundDescriptor, true);
		}

		/// <summary>
		/// Reports the descriptors set on count entries from index to the handler registered for
		/// their type; connecteeIndex is the caller's index of the first entry.
		/// </summary>
		public void ParseDataDescriptors(int connecteeIndex, int index, int count, Hashtable handlers)
		{
			int numberOfEntries = timeAxis.NumberOfEntries;
			for (int i = 0; i < count; i++)
			{
				ArrayList list = (ArrayList)descriptors[(index + i) % numberOfEntries];
				if (list == null)
					continue;
				foreach (IDataDescriptor descriptor in list)
				{
					DescriptorChangedHandler handler = (DescriptorChangedHandler)handlers[descriptor.Type];
					if (handler != null)
						handler(connecteeIndex + i, descriptor);
				}
			}
		}

		/// <summary>
		/// Entries from index on are freed: their descriptors become the initial ones.
		/// </summary>
		internal void Release(int index, int count)
		{
			int numberOfEntries = timeAxis.NumberOfEntries;
			for (int i = 0; i < count && descriptors.Count > 0; i++)
			{
				int entryIndex = (index + i) % numberOfEntries;
				ArrayList list = (ArrayList)descriptors[entryIndex];
				if (list == null)
					continue;
				foreach (IDataDescriptor descriptor in list)
					Replace(initialDescriptors, descriptor);
				descriptors.Remove(entryIndex);
			}
		}

		private int GetNextDataDescriptorIndex(int index, long type, DataDescriptorCategory category, int dataDescriptorIndex, out IDataDescriptor foundDescriptor, bool match)
		{
			int offset = timeAxis.IndexToOffset(index);
			int foundIndex = -1;
			int foundOffset = int.MaxValue;
			foundDescriptor = null;
			foreach (DictionaryEntry entry in descriptors)
			{
				int entryOffset = timeAxis.IndexToOffset((int)entry.Key);
				if (entryOffset >= offset && entryOffset < foundOffset)
				{
					IDataDescriptor descriptor = null;
					if (match)
					{
						descriptor = Find((ArrayList)entry.Value, type, category, dataDescriptorIndex);
						if (descriptor == null)
							continue;
					}
					foundIndex = (int)entry.Key;
					foundOffset = entryOffset;
					foundDescriptor = descriptor;
				}
			}
			return foundIndex;
		}

		private static IDataDescriptor Find(ArrayList list, long type, DataDescriptorCategory category, int descriptorIndex)
		{
			foreach (IDataDescriptor descriptor in list)
			{
				if (descriptor.Type == type && descriptor.Category == category && descriptor.Index == descriptorIndex)
					return descriptor;
			}
			return null;
		}

		private static void Replace(ArrayList list, IDataDescriptor descriptor)
		{
			IDataDescriptor old = Find(list, descriptor.Type, descriptor.Category, descriptor.Index);
			if (old != null)
				list.Remove(old);
			list.Add(descriptor);
		}
	}
}
