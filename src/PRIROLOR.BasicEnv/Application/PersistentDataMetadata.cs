/*
 * Reads and writes metadata fields as annotations of one storage group, where each field number
 * owns a set of named values. Every public method first picks the group: the one passed in, or
 * else the folder's MetaData group. Then, under the lock shared with PersistentData, it loads the
 * group and reads or changes annotations; writes save the whole group back, passing whether write
 * errors on a read-only device are ignored. Write and GetMetaData mirror each other: values go out
 * as invariant-culture text or enum names and come back through the matching Parse calls. Change
 * events are raised only after the lock is released.
 */
using System;
using System.Globalization;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The metadata fields of a project or of a user (the defaults for new projects), kept in the
    /// annotation group "MetaData" of its folder (MetaData.xml): one group per field number, one
    /// annotation per value (MetaDataHeader, MetaDataType, EntryValue1...).
    /// </summary>
    public class PersistentDataMetadata : IPersistentDataMetadata
    {
        /// <summary>
        /// Name of the folder's annotation group, used whenever a caller passes no group.
        /// </summary>
        internal const string GroupName = "MetaData";

        /// <summary>
        /// Owner of the shared lockObject, the flags and the change event; every load, change and
        /// save here runs under its lock.
        /// </summary>
        private readonly PersistentData persistentData;
        private readonly IStorageFolder storageFolder;

        internal PersistentDataMetadata(PersistentData persistentData, IStorageFolder storageFolder)
        {
            this.persistentData = persistentData;
            this.storageFolder = storageFolder;
        }

        /// <summary>
        /// A group passed in wins; null falls back to the folder's MetaData group, so the same
        /// methods work on any group with this layout.
        /// </summary>
        private IStorageAnnotationGroup Group(IStorageAnnotationGroup annotationGroup)
        {
            return annotationGroup ?? storageFolder.GetAnnotationGroup(GroupName);
        }

        /// <summary>
        /// Passed to every SaveAnnotationsGroups call; true only when PersistentData has the
        /// IgnoreWriteOnReadOnlyDevice flag set.
        /// </summary>
        private bool IgnoreWriteError
        {
            get { return (persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0; }
        }

        /// <summary>
        /// Returns null when the annotation is absent, which GetMetaData uses to keep the default
        /// of a value never stored; a stored empty string comes back as empty text, not null.
        /// </summary>
        private static string Get(IStorageAnnotationGroup group, int number, string name)
        {
            IStorageAnnotation annotation = group.GetAnnotation(number, name);
            return annotation == null ? null : annotation.Value;
        }

        /// <summary>
        /// Updates an existing annotation in place or adds a new one, so writing a field twice
        /// never creates two annotations with the same number and name.
        /// </summary>
        private static void Set(IStorageAnnotationGroup group, int number, string name, string value)
        {
            IStorageAnnotation annotation = group.GetAnnotation(number, name);
            if (annotation == null)
                group.NewAnnotation(number, name, value);
            else
                annotation.Value = value;
        }

        /// <summary>
        /// The invariant culture keeps the text independent of the device locale: 2.5 is always
        /// written as "2.5", which the invariant Parse calls in GetMetaData read back.
        /// </summary>
        private static string ToText(IConvertible value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the stored values of one field; only the values of its type are written.
        /// </summary>
        private static void Write(IStorageAnnotationGroup group, MetaDataPreferences md)
        {
            // Annotations are keyed by the field's own mdNumber, not by its position in any array.
            int number = md.mdNumber;
            Set(group, number, "MetaDataNumber", ToText(number));
            // Enums are stored by member name and read back with Enum.Parse, so a stored name the
            // enum no longer defines cannot be read.
            Set(group, number, "MetaDataValue", md.mdValue.ToString());
            Set(group, number, "MetaDataHeader", md.mdHeader ?? "");
            Set(group, number, "MetaDataType", md.mdType.ToString());
            // Only the values of the current type are written; values of other types stay as they
            // were stored, and GetMetaData reads them back regardless of type.
            switch (md.mdType)
            {
                case MetaDataType.Text:
                    Set(group, number, "MetaDataEntryText", md.mdEntryText ?? "");
                    break;
                case MetaDataType.PickList:
                    Set(group, number, "MetaDataEntryNumber", ToText(md.mdEntryNo));
                    // Entries are numbered from 1, so three entries become EntryValue1,
                    // EntryValue2 and EntryValue3. A null array writes none, and a null entry is
                    // stored as empty text. Higher-numbered entries stored earlier are left in
                    // place.
                    for (int i = 0; md.mdEntryValues != null && i < md.mdEntryValues.Length; i++)
                        Set(group, number, "EntryValue" + (i + 1).ToString(), md.mdEntryValues[i] ?? "");
                    break;
                case MetaDataType.Number:
                    Set(group, number, "MetaDataCurrentNumber", ToText(md.mdCurrentNo));
                    break;
                case MetaDataType.Index:
                    Set(group, number, "MetaDataCurrentIndex", ToText(md.mdCurrentIndex));
                    Set(group, number, "MetaDataStep", ToText(md.mdStep));
                    Set(group, number, "MetaDataLowLimit", ToText(md.mdLowLimit));
                    Set(group, number, "MetaDataHighLimit", ToText(md.mdHighLimit));
                    break;
            }
        }

        /// <summary>
        /// Removes one annotation by field number and name; when it is not stored, the method
        /// returns inside the lock without saving and without raising an event.
        /// </summary>
        public void RemovePreferenceValue(IStorageAnnotationGroup annotationGroup, int group, string annotationName, bool sendEvent)
        {
            IStorageAnnotationGroup storage = Group(annotationGroup);
            lock (persistentData.lockObject)
            {
                storage.LoadAnnotationsGroups();
                if (storage.GetAnnotation(group, annotationName) == null)
                    return;
                storage.RemoveAnnotation(group, annotationName);
                storage.SaveAnnotationsGroups(IgnoreWriteError);
            }
            // Raised after the lock is released, so listeners run without holding it.
            if (sendEvent)
                OnMetaData(PersistentDataObjectType.MetaData, PersistentDataMetaDataEventType.MetaDataRemoved);
        }

        /// <summary>
        /// Forwards to PersistentData.OnChanged with this instance as sender and no user object.
        /// </summary>
        public void OnMetaData(PersistentDataObjectType objectType, object eventType)
        {
            persistentData.OnChanged(objectType, this, eventType, null, null);
        }

        /// <summary>
        /// Reads every field into mdPreferences (slot i holds field number i + 1); a field with no
        /// stored values is undefined, its header made from header.
        /// </summary>
        public void GetMetaData(IStorageAnnotationGroup annotationGroup, MetaDataPreferences[] mdPreferences, string header)
        {
            IStorageAnnotationGroup storage = Group(annotationGroup);
            lock (persistentData.lockObject)
            {
                storage.LoadAnnotationsGroups();
                // Slot i always gets field number i + 1, e.g. slot 0 reads field 1, so the array
                // length decides how many fields are read. Every slot is replaced with a new
                // object, even when nothing is stored for it.
                for (int i = 0; i < mdPreferences.Length; i++)
                {
                    int number = i + 1;
                    MetaDataPreferences md = new MetaDataPreferences(number, header);
                    string value;
                    // Each value keeps the constructor's default unless its annotation exists. A
                    // stored value that does not parse (an unknown enum name or malformed number)
                    // throws and leaves the remaining slots unread.
                    if ((value = Get(storage, number, "MetaDataValue")) != null)
                        md.mdValue = (MetaDataValue)Enum.Parse(typeof(MetaDataValue), value);
                    if ((value = Get(storage, number, "MetaDataHeader")) != null)
                        md.mdHeader = value;
                    if ((value = Get(storage, number, "MetaDataType")) != null)
                        md.mdType = (MetaDataType)Enum.Parse(typeof(MetaDataType), value);
                    if ((value = Get(storage, number, "MetaDataEntryText")) != null)
                        md.mdEntryText = value;
                    if ((value = Get(storage, number, "MetaDataEntryNumber")) != null)
                        md.mdEntryNo = int.Parse(value, CultureInfo.InvariantCulture);
                    // The number of entry values read is the length of the array the constructor
                    // creates, not how many EntryValue annotations are stored.
                    for (int j = 0; j < md.mdEntryValues.Length; j++)
                    {
                        if ((value = Get(storage, number, "EntryValue" + (j + 1).ToString())) != null)
                            md.mdEntryValues[j] = value;
                    }
                    if ((value = Get(storage, number, "MetaDataCurrentNumber")) != null)
                        md.mdCurrentNo = double.Parse(value, CultureInfo.InvariantCulture);
                    if ((value = Get(storage, number, "MetaDataCurrentIndex")) != null)
                        md.mdCurrentIndex = int.Parse(value, CultureInfo.InvariantCulture);
                    if ((value = Get(storage, number, "MetaDataStep")) != null)
                        md.mdStep = int.Parse(value, CultureInfo.InvariantCulture);
                    if ((value = Get(storage, number, "MetaDataLowLimit")) != null)
                        md.mdLowLimit = int.Parse(value, CultureInfo.InvariantCulture);
                    if ((value = Get(storage, number, "MetaDataHighLimit")) != null)
                        md.mdHighLimit = int.Parse(value, CultureInfo.InvariantCulture);
                    mdPreferences[i] = md;
                }
            }
        }

        /// <summary>
        /// Stores the field in slot index.
        /// </summary>
        public void SetMetaData(IStorageAnnotationGroup annotationGroup, int group, MetaDataPreferences[] mdPreferences, bool sendEvent)
        {
            IStorageAnnotationGroup storage = Group(annotationGroup);
            lock (persistentData.lockObject)
            {
                storage.LoadAnnotationsGroups();
                // Here group is an index into mdPreferences, while the annotations are written
                // under that element's mdNumber.
                Write(storage, mdPreferences[group]);
                storage.SaveAnnotationsGroups(IgnoreWriteError);
            }
            if (sendEvent)
                OnMetaData(PersistentDataObjectType.MetaData, PersistentDataMetaDataEventType.MetaDataChanged);
        }

        /// <summary>
        /// Stores every defined field.
        /// </summary>
        public void SetMetaDataGroups(IStorageAnnotationGroup annotationGroup, MetaDataPreferences[] mdPreferences)
        {
            IStorageAnnotationGroup storage = Group(annotationGroup);
            lock (persistentData.lockObject)
            {
                storage.LoadAnnotationsGroups();
                foreach (MetaDataPreferences md in mdPreferences)
                {
                    // Undefined fields are skipped, so any annotations stored for them stay
                    // untouched; all changes go out in one save and no event is raised.
                    if (md.mdType != MetaDataType.Undefined)
                        Write(storage, md);
                }
                storage.SaveAnnotationsGroups(IgnoreWriteError);
            }
        }

        /// <summary>
        /// Sets the value of the field in slot groupIndex, as its type reads it, and stores it.
        /// </summary>
        public void NewMetaDataValue(IStorageAnnotationGroup annotationGroup, int groupIndex, MetaDataPreferences[] mdPreferences, object objValue)
        {
            // The array element itself is changed, so the caller's array sees the new value.
            // objValue is converted with the invariant culture, and a value the conversion cannot
            // handle throws before anything is saved. A type outside these four cases leaves the
            // values unchanged, but the field is still written.
            switch (mdPreferences[groupIndex].mdType)
            {
                case MetaDataType.Text:
                    mdPreferences[groupIndex].mdEntryText = Convert.ToString(objValue, CultureInfo.InvariantCulture);
                    break;
                case MetaDataType.PickList:
                    mdPreferences[groupIndex].mdEntryNo = Convert.ToInt32(objValue, CultureInfo.InvariantCulture);
                    break;
                case MetaDataType.Number:
                    mdPreferences[groupIndex].mdCurrentNo = Convert.ToDouble(objValue, CultureInfo.InvariantCulture);
                    break;
                case MetaDataType.Index:
                    mdPreferences[groupIndex].mdCurrentIndex = Convert.ToInt32(objValue, CultureInfo.InvariantCulture);
                    break;
            }
            // Saves the field and always raises MetaDataChanged.
            SetMetaData(annotationGroup, groupIndex, mdPreferences, true);
        }

        /// <summary>
        /// Stores the current values of the index fields.
        /// </summary>
        public void UpdateIndices(MetaDataPreferences[] mdPreferences)
        {
            // Always works on the folder's MetaData group. Only MetaDataCurrentIndex of Index
            // fields is written, other values stay untouched, and no event is raised.
            IStorageAnnotationGroup storage = Group(null);
            lock (persistentData.lockObject)
            {
                storage.LoadAnnotationsGroups();
                foreach (MetaDataPreferences md in mdPreferences)
                {
                    if (md.mdType == MetaDataType.Index)
                        Set(storage, md.mdNumber, "MetaDataCurrentIndex", ToText(md.mdCurrentIndex));
                }
                storage.SaveAnnotationsGroups(IgnoreWriteError);
            }
        }
    }
}
