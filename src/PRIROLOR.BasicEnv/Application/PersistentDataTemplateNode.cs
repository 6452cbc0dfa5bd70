/*
 * Base for template folders and templates, each kept as a storage folder whose name encodes the
 * node name, the template type and a validity flag; GetNodeNameAndTemplateType decodes such a name
 * and GetFolderName builds one. Annotations use two groups in that folder: the external group
 * lists user annotations with their file names, and the internal group holds per-type counters
 * used to generate annotation names. Most members run under persistentData.lockObject, and the
 * annotation delete and rename methods raise their change events through persistentData after the
 * lock is released. Delete clears storageFolder, after which checked members throw through
 * NodeDeleted. Locking takes a shared lock on the parent folder, or on the user at the top, before
 * the node's own lock.
 */
using System;
using System.IO;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
  internal abstract class PersistentDataTemplateNode: PersistentDataLockableObject, IDisposable, IPersistentDataTemplateNode, IPersistentDataAnnotationContainer, IPersistentDataLockableObject, IPersistentDataNodeAnnotationContainerSupport
  {
    /// <summary>
    /// Suffix of a template folder's storage folder name; for example "Docs.TemplateFolder" gives
    /// the node name "Docs".
    /// </summary>
    internal const string TemplateFolderFolderExtension = ".TemplateFolder";
    /// <summary>
    /// Suffix of a template's storage folder name, which has the form name.type.Template, with "!"
    /// before the type when the template is not valid.
    /// </summary>
    internal const string TemplateFolderExtension = ".Template";
    /// <summary>
    /// Static, so a single value is seen by every node.
    /// </summary>
    internal static object topNodeDeleted;
    /// <summary>
    /// Set by the first Dispose call, so the annotation groups are saved at most once.
    /// </summary>
    private bool disposed;
    protected object userObject;
    protected bool isBuffered;
    /// <summary>
    /// Built lazily by the Annotations getter from the external annotation group and then kept.
    /// </summary>
    private PersistentDataAnnotationCollection annotations;
    /// <summary>
    /// False when the folder name carries "!" before the template type; template folders are always
    /// valid.
    /// </summary>
    protected bool isValid;
    protected string templateTypeName;
    protected string templateNodeName;
    /// <summary>
    /// Cache for Path, filled on first read.
    /// </summary>
    protected string templateNodePath;
    protected IStorageFolder storageFolder;
    protected IStorageAnnotationGroup internalAnnotationGroup;
    protected IStorageAnnotationGroup externalAnnotationGroup;
    protected PersistentDataTemplateFolder parentTemplateFolder;
    /// <summary>
    /// Owner of the template tree; used for FullPath and, for a top-level node, as the object that
    /// receives the shared lock.
    /// </summary>
    protected PersistentDataUser user;


    public abstract IPersistentDataTemplateNode CopyTo (IPersistentDataTemplateFolder newParentTemplateFolder);
    public abstract IPersistentDataTemplateNode CopyTo (IPersistentDataTemplateFolder newParentTemplateFolder, string newName);
    public abstract IPersistentDataTemplateNode CopyTo (IPersistentDataTemplateFolder newParentTemplateFolder, string newName, bool sendEvent);
    public abstract IPersistentDataTemplateNode MoveTo (IPersistentDataTemplateFolder newParentTemplateFolder);
    public abstract IPersistentDataTemplateNode MoveTo (IPersistentDataTemplateFolder newParentTemplateFolder, string newName);
    public abstract void Rename (string newName);


    static PersistentDataTemplateNode ()
    {
    }


    internal PersistentDataTemplateNode (PersistentDataObjectType objectType, PersistentData persistentData, PersistentDataUser user, IStorageFolder storageFolder, PersistentDataTemplateFolder parentTemplateFolder) : base (persistentData, objectType)
    {
      this.objectType                 = objectType;
      this.user                       = user;
      this.storageFolder              = storageFolder;
      this.parentTemplateFolder       = parentTemplateFolder;

      // Both annotation groups are fetched from the storage folder before the name is parsed;
      // parsing throws on a folder name with neither suffix, so such a folder cannot become a
      // node.
      internalAnnotationGroup         = storageFolder.GetAnnotationGroup ("IAnnotations");
      externalAnnotationGroup         = storageFolder.GetAnnotationGroup ("EAnnotations");
      GetNodeNameAndTemplateType (storageFolder.Name, out templateNodeName, out templateTypeName, out isValid);
    }


    /// <summary>
    /// Splits a storage folder name into node name and template type. For example
    /// "Report.Invoice.Template" gives "Report" and "Invoice" with isValid true,
    /// "Report.!Invoice.Template" gives the same two names with isValid false, and
    /// "Docs.TemplateFolder" gives "Docs" with a null type.
    /// </summary>
    protected void GetNodeNameAndTemplateType (string folderName, out string nodeName, out string templateTypeName, out bool isValid)
    {
      string                              baseName;
      int                                 index;

      if (folderName.EndsWith (TemplateFolderFolderExtension))
      {
        nodeName = folderName.Replace (TemplateFolderFolderExtension, "");
        templateTypeName = null;
        isValid = true;
        return;
      }
      if (folderName.EndsWith (TemplateFolderExtension))
      {
        baseName = folderName.Replace (TemplateFolderExtension, "");
        index = baseName.LastIndexOf ('.');
        // A name with no dot before the suffix, such as "Invoice.Template", or with a dot at the
        // very start, leaves no node name and type to split, so it is rejected.
        if (index <= 0)
          throw new ArgumentOutOfRangeException ("PersistentDataTemplateNode: Malformed folder name: " + folderName);
        nodeName = baseName.Substring (0, index);
        templateTypeName = baseName.Substring (index+1);
        if (templateTypeName.StartsWith ("!"))
        {
          isValid = false;
          templateTypeName = templateTypeName.Substring (1);
          return;
        }
        isValid = true;
        return;
      }
      throw new InvalidOperationException ("PersistentDataTemplateNode: Invalid object type: " + objectType.ToString ());
    }


    /// <summary>
    /// Reverse of GetNodeNameAndTemplateType: "Report", "Invoice" and false for a Template give
    /// "Report.!Invoice.Template", which parses back to the same three values.
    /// </summary>
    protected string GetFolderName (PersistentDataObjectType objectType, string nodeName, string templateTypeName, bool isValid)
    {
      switch (objectType)
      {
        case PersistentDataObjectType.TemplateFolder:
        return (nodeName + TemplateFolderFolderExtension);

        case PersistentDataObjectType.Template:
        if (isValid == true)
          return (nodeName + "." + templateTypeName + TemplateFolderExtension);
        return (nodeName + ".!" + templateTypeName + TemplateFolderExtension);

        default:
        throw new InvalidOperationException ("PersistentDataTemplateNode: Invalid object type: " + objectType.ToString ());
      }
    }


    ~PersistentDataTemplateNode ()
    {
      // Passing false means nothing is saved from the finalizer.
      Dispose (false);
    }


    public void Dispose ()
    {
      // Suppressing finalization before disposing keeps the finalizer from running Dispose again
      // after this explicit call.
      GC.SuppressFinalize (this);
      Dispose (true);
    }


    protected virtual void Dispose (bool disposing)
    {
      // Pending annotation changes are written only on an explicit Dispose, while either path
      // marks the node disposed so later calls do nothing. The flag passed to SaveAnnotations is
      // true when IgnoreWriteOnReadOnlyDevice is set in persistentData.Flags.
      lock (this)
      {
        if (disposed == false)
        {
          if (disposing == true)
          {
            if (internalAnnotationGroup != null)
              internalAnnotationGroup.SaveAnnotations ((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
            if (externalAnnotationGroup != null)
              externalAnnotationGroup.SaveAnnotations ((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
          }
          disposed = true;
        }
      }
    }


    public override bool Equals (object obj)
    {
      PersistentDataTemplateNode              node;

      if (obj == null)
        return (false);
      if (obj.GetType () != GetType ())
        return (false);
      node = (PersistentDataTemplateNode)obj;
      // Nodes are equal when they have the same concrete type and storage path. GetHashCode is
      // derived from the storage path, so equal nodes hash alike in hashed collections.
      if (storageFolder.FullPath != node.storageFolder.FullPath)
        return (false);
      return (true);
    }


    public override int GetHashCode ()
    {
      // A deleted node has no storage folder and falls back to its type's hash, so a node's hash
      // changes once it is deleted.
      if (storageFolder == null)
        return (GetType ().GetHashCode ());
      return (storageFolder.FullPath.GetHashCode ());
    }


    /// <summary>
    /// Forwards the event to the owning persistentData.
    /// </summary>
    protected void OnChanged (PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
    {
      persistentData.OnChanged (objectType, changedObject, eventType, oldFullPath, userObject);
    }


    /// <summary>
    /// Called by members that find storageFolder null, which Delete sets; it always throws, so
    /// those members never return a value for a deleted node.
    /// </summary>
    protected void NodeDeleted ()
    {
      throw new Exception ("PersistentDataTemplateNode: This templateNode has been deleted");
    }


    #region IPersistentDataTemplateChild interface methods
    public PersistentDataObjectType ObjectType
    {
      get
      {
        return (objectType);
      }
    }


    /// <summary>
    /// The top node's Path is "\\", its children are "\\Name", and deeper nodes append "\\Name" to
    /// the parent's Path, for example "\\A\\B". The result is cached in templateNodePath on first
    /// read and is not recomputed here.
    /// </summary>
    public string Path
    {
      get
      {
        string                                path;

        lock (persistentData.lockObject)
        {
          if (storageFolder == null)
            NodeDeleted ();
          if (templateNodePath == null)
          {
            if (parentTemplateFolder == null)
              templateNodePath = "\\";
            else
            {
              path = parentTemplateFolder.Path;
              if (path == "\\")
                templateNodePath = "\\" + templateNodeName;
              else
                templateNodePath = path + "\\" + templateNodeName;
            }
          }
          return (templateNodePath);
        }
      }
    }


    public string FullPath
    {
      get
      {
        lock (persistentData.lockObject)
        {
          // For example, a node whose Path is "\\A" gives the user's FullPath followed by
          // "@Templates:\\A".
          return (user.FullPath + "@Templates:" + Path);
        }
      }
    }


    public string Name
    {
      get
      {
        if (storageFolder == null)
          NodeDeleted ();
        return (templateNodeName);
      }
    }


    public IPersistentDataTemplateFolder ParentTemplateFolder
    {
      get
      {
        return (parentTemplateFolder);
      }
    }


    public IStorageFolder StorageFolder
    {
      get
      {
        if (storageFolder == null)
          NodeDeleted ();
        return (storageFolder);
      }

      // The setter only replaces the folder; the cached name, path and annotation groups stay as
      // they were.
      set
      {
        storageFolder = value;
      }
    }


    /// <summary>
    /// Adds an annotation to this node and backs it with a file in the storage folder, named after
    /// the annotation plus its type's extension, reusing a file of that name if one exists. The
    /// external group records the file name as the entry's value and is saved at once.
    /// </summary>
    public IPersistentDataAnnotation CreateAnnotationBegin (string name, PersistentDataAnnotationType annotationType)
    {
      PersistentDataAnnotation                 annotation;
      string                                   fileName;
      IStorageFile                             file;

      lock (persistentData.lockObject)
      {
        if (persistentData.IsValidName (name) == false)
          throw new ArgumentOutOfRangeException ("CreateAnnotationBegin: Invalid name: '" + name + "'");

        annotation = new PersistentDataAnnotation (name, annotationType, this);
        ((PersistentDataAnnotationCollection)Annotations).Add (annotation);

        fileName = name + PersistentDataAnnotation.Extension (annotationType);
        file = storageFolder.GetFile (fileName);
        if (file == null)
          file = storageFolder.CreateFile (fileName);
        annotation.StorageFile = file;
        externalAnnotationGroup.NewAnnotation (name, annotationType.ToString (), null, fileName);
        externalAnnotationGroup.SaveAnnotations ((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
      }
      return (annotation);
    }


    /// <summary>
    /// Removes the annotation from the collection and from the external group, saves the group,
    /// then deletes the backing file if there is one. oldFullPath is the node's own FullPath
    /// captured under the lock, and the events fire after the lock is released.
    /// </summary>
    public void InternalDeleteAnnotation (IPersistentDataAnnotation annotation)
    {
      string                                   oldFullPath;
      IStorageAnnotation                       internalAnnotation;

      lock (persistentData.lockObject)
      {
        oldFullPath = FullPath;
        ((PersistentDataAnnotationCollection)Annotations).Remove (annotation);
        internalAnnotation = externalAnnotationGroup.GetAnnotation (annotation.Name);
        externalAnnotationGroup.Annotations.Remove (internalAnnotation);
        externalAnnotationGroup.SaveAnnotations ((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
        if (annotation.StorageFile != null)
          annotation.StorageFile.Delete (false);
      }

      if (objectType == PersistentDataObjectType.TemplateFolder)
      {
        OnChanged (objectType, this, PersistentDataTemplateFolderEventType.AnnotationDeleted, oldFullPath, annotation.UserObject);
        // topNodeDeleted is set while a whole subtree is being deleted; the "directly deleted"
        // events fire only when this annotation was deleted on its own. Folders raise only the
        // folder event type here.
        if (topNodeDeleted == null)
          OnChanged (objectType, this, PersistentDataTemplateFolderEventType.AnnotationDirectlyDeleted, oldFullPath, annotation.UserObject);
      }
      else
      {
        // A template raises the same pair of events, using the template event types.
        OnChanged (objectType, this, PersistentDataTemplateEventType.AnnotationDeleted, oldFullPath, annotation.UserObject);
        if (topNodeDeleted == null)
          OnChanged (objectType, this, PersistentDataTemplateEventType.AnnotationDirectlyDeleted, oldFullPath, annotation.UserObject);
      }
    }


    /// <summary>
    /// The event's old path is the node's FullPath followed by "!" and the old annotation name.
    /// </summary>
    public void InternalRenameAnnotation (IPersistentDataAnnotation annotation, string oldName, string newName)
    {
      string                                   newFileName;
      string                                   oldFullPath;
      IStorageAnnotation                       internalAnnotation;

      lock (persistentData.lockObject)
      {
        newFileName = newName + PersistentDataAnnotation.Extension (annotation.Type);
        oldFullPath = FullPath + "!" + oldName;
        internalAnnotation = externalAnnotationGroup.GetAnnotation (oldName);
        // The external entry is replaced rather than edited: the old entry is removed and a new
        // one is added with the new name and the new file name, then the group is saved.
        externalAnnotationGroup.Annotations.Remove (internalAnnotation);
        externalAnnotationGroup.NewAnnotation (newName, annotation.Type.ToString (), null, newFileName);
        externalAnnotationGroup.SaveAnnotations ((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
        annotation.Rename (newName);
      }
      // Raised outside the lock, with the annotation itself as the changed object.
      OnChanged (PersistentDataObjectType.Annotation, annotation, PersistentDataAnnotationEventType.Renamed, oldFullPath, annotation.UserObject);
    }
    #endregion


    #region IPersistentDataAnnotationContainer interface methods
    /// <summary>
    /// Builds the collection once from the external group, passing each entry's value, the file
    /// name written by CreateAnnotationBegin, to its annotation; later calls return that same
    /// collection.
    /// </summary>
    public IPersistentDataAnnotationCollection Annotations
    {
      get
      {
        IStorageAnnotationCollection            annotationCollection;
        int                                     i;
        int                                     count;
        IStorageAnnotation                      internalAnnotation;
        PersistentDataAnnotation                annotation;

        lock (persistentData.lockObject)
        {
          if (annotations == null)
          {
            annotations = new PersistentDataAnnotationCollection ();
            annotationCollection = externalAnnotationGroup.Annotations;
            count = annotationCollection.Count;
            for (i=0; i<count; i++)
            {
              internalAnnotation = annotationCollection[i];
              annotation = new PersistentDataAnnotation (internalAnnotation.Name, internalAnnotation.Type, internalAnnotation.Value, this);
              annotations.Add (annotation);
            }
          }
          return (annotations);
        }
      }
    }


    /// <summary>
    /// Reads the external group directly, so it does not build the Annotations collection.
    /// </summary>
    public bool HasAnnotations
    {
      get
      {
        return (externalAnnotationGroup.HasAnnotations);
      }
    }


    /// <summary>
    /// Counters live in the internal group under the type name plus "AnnotationCounter". A missing
    /// entry means 1, and the stored text is read with int.Parse, which throws on text that is not
    /// a number.
    /// </summary>
    public int GetAnnotationCounter (PersistentDataAnnotationType annotationType)
    {
      IStorageAnnotation                      internalAnnotation;
      int                                     annotationCounter;

      lock (persistentData.lockObject)
      {
        if (storageFolder == null)
          NodeDeleted ();
        internalAnnotation = internalAnnotationGroup.GetAnnotation (annotationType.ToString () + "AnnotationCounter");
        if (internalAnnotation == null)
          return (1);
        annotationCounter = int.Parse (internalAnnotation.Value);
      }
      return (annotationCounter);
    }


    /// <summary>
    /// Creates the counter entry if needed, otherwise updates it, and saves the internal group.
    /// </summary>
    public void SetAnnotationCounter (PersistentDataAnnotationType annotationType, int newCounter)
    {
      IStorageAnnotation                      internalAnnotation;
      string                                  name;
      string                                  newCounterText;

      lock (persistentData.lockObject)
      {
        if (storageFolder == null)
          NodeDeleted ();
        name = annotationType.ToString () + "AnnotationCounter";
        newCounterText = newCounter.ToString ();
        internalAnnotation = internalAnnotationGroup.GetAnnotation (name);
        if (internalAnnotation == null)
          internalAnnotation = internalAnnotationGroup.NewAnnotation (name, null, null, newCounterText);
        else
        {
          // An unchanged value returns early so nothing is written to storage.
          if (internalAnnotation.Value == newCounterText)
            return;
          internalAnnotation.Value = newCounterText;
        }
        internalAnnotationGroup.SaveAnnotations ((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
      }
    }


    /// <summary>
    /// Picks a free name made of the type's prefix plus a number, starting from the stored counter.
    /// For example, with a stored counter of 3 and the name ending in 3 already taken, the name
    /// ending in 4 is free, so it is returned and 4 is stored. Only Sound, Text and Image have
    /// prefixes, and any other type throws.
    /// </summary>
    public string GenerateAnnotationName (PersistentDataAnnotationType annotationType)
    {
      string                                  annotationName;
      string                                  prefix;
      int                                     counter;
      bool                                    firstLoop;
      int                                     i;

      lock (persistentData.lockObject)
      {
        annotationName = null;
        prefix = null;
        switch (annotationType)
        {
          case PersistentDataAnnotationType.Sound:
          prefix = persistentData.soundAnnotationPrefix;
          break;

          case PersistentDataAnnotationType.Text:
          prefix = persistentData.textAnnotationPrefix;
          break;

          case PersistentDataAnnotationType.Image:
          prefix = persistentData.imageAnnotationPrefix;
          break;

          default:
          throw new ArgumentOutOfRangeException ("GenerateAnnotationName: Unknown type: " + annotationType.ToString ());
        }

        counter = GetAnnotationCounter (annotationType);
        firstLoop = true;
        // At most 999 names are tried, and the first time the counter passes 999 it restarts at 1
        // so lower numbers are tried again.
        for (i = 0; i < 999; i++)
        {
          annotationName = prefix + counter.ToString ();
          if (Annotations[annotationName] == null)
            break;
          counter++;
          if (counter > 999)
          {
            if (firstLoop == true)
            {
              firstLoop = false;
              counter = 1;
            }
          }
        }
        // The counter stored is that of the returned name, and that name is not created here, so
        // two calls with no annotation created in between return the same name.
        SetAnnotationCounter (annotationType, counter);
      }
      return (annotationName);
    }
    #endregion


    #region IPersistentDataNode interface members
    /// <summary>
    /// Space figures come from the device that holds the storage folder.
    /// </summary>
    public virtual long AvailableSpace
    {
      get
      {
        lock (persistentData.lockObject)
        {
          if (storageFolder == null)
            NodeDeleted ();
          return (storageFolder.Device.AvailableSpace);
        }
      }
    }


    public virtual long TotalSpace
    {
      get
      {
        lock (persistentData.lockObject)
        {
          if (storageFolder == null)
            NodeDeleted ();
          return (storageFolder.Device.TotalSpace);
        }
      }
    }


    public virtual DateTime CreationTimeUtc
    {
      get
      {
        lock (persistentData.lockObject)
        {
          return (storageFolder.CreationTimeUtc);
        }
      }

      set
      {
        lock (persistentData.lockObject)
        {
          storageFolder.CreationTimeUtc = value;
        }
      }
    }


    public virtual DateTime CreationTime
    {
      get
      {
        lock (persistentData.lockObject)
        {
          return (storageFolder.CreationTime);
        }
      }

      set
      {
        lock (persistentData.lockObject)
        {
          storageFolder.CreationTime = value;
        }
      }
    }


    public virtual DateTime LastWriteTimeUtc
    {
      get
      {
        lock (persistentData.lockObject)
        {
          return (storageFolder.LastWriteTimeUtc);
        }
      }

      set
      {
        lock (persistentData.lockObject)
        {
          storageFolder.LastWriteTimeUtc = value;
        }
      }
    }


    public virtual DateTime LastWriteTime
    {
      get
      {
        lock (persistentData.lockObject)
        {
          return (storageFolder.LastWriteTime);
        }
      }

      set
      {
        lock (persistentData.lockObject)
        {
          storageFolder.LastWriteTime = value;
        }
      }
    }


    public virtual long Size
    {
      get
      {
        lock (persistentData.lockObject)
        {
          return (storageFolder.Size);
        }
      }
    }


    // Delete this node's annotations and its storage folder with all its contents
    public virtual void Delete()
    {
      // The loop ends only if each annotation's Delete removes it from the collection, and it
      // reads Annotations[0] each time because the collection shrinks.
      while (Annotations.Count > 0)
        Annotations[0].Delete ();

      storageFolder.Delete (true);
      // Nulling storageFolder marks the node as deleted, so Name, Path, StorageFolder and the
      // other checked members then throw through NodeDeleted. Because both groups are null
      // afterwards, Dispose saves nothing.
      storageFolder = null;
      internalAnnotationGroup = null;
      externalAnnotationGroup = null;
    }


    /// <summary>
    /// Returns the storage folder's on-disk path for direct access; callers pair this with
    /// EndDiskAccess.
    /// </summary>
    public string BeginDiskAccess (FileAccess access)
    {
      string                                      path;

      lock (persistentData.lockObject)
      {
        path = storageFolder.BeginDiskAccess (access);
      }
      return (path);
    }


    public void EndDiskAccess (bool wasModified)
    {
      lock (persistentData.lockObject)
      {
        storageFolder.EndDiskAccess (wasModified);
        // A modified access can change files behind the annotation groups, so both groups are
        // reloaded from storage.
        if (wasModified == true)
          Refresh ();
      }
    }


    /// <summary>
    /// Only the storage groups are reloaded; a collection already built by Annotations is kept as
    /// it is.
    /// </summary>
    public virtual void Refresh ()
    {
      if (internalAnnotationGroup != null)
        internalAnnotationGroup.LoadAnnotations ();
      if (externalAnnotationGroup != null)
        externalAnnotationGroup.LoadAnnotations ();
    }
    #endregion


    #region IPersistentDataLockableObject interface members
    public IPersistentData PersistentData
    {
      get
      {
        return (persistentData);
      }
    }


    public IPersistentDataUser User
    {
      get
      {
        return (user);
      }
    }


    public object UserObject
    {
      get
      {
        return (userObject);
      }

      set
      {
        userObject = value;
      }
    }


    /// <summary>
    /// Returns false if LockPossible refuses or if the shared lock on the parent folder, or on the
    /// user for a top-level node, fails; the node's own lock is taken last.
    /// </summary>
    public override bool InternalLock (PersistentDataLockType lockType)
    {
      if (LockPossible (lockType) == false)
        return (false);
      if (parentTemplateFolder != null)
      {
        if (parentTemplateFolder.InternalLock (PersistentDataLockType.Shared) == false)
          return (false);
      }
      else
      {
        if (user.InternalLock (PersistentDataLockType.Shared) == false)
          return (false);
      }
      return (base.InternalLock (lockType));
    }


    /// <summary>
    /// Mirrors InternalLock by releasing the shared lock on the parent folder or the user, then the
    /// node's own lock.
    /// </summary>
    public override void InternalUnlock (PersistentDataLockType lockType)
    {
      if (parentTemplateFolder != null)
        parentTemplateFolder.InternalUnlock (PersistentDataLockType.Shared);
      else
        user.InternalUnlock (PersistentDataLockType.Shared);
      base.InternalUnlock (lockType);
    }
    #endregion
  }
}
