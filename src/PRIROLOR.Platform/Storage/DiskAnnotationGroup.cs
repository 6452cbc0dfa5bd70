namespace PRIROLOR.Platform.Storage
{
	using System;
	using System.IO;
	using System.Xml;
	using PRIROLOR.Platform.Utility;
	using PRIROLOR.Platform.Utility.Win32;
	using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
	using File = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;

	/// <summary>
	/// Used to deal with disk based annotations.
	/// </summary>
	public class DiskAnnotationGroup : IStorageAnnotationGroup, IDisposable
	{
		/// <summary>
		/// Used to remember the directory node this annotation group is in.
		/// </summary>
		private DiskDirectoryNode directoryNode;

		/// <summary>
		/// Used to remember the filename of the on-disk file.
		/// </summary>
		private string annotationFileName;

		/// <summary>
		/// Used to remembert the annotations themselves.
		/// </summary>
		private DiskAnnotationCollection annotations = null;

		/// <summary>
		/// Whether this annotation group contains any file-based annotations or not.
		/// </summary>
		private bool hasAnnotations;

		/// <summary>
		/// Whether this annotation group has been resolved to contain any annotations or not.
		/// </summary>
		private bool checkHasAnnotations = true;

		/// <summary>
		/// Used to finalize the object appropriately.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// Used to check whether this object's members have been access in any way externally.
		/// </summary>
		private bool isAccessed = false;

		/// <summary>
		/// Used to record the access that was asked for when the annotation file was accessed externally.
		/// </summary>
		private FileAccess access;

		// ***************************************************************************
		// Constructors
		// ***************************************************************************
		public DiskAnnotationGroup(DiskDirectoryNode directoryNode,
								   string annotationGroupName,
								   int hasIAnnotations,
								   int hasEAnnotations)

		{
			this.directoryNode = directoryNode;
			this.annotationFileName = annotationGroupName + ".xml";
			annotations = null;

			// is it already known whether this group has annotations?
			int hasAnnotationGroup;

			// Only the "EAnnotations" and "IAnnotations" groups take a hint. 0 means known empty
			// and 1 means known present. Anything else leaves checkHasAnnotations set, so the file
			// is checked on first use.
			if (annotationGroupName.CompareTo("EAnnotations") == 0)
				hasAnnotationGroup = hasEAnnotations;
			else if (annotationGroupName.CompareTo("IAnnotations") == 0)
				hasAnnotationGroup = hasIAnnotations;
			else
				hasAnnotationGroup = -1;

			if (hasAnnotationGroup == 0) {
				this.checkHasAnnotations = false;
				this.hasAnnotations = false;
			}
			else if (hasAnnotationGroup == 1) {
				this.checkHasAnnotations = false;
				this.hasAnnotations = true;
			}
		}

		/// <summary>
		/// Used to properly dispose of the object.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			this.Dispose(true);
		}

		/// <summary>
		/// Used to dispose of the object.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (!disposed) {
				// do the non-reusable stuff before marking disposed so we don't
				// aquire an existing disposed status accessing the internal
				// file handle that's being disposed-if we had one.
				disposed = true;

				lock (this) {
					if (disposing) {
						if (annotations != null) { // was loaded
							// Only a loaded group on a writable device is saved, and a read-only
							// annotation file is skipped quietly. The finalizer path never saves.
							if (!directoryNode.Device.IsReadOnly)
								SaveAnnotations(true); // always save it
						}

						//finalize all correct resources for disposal here
						annotations = null;
					}
				}
			}
		}

		/// <summary>
		/// Used to destract the object.
		/// </summary>
		~DiskAnnotationGroup()
		{
			this.Dispose(false);
		}

		// ***************************************************************************
		// Private properties
		// ***************************************************************************

		/// <summary>
		/// Used to generate the path for this annotation file.
		/// </summary>
		private string PathName {
			get {
				string devicePath = ((DiskDevice) this.directoryNode.Device).DevicePath;

				// Plain concatenation, because if FullPath begins with a separator, Path.Combine
				// would drop devicePath and return FullPath alone.
				return Path.Combine(devicePath  + this.directoryNode.FullPath, annotationFileName);
			}		
		}

		// ***************************************************************************
		// Public properties
		// ***************************************************************************

		/// <summary>
		/// Gets whether this annotation group has any annotations.
		/// </summary>
		/// <value>Whether this annotation group has any annotations.</value>
		public bool HasAnnotations {
			get {
				// if they're loaded, check them
				if (annotations != null) {
					// Once loaded, the in-memory count overrides the cached flag.
					return (annotations.Count > 0);
				}
				// otherwise, load up our quick list
				else {
					// if this needs checking, check it
					if (checkHasAnnotations) {
						// Cleared first so the file is checked at most once while the group is
						// unloaded.
						checkHasAnnotations = false;
						hasAnnotations = File.Exists(this.PathName);
					}
					// return whatever the cached value is
					return hasAnnotations;
				}
			}
		}

		// ***************************************************************************
		// Methods
		// ***************************************************************************

		public IStorageAnnotation NewAnnotation(string name, string type, string description, string val)
		{
			if (annotations == null) // not yet loaded
				LoadAnnotations();

			// Names must be unique; the collection's name index would also throw on a duplicate.
			if (GetAnnotation(name) != null)
				throw new ArgumentException("NewAnnotation: The annotation '" + name + "' already exists");

			DiskAnnotation annotation = new DiskAnnotation(name, type, description, val) ;
			annotations.Add(annotation);

			return annotation;
		}

		/// <summary>
		/// Loads up XML file from disk.
		/// </summary>
		public void LoadAnnotations()
		{
			// create the collect now instead of in the generation because I want to set
			// set Dirty to false and the collection sets it to true on creation
			annotations = new DiskAnnotationCollection();

			// A fresh collection replaces any loaded one. This discards unsaved in-memory changes
			// and detaches annotation objects handed out earlier.
			string annotationPath = this.PathName;

			if (!File.Exists(annotationPath)) 
				return; // quick return saves work

			FileStream fs = new FileStream(annotationPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096);
			BKXmlTextReader r = null;

			// close the file stream if the reader cannot be created
			try {
				r = new BKXmlTextReader(fs);
			}
			catch (Exception) {
				fs.Close();
				throw;
			}

			// in case the annotation file is empty
			if (fs.Length == 0) {
				r.Close();
				annotations.Dirty = false; // reset
				return;
			}

			// nest counts open elements, and the loop ends when the root element closes.
			int nest = 1; // the top level has already been read

			try {
				// SaveAnnotations writes no XML declaration, so the first node of the files it
				// writes is the root element.
				r.Read(); // read the first one to get in the loop

				// in case we have a bogus or wrong-version persistent data file
				// that doesn't contains any info
				if (r.Name != "Annotations") {
					// Any other root leaves the collection empty; the finally below still closes
					// the reader.
					fs.Close();
					annotations.Dirty = false; // reset
					return;
				}

				while (nest > 0 && r.Read()) {
					// identify the type of line
					switch(r.NodeType) {
					case XmlNodeType.Element:
						if (!r.IsEmptyElement)
							nest += 1;

						switch(r.Name) {

						case "Annotation":
							// The DiskAnnotation constructor reads through the Annotation end tag.
							// That leaves the reader on an EndElement, which the check below uses
							// to balance nest.
							DiskAnnotation annotation = new DiskAnnotation(r);
							annotations.Add(annotation);
							break;

						default:
							break;
						}

						if (r.NodeType == XmlNodeType.EndElement)
							nest -= 1;

						break;

					case XmlNodeType.EndElement:
						nest -= 1;
						break;

					default:
						break;
					}
				}
			}
			finally{
				r.Close();
			}

			// Add marks the collection dirty, so loading must clear it.
			annotations.Dirty = false; // reset
		}

		/// <summary>
		/// Saves all the current annotations to disk.
		/// </summary>
		public void SaveAnnotations(bool ignoreWriteError)
		{
			// is it loaded?
			if (annotations == null)
				return;

			int count = annotations.Count;

			// An empty group deletes its file, and this runs before the dirty and read-only
			// checks.
			if (count == 0) {

				if (File.Exists(this.PathName))
					File.Delete(this.PathName);

				return; // no annotations means no file
			}

			// is it dirty?
			if (!AnnotationsDirty)
				return;

			// if we can't write, but we're instructed to try ignore the error, then return
			if (ignoreWriteError && IsReadOnly) {
				return;
			}

			// reset the dirty flag so modifications made later can be saved
			annotations.Dirty = false;

			//write the new file
			XmlTextWriter xmlWriter = new XmlTextWriter(this.PathName, System.Text.Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteStartElement("Annotations");

			for (int i=0; i<count; i++) {
				DiskAnnotation annotation = (DiskAnnotation) annotations[i];
				xmlWriter.WriteStartElement("Annotation");
				annotation.BKXmlSerialize(xmlWriter);
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			// update the modified time of the node, the filesystem is events
			// don't travel across the directory structure to cause propagating
			// updates.  This allows clients to iterate based on modification time
			DateTime now = Time.GetSystemDateTime();

			// Both stamps share one value, so creation and last-write time match after every save.
			File.SetCreationTimeBkUtc(this.PathName, now);
			File.SetLastWriteTimeBkUtc(this.PathName, now);

			annotations.Dirty = false;
		}

		/// <summary>
		/// Saves all the current annotations to disk.
		/// </summary>
		public void SaveAnnotations()
		{
			this.SaveAnnotations(false);
		}

		// ***************************************************************************
		// Accessors
		// ***************************************************************************
		public IStorageAnnotationCollection Annotations {
			get {
				if (annotations == null) // not yet loaded
					LoadAnnotations();

				return annotations;
			}
		}

		/// <summary>
		/// Returns the annotation of the given name or null if it doesn't exist.
		/// </summary>
		/// <param name="name">The annotation to return.</param>
		/// <returns>The annotation or null if it doesn't exist.</returns>
		public IStorageAnnotation GetAnnotation(string name)
		{
			IStorageAnnotationCollection annotations = this.Annotations;
			int count = annotations.Count;

			for (int i=0; i<count; i++) {
				IStorageAnnotation annotation = annotations[i];
				if (annotation.Name == name)
					return annotation;
			}

			return null;
		}

		/// <summary>
		/// Gets whether this annotation group contains dirty annotations or not.
		/// </summary>
		/// <value>Whether the annotation group is dirty.</value>
		public bool AnnotationsDirty {
			get {
				// Requires a loaded collection; SaveAnnotations checks for null before reaching
				// here. The loop stops at the first dirty annotation.
				int count = annotations.Count;
				bool dirty = annotations.Dirty;

				// go through and check the annotations until a dirty one is found
				for (int i=0; i<count && !dirty; i++) {
					DiskAnnotation annotation = (DiskAnnotation) annotations[i];
					dirty = dirty || annotation.Dirty;
				}

				return dirty;
			}
		}

		public bool IsReadOnly {
			get {
				// stat the file to see what the attributes are
				FileAttributes attrs;

				try {
					attrs = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File.GetAttributes(this.PathName);
				}
				catch (FileNotFoundException) {
					// A missing file counts as writable so that a first save can create it.
					return false;
				}

				if ((int)attrs == -1)
					return false;

				return ((attrs & FileAttributes.ReadOnly) != 0);
			}
		}

		/// <summary>
		/// Call before any modification directly to the persistentdata file.  Forces a
		/// save of all the current in-memory data
		/// </summary>
		public string BeginDiskAccess(FileAccess access)
		{
			// do they want to access an object twice at the same time?
			if (isAccessed)
				throw new IOException("Cannot access the annotation group file as it is opened or accessed");

			// In-memory changes are flushed first so the caller works on the saved file. Only one
			// access may be open at a time.
			SaveAnnotations();
            isAccessed = true;
            this.access = access;

			return PathName;
		}

		/// <summary>
		/// Call to reset the state after someone has accessed the persistentdata data
		/// outside the storage system.  Consumes the file being edited
		/// </summary>
		public void EndDiskAccess(bool wasModified)
		{
			if (!isAccessed)
				return;

            // Reloads only when the caller reports a change under write access. Reloading replaces
            // the collection and its annotation objects.
            isAccessed = false;

			// reload the data if any modifications were made
			if (wasModified && access != FileAccess.Read)
				LoadAnnotations();
		}
	}
}
