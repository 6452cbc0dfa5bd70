/*
 * A disposable marker file tied either to a project and name or to a storage file, set up through
 * overloaded Create and Open calls and ended with Close. Markers are handled in two ways. Whole
 * Marker objects go through add, update, delete and time-based lookups. Raw entries, keyed by a
 * short id, a start time and an int value, go through insert, update, delete, append and Commit.
 */
using System;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataMarkerFile : IDisposable
    {

        [Obsolete("As of \"Marker version 3\" this has been obsoleted, this property will ALWAYS return a 0 length array! - Please use IPersistentDataMakerFile.AllMarkers instead")]
        PersistentDataMarkerType[] Markers { get; }
        MarkerDescriptor[] Descriptors { get; } 
        void SetMarkerName(short id, string newName);
        void SetDescriptorName(short id, string newName);

        void Create(IPersistentDataProject project, string name, PersistentDataMarkerType[] markers);
        void Create(IPersistentDataProject project, string name, MarkerDescriptor[] markers);
        void Create(IStorageFile storageFile, MarkerDescriptor[] descriptors);
        void Open(IPersistentDataProject project, string name);
        void Open(IStorageFile storageFile);
        /// <summary>
        /// Only this Open overload takes allowUpgrade; the other two give no such choice.
        /// </summary>
        void Open(IPersistentDataProject project, string name, bool allowUpgrade);
        void Close();
        void Flush();

        void AddMarker(Marker marker);
        void UpdateMarker(Marker oldMarker, Marker newMarker);
        void DeleteMarker(Marker marker);

        /// <summary>
        /// Here markers are looked up by start time plus a byte type id, while the entry and naming
        /// methods use a short id.
        /// </summary>
        Marker GetMarker(DateTime startTime, byte typeID);
        Marker[] GetMarkers(DateTime startTime, DateTime endTime);
        Marker[] FindMarkers(DateTime startTime);
        Marker GetPrevious(DateTime time);
        Marker GetNext(DateTime from);

        void InsertEntry(short id, DateTime startTime, DateTime endTime, int val);
        void DeleteEntry(short id, DateTime startTime, int val);
        void UpdateEntry(short id, DateTime startTime, int val, DateTime newStartTime, DateTime newEndTime);
        void Commit();

        void AppendEntry(short id, DateTime startTime, DateTime endTime, int val);

        int MaxValue { get; }
        int EntryCount(DateTime startTime, DateTime endTime);


        /// <summary>
        /// Marked obsolete, like Time, Index and ReadEntry below, so every use of this cursor-style
        /// group is flagged.
        /// </summary>
        [Obsolete("This method is obsolete and will be removed in later versions.")]
        void SeekTime(DateTime time);
        [Obsolete("This property is obsolete and will be removed in later versions.")]
        DateTime Time { get; set; }
        [Obsolete("This property is obsolete and will be removed in later versions.")]
        Int32 Index { get; set; }
        [Obsolete("This Method is obsolete and will be removed in later versions. Please use the GetMarker(s) method(s) instead")]
        bool ReadEntry(out short id, out DateTime startTime, out DateTime endTime, out int val);




    }
} 
