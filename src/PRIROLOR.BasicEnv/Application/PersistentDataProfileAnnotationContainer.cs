/*
 * Keeps the annotations of one profile as numbered entries, each held in two places: the in-memory
 * collection and the stored annotation group. The constructor reads the group and rebuilds each
 * annotation from its number, type and file. CreateAnnotationBegin adds the next number to both
 * places, and InternalDeleteAnnotation removes an annotation from both and deletes its file. Every
 * change to them runs under the persistent data's shared lock. The group is written back only by
 * Dispose, so creations and deletions are not saved until then.
 */
using System;
using System.Globalization;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The annotations of one logging profile of a project: numbered annotations whose files
    /// lie in the project folder and whose list is the annotation group &lt;name&gt;&lt;index&gt;
    /// of that folder (e.g. ProfileAnnotations0.xml). Dispose saves the list.
    /// </summary>
    public class PersistentDataProfileAnnotationContainer : PersistentDataLockableObject,
        IPersistentDataAnnotationContainer, IPersistentDataNodeAnnotationContainerSupport, IDisposable
    {
        /// <summary>
        /// A stored name is this prefix followed by the number, so 7 gives ProfileAnnotation7; the
        /// constructor strips exactly this many characters to read the number back.
        /// </summary>
        private const string annotationPrefix = "ProfileAnnotation";

        private readonly IPersistentDataProject project;
        private readonly IStorageAnnotationGroup annotationGroup;
        private readonly PersistentDataAnnotationCollection annotations = new PersistentDataAnnotationCollection();
        /// <summary>
        /// The number the next created annotation gets: one more than the highest number loaded or
        /// created, so numbers freed by deletions are not used again.
        /// </summary>
        private int nextIndex;
        /// <summary>
        /// Set by the first Dispose, so later calls save nothing.
        /// </summary>
        private bool disposed;

        internal static string AnnotationName(int annotationIndex)
        {
            // Invariant culture keeps the number in plain digits whatever the thread's culture,
            // matching the invariant parse in the constructor.
            return annotationPrefix + annotationIndex.ToString(CultureInfo.InvariantCulture);
        }

        public PersistentDataProfileAnnotationContainer(IPersistentDataProject project, string name, int index)
            : base((PersistentData)project.PersistentData, PersistentDataObjectType.ProfileAnnotationContainer)
        {
            this.project = project;
            this.annotationGroup = project.StorageFolder.GetAnnotationGroup(name + index.ToString(CultureInfo.InvariantCulture));

            lock (persistentData.lockObject)
            {
                // The group is loaded before its entries are read, under the shared lock, so the
                // load cannot interleave with other work done under that lock.
                annotationGroup.LoadAnnotations();
                foreach (IStorageAnnotation storageAnnotation in annotationGroup.Annotations)
                {
                    // A name that does not continue with digits after the prefix makes int.Parse
                    // throw, and a type string Enum.Parse does not know throws too; either way the
                    // container is not built.
                    int annotationIndex = int.Parse(storageAnnotation.Name.Substring(annotationPrefix.Length), CultureInfo.InvariantCulture);
                    PersistentDataProfileAnnotation annotation = new PersistentDataProfileAnnotation(annotationIndex,
                        (PersistentDataAnnotationType)Enum.Parse(typeof(PersistentDataAnnotationType), storageAnnotation.Type), this);
                    // The stored value is the file name, looked up in the project's folder.
                    annotation.StorageFile = StorageFolder.GetFile(storageAnnotation.Value);
                    annotations.Add(annotation);
                    // Loading numbers 0 and 3 leaves nextIndex at 4; loading none leaves it at 0.
                    nextIndex = Math.Max(nextIndex, annotationIndex + 1);
                }
            }
        }

        /// <summary>
        /// Makes the next numbered annotation; the given name is not used, the number names it.
        /// </summary>
        public IPersistentDataAnnotation CreateAnnotationBegin(string name, PersistentDataAnnotationType annotationType)
        {
            lock (persistentData.lockObject)
            {
                // The number is taken before the file is found or made, so a call that fails later
                // still uses it up.
                PersistentDataProfileAnnotation annotation = new PersistentDataProfileAnnotation(nextIndex++, annotationType, this);
                string fileName = annotation.Name + PersistentDataAnnotation.Extension(annotationType);
                IStorageFile file = StorageFolder.GetFile(fileName);
                // A file already in the folder under this name is reused instead of being made
                // anew.
                if (file == null)
                    file = StorageFolder.CreateFile(fileName);
                annotation.StorageFile = file;
                annotations.Add(annotation);
                // This changes the group only in memory; Dispose writes it out.
                annotationGroup.NewAnnotation(annotation.Name, annotationType.ToString(), null, fileName);
                return annotation;
            }
        }

        public void InternalDeleteAnnotation(IPersistentDataAnnotation annotation)
        {
            lock (persistentData.lockObject)
            {
                annotations.Remove(annotation);
                // The group entry is found by the same number-based name the annotation carries.
                annotationGroup.Annotations.Remove(annotationGroup.GetAnnotation(annotation.Name));
                // An annotation without a file is only taken out of the two lists.
                if (((PersistentDataAnnotation)annotation).StorageFile != null)
                    ((PersistentDataAnnotation)annotation).StorageFile.Delete(false);
            }
        }

        /// <summary>
        /// Profile annotations are named by their number and are not renamed.
        /// </summary>
        public void InternalRenameAnnotation(IPersistentDataAnnotation annotation, string oldName, string newName)
        {
            throw new InvalidOperationException("A profile annotation is named by its number and cannot be renamed");
        }

        public IPersistentDataAnnotationCollection Annotations
        {
            get { return annotations; }
        }

        public bool HasAnnotations
        {
            get { return annotations.Count > 0; }
        }

        /// <summary>
        /// The annotation with the given number and type, or null if there is none.
        /// </summary>
        public IPersistentDataProfileAnnotation GetAnnotation(int annotationIndex, PersistentDataAnnotationType annotationType)
        {
            lock (persistentData.lockObject)
            {
                foreach (PersistentDataProfileAnnotation annotation in annotations)
                {
                    // Both number and type must match; the first match in collection order is
                    // returned.
                    if (annotation.AnnotationIndex == annotationIndex && annotation.Type == annotationType)
                        return annotation;
                }
                return null;
            }
        }

        public int GetAnnotationCounter(PersistentDataAnnotationType annotationType)
        {
            // One counter serves every annotation type, so the argument does not change the
            // result.
            return nextIndex;
        }

        public void SetAnnotationCounter(PersistentDataAnnotationType annotationType, int newCounter)
        {
            // Not taken under the lock; the next CreateAnnotationBegin gives its annotation this
            // number.
            nextIndex = newCounter;
        }

        public string GenerateAnnotationName(PersistentDataAnnotationType annotationType)
        {
            // Does not advance the counter: the name equals the one the next CreateAnnotationBegin
            // gives, unless another call takes that number first.
            return AnnotationName(nextIndex);
        }

        public long AvailableSpace
        {
            get { return project.AvailableSpace; }
        }

        public long TotalSpace
        {
            get { return project.TotalSpace; }
        }

        public IStorageFolder StorageFolder
        {
            get { return project.StorageFolder; }
            set { throw new InvalidOperationException("The folder of a profile annotation container is the folder of its project"); }
        }

        public IPersistentData PersistentData
        {
            get { return persistentData; }
        }

        public string Path
        {
            get { return project.Path; }
        }

        public string FullPath
        {
            get { return project.FullPath; }
        }

        public PersistentDataObjectType ObjectType
        {
            get { return objectType; }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            // Marked before saving, so a save that throws is not tried again by a second Dispose.
            disposed = true;
            lock (persistentData.lockObject)
            {
                // The boolean tells SaveAnnotations whether IgnoreWriteOnReadOnlyDevice is set in
                // the persistent data's flags.
                annotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
            }
        }
    }
}
