/*
 * Represents one annotation as a main file plus an optional thumbnail in its container's storage
 * folder. The container owns the list of annotations: Delete and Rename go through the container's
 * support interface, and the container calls Rename again to rename the files. Copying asks the
 * new container for a new annotation, copies both files through disk access and raises Created
 * only once the files are in place. Moving is a copy followed by a delete and a MoveTo event, and
 * the file times and size come from the main file.
 */
using System;
using System.IO;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// An annotation of a job, project, template, source, receiver or relation: a file
    /// &lt;name&gt;&lt;extension&gt; in the folder of its container, listed in the container's
    /// EAnnotations.xml, with an optional thumbnail file beside it.
    /// </summary>
    public class PersistentDataAnnotation : PersistentDataLockableObject, IPersistentDataAnnotation
    {
        /// <summary>
        /// Changed only by the inner call of Rename.
        /// </summary>
        private string name;
        private readonly PersistentDataAnnotationType type;
        private readonly IPersistentDataAnnotationContainer container;
        private IStorageFile storageFile;
        private IStorageFile storageFileThumbnail;
        private object userObject;
        /// <summary>
        /// True while the container renames the list entry, so the container's call back into
        /// Rename renames the files instead of starting over.
        /// </summary>
        private bool renaming;

        /// <summary>
        /// File extension of the annotation files of a type.
        /// </summary>
        internal static string Extension(PersistentDataAnnotationType type)
        {
            // Sound and recorded sound share .wav, and a type not listed gets an empty extension.
            switch (type)
            {
                case PersistentDataAnnotationType.Sound:
                case PersistentDataAnnotationType.SoundRec:
                    return ".wav";
                case PersistentDataAnnotationType.Text:
                    return ".txt";
                case PersistentDataAnnotationType.Image:
                    return ".jpg";
                case PersistentDataAnnotationType.Thumbnail:
                    return ".thm";
                case PersistentDataAnnotationType.UserDefined:
                    return ".dat";
                default:
                    return "";
            }
        }

        internal PersistentDataAnnotation(string name, PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container)
            : base((PersistentData)container.PersistentData, PersistentDataObjectType.Annotation)
        {
            this.name = name;
            this.type = type;
            this.container = container;
        }

        /// <summary>
        /// Annotation read from the container's annotation list: type is the stored type name,
        /// fileName the stored file name.
        /// </summary>
        internal PersistentDataAnnotation(string name, string type, string fileName, IPersistentDataAnnotationContainer container)
            : this(name, (PersistentDataAnnotationType)Enum.Parse(typeof(PersistentDataAnnotationType), type), container)
        {
            // With no storage folder, both files stay null.
            IStorageFolder folder = container.StorageFolder;
            if (folder != null)
            {
                // A null file name leaves the annotation without a main file, so Size is 0.
                if (fileName != null)
                    storageFile = folder.GetFile(fileName) as IStorageFile;
                // The thumbnail is found by the annotation name, not by the stored file name; for
                // example, Text1 looks for Text1.thm.
                storageFileThumbnail = folder.GetFile(name + Extension(PersistentDataAnnotationType.Thumbnail));
            }
        }

        internal IStorageFile StorageFile
        {
            get { return storageFile; }
            set { storageFile = value; }
        }

        internal IStorageFile StorageFileThumbnail
        {
            get { return storageFileThumbnail; }
            set { storageFileThumbnail = value; }
        }

        IStorageFile IPersistentDataAnnotation.StorageFile
        {
            get { return storageFile; }
        }

        IStorageFile IPersistentDataAnnotation.StorageFileThumbnail
        {
            get { return storageFileThumbnail; }
        }

        public void CreateAnnotationEnd()
        {
            // CopyTo calls this after the files are copied, so Created follows the copy.
            persistentData.OnChanged(PersistentDataObjectType.Annotation, this, PersistentDataAnnotationEventType.Created, null, userObject);
        }

        public string FullPath
        {
            // For example, container path \Users\U1\Job1 and name Text1 give \Users\U1\Job1!Text1.
            get { return container.FullPath + "!" + name; }
        }

        public string Name
        {
            get { return name; }
        }

        public PersistentDataAnnotationType Type
        {
            get { return type; }
        }

        public bool HasThumbnail
        {
            get { return storageFileThumbnail != null; }
        }

        public void Delete()
        {
            ((IPersistentDataNodeAnnotationContainerSupport)container).InternalDeleteAnnotation(this);
        }

        public IPersistentDataAnnotation CopyTo(IPersistentDataAnnotationContainer newParent)
        {
            return CopyTo(newParent, name);
        }

        /// <summary>
        /// Makes an annotation of the same type in the new container and copies the files into it.
        /// </summary>
        public IPersistentDataAnnotation CopyTo(IPersistentDataAnnotationContainer newParent, string newName)
        {
            // The copy comes from the new container, so its storageFile is whatever that container
            // gave it; if that is null, CopyFile skips the main file.
            PersistentDataAnnotation copy = (PersistentDataAnnotation)newParent.CreateAnnotationBegin(newName, type);
            CopyFile(storageFile, copy.storageFile);
            if (storageFileThumbnail != null)
            {
                // The thumbnail is named after the new name, and an existing file of that name is
                // reused.
                IStorageFile thumbnail = newParent.StorageFolder.GetFile(newName + Extension(PersistentDataAnnotationType.Thumbnail));
                if (thumbnail == null)
                    thumbnail = newParent.StorageFolder.CreateFile(newName + Extension(PersistentDataAnnotationType.Thumbnail));
                CopyFile(storageFileThumbnail, thumbnail);
                copy.storageFileThumbnail = thumbnail;
            }
            // Announced only after both files are copied.
            copy.CreateAnnotationEnd();
            return copy;
        }

        private static void CopyFile(IStorageFile source, IStorageFile destination)
        {
            // If either file is missing, nothing is copied.
            if (source == null || destination == null)
                return;
            // BeginDiskAccess gives a path on disk; each access is ended in a finally block, the
            // destination first, even when File.Copy throws.
            string sourcePath = source.BeginDiskAccess(FileAccess.Read);
            try
            {
                string destinationPath = destination.BeginDiskAccess(FileAccess.Write);
                try
                {
                    // Overwrite is on because the destination file may already exist.
                    File.Copy(sourcePath, destinationPath, true);
                }
                finally
                {
                    destination.EndDiskAccess(true);
                }
            }
            finally
            {
                source.EndDiskAccess(false);
            }
        }

        public IPersistentDataAnnotation MoveTo(IPersistentDataAnnotationContainer newParent)
        {
            return MoveTo(newParent, name);
        }

        public IPersistentDataAnnotation MoveTo(IPersistentDataAnnotationContainer newParent, string newName)
        {
            // Taken first so that the event can report where the annotation was.
            string oldFullPath = FullPath;
            IPersistentDataAnnotation moved = CopyTo(newParent, newName);
            // The original is deleted only after the copy succeeds; if CopyTo throws, the original
            // stays.
            Delete();
            persistentData.OnChanged(PersistentDataObjectType.Annotation, moved, PersistentDataAnnotationEventType.MoveTo, oldFullPath, userObject);
            return moved;
        }

        /// <summary>
        /// Renames the annotation through its container, which renames the entry in its list and
        /// then calls back here to rename the files.
        /// </summary>
        public void Rename(string newName)
        {
            // Inner call, made by the container after it has renamed the list entry: the files now
            // take the new name, for example Text1.txt and Text1.thm become Note.txt and Note.thm.
            if (renaming)
            {
                if (storageFile != null)
                    storageFile.Rename(newName + Extension(type));
                if (storageFileThumbnail != null)
                    storageFileThumbnail.Rename(newName + Extension(PersistentDataAnnotationType.Thumbnail));
                name = newName;
                return;
            }

            // Validated only on the outer call.
            if (!persistentData.IsValidName(newName))
                throw new ArgumentOutOfRangeException("newName", "Rename: Invalid name: '" + newName + "'");
            renaming = true;
            try
            {
                ((IPersistentDataNodeAnnotationContainerSupport)container).InternalRenameAnnotation(this, name, newName);
            }
            finally
            {
                // Cleared even when the container throws, so the next Rename takes the outer path
                // again.
                renaming = false;
            }
        }

        public DateTime CreationTimeUtc
        {
            // The time properties read and write the main file only; the thumbnail keeps its own
            // times.
            get { return storageFile.CreationTimeUtc; }
            set { storageFile.CreationTimeUtc = value; }
        }

        public DateTime CreationTime
        {
            get { return storageFile.CreationTime; }
            set { storageFile.CreationTime = value; }
        }

        public DateTime LastWriteTimeUtc
        {
            get { return storageFile.LastWriteTimeUtc; }
            set { storageFile.LastWriteTimeUtc = value; }
        }

        public DateTime LastWriteTime
        {
            get { return storageFile.LastWriteTime; }
            set { storageFile.LastWriteTime = value; }
        }

        public long Size
        {
            // 0 when there is no main file.
            get { return storageFile == null ? 0 : storageFile.Size; }
        }

        public IPersistentData PersistentData
        {
            get { return persistentData; }
        }

        public IPersistentDataAnnotationContainer ParentContainer
        {
            get { return container; }
        }

        public object UserObject
        {
            get { return userObject; }
            set { userObject = value; }
        }
    }
}
