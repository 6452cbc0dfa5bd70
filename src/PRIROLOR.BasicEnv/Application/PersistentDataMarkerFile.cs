/*
 * Holds a marker file in memory: the list of types, the list of entries kept sorted by start time,
 * and a queue of pending edits. Create or Open binds the object to a storage file and resets all
 * state, and Save writes the whole file only while the dirty flag is set. Edits arrive by two
 * routes. The Marker methods and AppendEntry change the entry list at once, and the next Flush,
 * Commit, Close or type rename writes them out. InsertEntry, DeleteEntry and UpdateEntry only add
 * to the queue, and Commit applies them in order. Every lookup by time uses a binary search, so
 * the entries must stay sorted after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The marker file of a logging project (e.g. "MarkerFile.dat"): the marker types (id, type,
    /// name) and the marker entries (type id, start time, end time, value), ordered by start time.
    /// An open marker has DateTime.MaxValue as end time. The file is read whole on Open and
    /// written whole on Commit, Flush and Close.
    /// File layout (binary, little endian): "BKMF", version (int), number of types (int), per type
    /// id (short), type (short), name (string); number of entries (int), per entry id (short),
    /// start ticks (long), end ticks (long), value (int).
    /// </summary>
    public class PersistentDataMarkerFile : IPersistentDataMarkerFile
    {
        private const string signature = "BKMF";
        private const int version = 1;

        private struct Entry
        {
            /// <summary>
            /// Stored as a short, while Marker.TypeID is a byte, so ToMarker keeps only the low 8
            /// bits.
            /// </summary>
            public short Id;
            public DateTime StartTime;
            public DateTime EndTime;
            public int Value;
        }

        private struct PendingEdit
        {
            public MarkerOperation Operation;
            /// <summary>
            /// Entry is the key used to find an entry (id, start time, value). NewEntry is used
            /// only by Update, as the replacement.
            /// </summary>
            public Entry Entry;
            public Entry NewEntry;
        }

        private readonly PersistentDataFlags flags;
        private IStorageFile storageFile;
        private readonly List<PersistentDataMarkerType> types = new List<PersistentDataMarkerType>();
        private readonly List<Entry> entries = new List<Entry>();
        private readonly List<PendingEdit> pending = new List<PendingEdit>();
        /// <summary>
        /// Set by every change to types or entries. Save writes nothing while it is false and
        /// clears it only after a completed write.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Cursor for SeekTime, Time and ReadEntry. Create and Open reset it to 0; inserts and
        /// deletes do not move it.
        /// </summary>
        private int index;

        public PersistentDataMarkerFile(PersistentDataFlags flags)
        {
            this.flags = flags;
        }

        #region Open, create, close

        public void Create(IPersistentDataProject project, string name, PersistentDataMarkerType[] markers)
        {
            Create(ProjectFile(project, name, true), markers);
        }

        public void Create(IPersistentDataProject project, string name, MarkerDescriptor[] markers)
        {
            Create(ProjectFile(project, name, true), markers);
        }

        public void Create(IStorageFile storageFile, MarkerDescriptor[] descriptors)
        {
            PersistentDataMarkerType[] markers = new PersistentDataMarkerType[descriptors.Length];
            for (int i = 0; i < descriptors.Length; i++)
            {
                // Only id and name are copied, so the type field of each new marker type keeps its
                // default of 0.
                markers[i].id = descriptors[i].TypeID;
                markers[i].name = descriptors[i].Name;
            }
            Create(storageFile, markers);
        }

        private void Create(IStorageFile file, PersistentDataMarkerType[] markers)
        {
            storageFile = file;
            types.Clear();
            types.AddRange(markers);
            entries.Clear();
            pending.Clear();
            index = 0;
            // Marked dirty so Save writes the header at once. An empty file still gets the
            // signature, version 1, its types and an entry count of 0.
            dirty = true;
            Save();
        }

        public void Open(IPersistentDataProject project, string name)
        {
            Open(ProjectFile(project, name, false));
        }

        /// <summary>
        /// Files of this layout have a single version, so there is nothing to upgrade.
        /// </summary>
        public void Open(IPersistentDataProject project, string name, bool allowUpgrade)
        {
            // allowUpgrade is ignored, and this call behaves exactly like Open(project, name).
            Open(ProjectFile(project, name, false));
        }

        public void Open(IStorageFile storageFile)
        {
            this.storageFile = storageFile;
            types.Clear();
            entries.Clear();
            pending.Clear();
            index = 0;
            dirty = false;

            // ProjectFile was called with create false, so a missing file has already raised
            // FileNotFoundException before this point.
            IStorageOpenFile open = (IStorageOpenFile)storageFile.Open(FileAccess.Read);
            try
            {
                BinaryReader reader = new BinaryReader(open.Stream);
                // BinaryReader uses UTF-8 here, the same default as BinaryWriter in Save, so the
                // four ASCII signature characters take four bytes.
                if (new string(reader.ReadChars(signature.Length)) != signature)
                    throw new InvalidDataException("'" + storageFile.Name + "' is not a marker file");
                int fileVersion = reader.ReadInt32();
                if (fileVersion != version)
                    throw new InvalidDataException("Marker file '" + storageFile.Name + "' has the unknown version " + fileVersion);
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    PersistentDataMarkerType type = new PersistentDataMarkerType();
                    type.id = reader.ReadInt16();
                    type.type = reader.ReadInt16();
                    type.name = reader.ReadString();
                    types.Add(type);
                }
                // Entries are added in file order and not sorted again. The binary searches
                // therefore depend on the file being written sorted, which Save does because the
                // list is kept sorted.
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    Entry entry = new Entry();
                    entry.Id = reader.ReadInt16();
                    entry.StartTime = new DateTime(reader.ReadInt64());
                    entry.EndTime = new DateTime(reader.ReadInt64());
                    entry.Value = reader.ReadInt32();
                    entries.Add(entry);
                }
            }
            finally
            {
                open.Close();
            }
        }

        /// <summary>Applies the edits not yet committed, writes the file and lets it go.</summary>
        public void Close()
        {
            // A second Close or Dispose does nothing, since the file reference is cleared below.
            if (storageFile == null)
                return;
            // Commit applies the queued edits and then saves, so Close writes both those edits and
            // any direct changes.
            Commit();
            storageFile = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void Flush()
        {
            // Writes only direct changes; queued edits stay queued until Commit.
            Save();
        }

        #endregion

        #region Marker types

        [Obsolete("As of \"Marker version 3\" this has been obsoleted, this property will ALWAYS return a 0 length array! - Please use IPersistentDataMakerFile.AllMarkers instead")]
        public PersistentDataMarkerType[] Markers
        {
            get { return types.ToArray(); }
        }

        public MarkerDescriptor[] Descriptors
        {
            get
            {
                MarkerDescriptor[] descriptors = new MarkerDescriptor[types.Count];
                for (int i = 0; i < types.Count; i++)
                {
                    descriptors[i] = new MarkerDescriptor();
                    // The cast to byte keeps only the low 8 bits of the id.
                    descriptors[i].TypeID = (byte)types[i].id;
                    descriptors[i].Name = types[i].name;
                }
                return descriptors;
            }
        }

        public void SetMarkerName(short id, string newName)
        {
            for (int i = 0; i < types.Count; i++)
            {
                // Renames every type with this id. Save runs even when no id matched, so it also
                // writes any direct entry changes made earlier.
                if (types[i].id == id)
                {
                    PersistentDataMarkerType type = types[i];
                    type.name = newName;
                    types[i] = type;
                    dirty = true;
                }
            }
            Save();
        }

        public void SetDescriptorName(short id, string newName)
        {
            SetMarkerName(id, newName);
        }

        #endregion

        #region Markers

        public void AddMarker(Marker marker)
        {
            Add(ToEntry(marker));
        }

        public void UpdateMarker(Marker oldMarker, Marker newMarker)
        {
            // Entries are matched by type, start time and value, never by end time. The new marker
            // is added again through Add, so a changed start time moves it to its sorted place.
            // Nothing is written until the next save.
            int i = Find(oldMarker.TypeID, oldMarker.StartTime, oldMarker.Value);
            if (i < 0)
                throw new ArgumentException("The marker to update is not in the marker file", "oldMarker");
            entries.RemoveAt(i);
            Add(ToEntry(newMarker));
        }

        public void DeleteMarker(Marker marker)
        {
            int i = Find(marker.TypeID, marker.StartTime, marker.Value);
            if (i < 0)
                throw new ArgumentException("The marker to delete is not in the marker file", "marker");
            entries.RemoveAt(i);
            dirty = true;
        }

        /// <summary>The marker of this type that starts at startTime, or null.</summary>
        public Marker GetMarker(DateTime startTime, byte typeID)
        {
            // Linear scan that returns the first matching entry in start-time order. The byte
            // typeID is compared with the short Id.
            foreach (Entry entry in entries)
            {
                if (entry.StartTime == startTime && entry.Id == typeID)
                    return ToMarker(entry);
            }
            return null;
        }

        /// <summary>The markers that overlap the time range, in order of their start times.</summary>
        public Marker[] GetMarkers(DateTime startTime, DateTime endTime)
        {
            List<Marker> markers = new List<Marker>();
            foreach (Entry entry in entries)
            {
                // Both ends are inclusive. An open marker, whose end is DateTime.MaxValue,
                // overlaps every range that ends at or after its start: for example, a marker from
                // 10:00 with no end is found for 11:00–12:00. The output keeps start-time order
                // because the entries are sorted.
                if (entry.StartTime <= endTime && entry.EndTime >= startTime)
                    markers.Add(ToMarker(entry));
            }
            return markers.ToArray();
        }

        /// <summary>The markers that start at startTime.</summary>
        public Marker[] FindMarkers(DateTime startTime)
        {
            List<Marker> markers = new List<Marker>();
            foreach (Entry entry in entries)
            {
                if (entry.StartTime == startTime)
                    markers.Add(ToMarker(entry));
            }
            return markers.ToArray();
        }

        /// <summary>The last marker that starts before time, or null.</summary>
        public Marker GetPrevious(DateTime time)
        {
            // Example: start times [1,2,2,5] and time 2 give LowerBound 1, so entry 0 (start 1) is
            // returned. A marker that starts exactly at time is not treated as previous.
            int i = LowerBound(time) - 1;
            return i >= 0 ? ToMarker(entries[i]) : null;
        }

        /// <summary>The first marker that starts after from, or null.</summary>
        public Marker GetNext(DateTime from)
        {
            // Example: start times [1,2,2,5] and from 2 give UpperBound 3, so the entry starting
            // at 5 is returned.
            int i = UpperBound(from);
            return i < entries.Count ? ToMarker(entries[i]) : null;
        }

        /// <summary>The largest entry value in the file; -1 when there is none.</summary>
        public int MaxValue
        {
            get
            {
                int max = -1;
                foreach (Entry entry in entries)
                    max = Math.Max(max, entry.Value);
                return max;
            }
        }

        public int EntryCount(DateTime startTime, DateTime endTime)
        {
            // Builds the whole marker array only to count it, using the same inclusive overlap
            // rule as GetMarkers.
            return GetMarkers(startTime, endTime).Length;
        }

        #endregion

        #region Entries

        public void InsertEntry(short id, DateTime startTime, DateTime endTime, int val)
        {
            PendingEdit edit = new PendingEdit();
            edit.Operation = MarkerOperation.Add;
            // Only queued: the getters do not see the entry until Commit.
            edit.Entry = NewEntry(id, startTime, endTime, val);
            pending.Add(edit);
        }

        public void DeleteEntry(short id, DateTime startTime, int val)
        {
            PendingEdit edit = new PendingEdit();
            edit.Operation = MarkerOperation.Delete;
            // The end time is left at MinValue because Find ignores end times.
            edit.Entry = NewEntry(id, startTime, DateTime.MinValue, val);
            pending.Add(edit);
        }

        public void UpdateEntry(short id, DateTime startTime, int val, DateTime newStartTime, DateTime newEndTime)
        {
            PendingEdit edit = new PendingEdit();
            edit.Operation = MarkerOperation.Update;
            edit.Entry = NewEntry(id, startTime, DateTime.MinValue, val);
            edit.NewEntry = NewEntry(id, newStartTime, newEndTime, val);
            pending.Add(edit);
        }

        /// <summary>
        /// Applies the inserts, deletes and updates in the order they were made and writes the
        /// file. An entry to delete or update that is not in the file is an error.
        /// </summary>
        public void Commit()
        {
            // Edits are applied in queue order, so an update or delete can target an entry
            // inserted earlier in the same batch.
            foreach (PendingEdit edit in pending)
            {
                if (edit.Operation == MarkerOperation.Add)
                {
                    Add(edit.Entry);
                    continue;
                }
                int i = Find(edit.Entry.Id, edit.Entry.StartTime, edit.Entry.Value);
                if (i < 0)
                {
                    // When an entry is missing, the whole queue is dropped. Edits applied before
                    // the failing one stay in memory, and nothing is written.
                    pending.Clear();
                    throw new InvalidOperationException(String.Format("Marker entry {0} at {1} is not in the marker file", edit.Entry.Id, edit.Entry.StartTime));
                }
                entries.RemoveAt(i);
                dirty = true;
                if (edit.Operation == MarkerOperation.Update)
                    Add(edit.NewEntry);
            }
            pending.Clear();
            Save();
        }

        public void AppendEntry(short id, DateTime startTime, DateTime endTime, int val)
        {
            // Goes straight into the entry list without queueing. It is written by the next Flush,
            // Commit, Close or type rename.
            Add(NewEntry(id, startTime, endTime, val));
        }

        #endregion

        #region Cursor

        /// <summary>Puts the cursor on the first entry that starts at or after time.</summary>
        [Obsolete("This method is obsolete and will be removed in later versions.")]
        public void SeekTime(DateTime time)
        {
            index = LowerBound(time);
        }

        /// <summary>Start time of the entry under the cursor (MaxValue past the end); setting it seeks.</summary>
        [Obsolete("This property is obsolete and will be removed in later versions.")]
        public DateTime Time
        {
            // Returns DateTime.MaxValue when the cursor is at or past the end of the entries.
            get { return index < entries.Count ? entries[index].StartTime : DateTime.MaxValue; }
            set { index = LowerBound(value); }
        }

        [Obsolete("This property is obsolete and will be removed in later versions.")]
        public Int32 Index
        {
            get { return index; }
            // No range check on set; ReadEntry treats any position outside the list as the end.
            set { index = value; }
        }

        /// <summary>
        /// Reads the entry under the cursor and moves the cursor on. Returns true when the cursor
        /// is past the last entry (nothing read).
        /// </summary>
        [Obsolete("This Method is obsolete and will be removed in later versions. Please use the GetMarker(s) method(s) instead")]
        public bool ReadEntry(out short id, out DateTime startTime, out DateTime endTime, out int val)
        {
            // Returns true (the end) with zeroed outputs; only a real read returns false and moves
            // the cursor on by one.
            if (index < 0 || index >= entries.Count)
            {
                id = 0;
                startTime = DateTime.MinValue;
                endTime = DateTime.MinValue;
                val = 0;
                return true;
            }
            Entry entry = entries[index++];
            id = entry.Id;
            startTime = entry.StartTime;
            endTime = entry.EndTime;
            val = entry.Value;
            return false;
        }

        #endregion

        #region Helpers

        private static IStorageFile ProjectFile(IPersistentDataProject project, string name, bool create)
        {
            IStorageFile file = project.StorageFolder.GetFile(name);
            if (file == null)
            {
                // Open needs an existing file. Create reuses a file that already exists and
                // overwrites it in its first Save.
                if (!create)
                    throw new FileNotFoundException("The project '" + project.Name + "' has no marker file '" + name + "'", name);
                file = project.StorageFolder.CreateFile(name);
            }
            return file;
        }

        private static Entry NewEntry(short id, DateTime startTime, DateTime endTime, int val)
        {
            Entry entry = new Entry();
            entry.Id = id;
            entry.StartTime = startTime;
            entry.EndTime = endTime;
            entry.Value = val;
            return entry;
        }

        private static Entry ToEntry(Marker marker)
        {
            return NewEntry(marker.TypeID, marker.StartTime, marker.EndTime, marker.Value);
        }

        private static Marker ToMarker(Entry entry)
        {
            Marker marker = new Marker();
            marker.TypeID = (byte)entry.Id;
            marker.StartTime = entry.StartTime;
            marker.EndTime = entry.EndTime;
            marker.Value = entry.Value;
            return marker;
        }

        /// <summary>Adds an entry after every entry that starts at the same time or earlier.</summary>
        private void Add(Entry entry)
        {
            // UpperBound puts the new entry after all entries with the same start time, so equal
            // start times keep the order they were added in. Example: starts [1,2,2,5] plus a new
            // start 2 gives position 3, so the list becomes [1,2,2,2(new),5].
            entries.Insert(UpperBound(entry.StartTime), entry);
            dirty = true;
        }

        private int Find(short id, DateTime startTime, int val)
        {
            // Scans only the run of entries with exactly this start time. If several entries match
            // type and value, the first one is used.
            for (int i = LowerBound(startTime); i < entries.Count && entries[i].StartTime == startTime; i++)
            {
                if (entries[i].Id == id && entries[i].Value == val)
                    return i;
            }
            return -1;
        }

        /// <summary>Position of the first entry that starts at or after time.</summary>
        private int LowerBound(DateTime time)
        {
            // Half-open search over [low, high). Example: starts [1,2,2,5] and time 2 go middle 2
            // (not < 2, high = 2), then middle 1 (not < 2, high = 1), then middle 0 (< 2, low =
            // 1), and the result is 1.
            int low = 0, high = entries.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (entries[middle].StartTime < time)
                    low = middle + 1;
                else
                    high = middle;
            }
            return low;
        }

        /// <summary>Position of the first entry that starts after time.</summary>
        private int UpperBound(DateTime time)
        {
            // Same search as LowerBound but with <=. For starts [1,2,2,5] and time 2 it ends at 3,
            // just past the equal start times.
            int low = 0, high = entries.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (entries[middle].StartTime <= time)
                    low = middle + 1;
                else
                    high = middle;
            }
            return low;
        }

        /// <summary>
        /// Writes the file when something changed. With IgnoreWriteOnReadOnlyDevice a file on a
        /// read-only device is left as it is.
        /// </summary>
        private void Save()
        {
            if (!dirty || storageFile == null)
                return;
            // A read-only device is skipped without clearing dirty, so the changes stay marked as
            // unsaved.
            if ((flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0 && storageFile.Device.IsReadOnly)
                return;

            IStorageOpenFile open = (IStorageOpenFile)storageFile.Open(FileAccess.Write);
            try
            {
                BinaryWriter writer = new BinaryWriter(open.Stream);
                writer.Write(signature.ToCharArray());
                writer.Write(version);
                writer.Write(types.Count);
                foreach (PersistentDataMarkerType type in types)
                {
                    writer.Write(type.id);
                    writer.Write(type.type);
                    // A null type name is written as an empty string, because
                    // BinaryWriter.Write(string) does not accept null.
                    writer.Write(type.name ?? "");
                }
                writer.Write(entries.Count);
                foreach (Entry entry in entries)
                {
                    writer.Write(entry.Id);
                    writer.Write(entry.StartTime.Ticks);
                    writer.Write(entry.EndTime.Ticks);
                    writer.Write(entry.Value);
                }
                writer.Flush();
            }
            finally
            {
                open.Close();
            }
            // Reached only when the write did not throw; after a failed write the object stays
            // dirty and the next Save tries again.
            dirty = false;
        }

        #endregion
    }
}
