/*
 * Keeps one directory node's annotations in an XML file named after the group. They are loaded
 * lazily into a DiskAnnotationCollection and written back only when the collection or an
 * annotation is dirty, and an empty collection deletes the file instead. Disposing saves loaded
 * annotations unless the device is read-only. BeginDiskAccess flushes and hands out the file path
 * for direct use, and EndDiskAccess reloads after a write. Ten numbered groups are read from and
 * written to the same file by a separate pair of load and save methods, with annotations outside
 * any group going into group 1.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using PRIROLOR.Platform.Utility.Win32;
using ExtFile = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;

namespace PRIROLOR.BasicEnv.Storage
{
	public class DiskAnnotationGroup : IStorageAnnotationGroup
	{
		private DiskDirectoryNode directoryNode;
		private string annotationFileName;
		private DiskAnnotationCollection annotations;
		private bool disposed;
		private bool hasAnnotations;
		private bool checkHasAnnotations = true;
		private bool isAccessed;
		private FileAccess access;

		/// <summary>
		/// Construct an annotations group. When the annotations are not in use,
		/// they are saved to the disk as an .xml file
		/// </summary>
		/// <param name="directoryNode"></param>
		/// <param name="annotationGroupName"></param>
		public DiskAnnotationGroup(DiskDirectoryNode directoryNode,string annotationGroupName,
			int hasIAnnotations,int hasEAnnotations)
		{
			this.directoryNode = directoryNode;
			this.annotationFileName = annotationGroupName + ".xml";
			this.annotations = null; // On demand

			// The caller's hint applies only to the two known group names: 0 means known absent
			// and 1 known present. Any other value, including -1 for other names, leaves
			// HasAnnotations to look for the file on first use.
			int annotationPresence;
			if (annotationGroupName.CompareTo("EAnnotations")==0)
				annotationPresence = hasEAnnotations;
			else if (annotationGroupName.CompareTo("IAnnotations")==0)
				annotationPresence = hasIAnnotations;
			else
				annotationPresence = -1;

			if (annotationPresence==0)
			{
				checkHasAnnotations = false;
				hasAnnotations = false;
			}
			else if (annotationPresence==1)
			{
				checkHasAnnotations = false;
				hasAnnotations = true;
			}
		}

		#region IDisposable Interface

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		public void Dispose(bool disposing)
		{
			// disposed is set before saving, so a second call or the finalizer does nothing.
			if (!disposed)
			{
				disposed = true;
				lock(this)
				{
					// Only an explicit Dispose saves. The finalizer passes false and leaves the
					// file untouched.
					if (disposing)
					{
						if (annotations!=null)
						{
							if (!directoryNode.Device.IsReadOnly)
								SaveAnnotations(true);
						}
						annotations = null;
					}
				}
			}
		}
		~DiskAnnotationGroup()
		{
			Dispose(false);
		}
		#endregion

		private string PathName
		{
			get
			{
				// The cast means the node's device must be a DiskDevice. For example, device path
				// D:\data, a node path such as \run1 and group EAnnotations give
				// D:\data\run1\EAnnotations.xml.
				string devicePath = ((DiskDevice)directoryNode.Device).DevicePath;
				string fullDevicePath = devicePath + directoryNode.FullPath;
				return Path.Combine(fullDevicePath, annotationFileName);
			}
		}

		public bool HasAnnotations
		{
			get
			{
				// Once loaded, the in-memory count decides. Otherwise the file's existence is
				// checked at most once and cached, unless the constructor hint already settled it.
				// An existing empty file counts as true.
				if (annotations != null)
					return (annotations.Count>0);
				if (checkHasAnnotations)
				{
					checkHasAnnotations = false;
					hasAnnotations = ExtFile.Exists(PathName);
				}
				return hasAnnotations;
			}
		}

		public IStorageAnnotation NewAnnotation(string name,string type, string description, string val)
		{
			if (annotations == null)
				LoadAnnotations();

			// The duplicate check is an exact, case-sensitive name match.
			if (GetAnnotation(name)!=null)
				throw new System.ArgumentException("NewAnnotation: The annotation '" +
					name + "' already exists");

			DiskAnnotation diskAnnotation = new DiskAnnotation(name,type,description,val);
			annotations.Add(diskAnnotation);

			return diskAnnotation;
		}

		public void LoadAnnotations()
		{
			// The collection is replaced before the file is checked, so a missing file gives an
			// empty, clean collection and drops any unsaved in-memory changes.
			annotations = new DiskAnnotationCollection();

			if (!ExtFile.Exists(PathName))
				return;

			FileStreamWin32 fileStream = new FileStreamWin32(PathName,
				FileMode.Open,FileAccess.Read,FileShare.Read,4096);
			BKXmlTextReader xmlTextReader = null;
			try
			{
				xmlTextReader = new BKXmlTextReader(fileStream);
			}
			catch (Exception)
			{
				fileStream.Close();
				throw;
			}

			// A zero-length file gives no annotations and is left on disk.
			if (fileStream.Length == 0)
			{
				xmlTextReader.Close();
				annotations.Dirty = false;
				return;
			}

			try
			{
				xmlTextReader.Read();
				// Only a root element named Annotations is read; any other root loads nothing.
				if (xmlTextReader.Name!="Annotations")
				{
					fileStream.Close();
					annotations.Dirty = false;
					return;
				}

				// Depth 1 means inside the root. Any element raises depth and only the name
				// Annotation is acted on, so annotations nested in Group elements are read too and
				// a group-format file loads flattened into one collection.
				int depth = 1;
				while (depth>0 && xmlTextReader.Read())
				{
					switch(xmlTextReader.NodeType)
					{
						case XmlNodeType.Element:
						if (!xmlTextReader.IsEmptyElement)
							depth++;

						string name = xmlTextReader.Name;
						switch(name)
						{
							case "Annotation":
								DiskAnnotation annotation = new DiskAnnotation(xmlTextReader);
								annotations.Add(annotation);
								break;
						}

						// DiskAnnotation's constructor reads through the closing Annotation tag
						// and leaves the reader on it, so the depth raised for that element is
						// lowered here.
						if (xmlTextReader.NodeType == XmlNodeType.EndElement)
							depth--;

						break;

						case XmlNodeType.EndElement:
							depth--;
							break;
						default:
						break;
					}
				}
			}
			catch (Exception)
			{
				// On a parse error the file is deleted; annotations read before the error stay in
				// memory.
				fileStream.Close();
				ExtFile.Delete(PathName);
			}
			finally
			{
				xmlTextReader.Close();
				xmlTextReader.Dispose();
				xmlTextReader = null;
			}

			// Each Add during loading set the collection dirty, so it is cleared here so that an
			// unchanged load does not cause a save.
			annotations.Dirty = false;
		}

		/// <summary>
		/// Save if dirty, otherwise do nothing
		/// </summary>
		public void SaveAnnotations(bool ignoreWriteError)
		{
			if (annotations == null)
				// Nothing has been loaded, so there is nothing to save
				return;

			// Zero annotations deletes the file instead of writing an empty root, even when
			// nothing is dirty.
			int count = annotations.Count;
			if (count == 0)
			{
				if (ExtFile.Exists(PathName))
					ExtFile.Delete(PathName);
				return;
			}

			if (!AnnotationsDirty)
				return;
			// With ignoreWriteError a read-only file is skipped quietly. Otherwise the writer's
			// exception propagates.
			if (ignoreWriteError && IsReadOnly)
				return;

			annotations.Dirty = false;

			// The writer creates or overwrites the file. Each annotation is wrapped in an
			// Annotation element, matching what LoadAnnotations expects.
			XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(PathName,System.Text.Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteStartElement("Annotations");

			for (int i=0;i<count;i++)
			{
				// Every entry must be a DiskAnnotation, or this cast throws InvalidCastException.
				DiskAnnotation diskAnnotation = (DiskAnnotation)((IStorageAnnotation)annotations[i]);
				xmlWriter.WriteStartElement("Annotation");
				diskAnnotation.BKXmlSerialize(xmlWriter);
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			// Creation and last-write times are both set to the same moment.
			DateTime now = Time.GetSystemDateTime();
			ExtFile.SetCreationTimeBkUtc(PathName,now);
			ExtFile.SetLastWriteTimeBkUtc(PathName,now);

			annotations.Dirty = false;
		}

		public void SaveAnnotations()
		{
			SaveAnnotations(false);
		}


		public IStorageAnnotationCollection Annotations
		{
			get
			{
				if (annotations == null)
					LoadAnnotations();
				return annotations;
			}
		}

		public IStorageAnnotation GetAnnotation(string name)
		{
			// Reading Annotations loads the file on first use. The search is linear and
			// case-sensitive.
			IStorageAnnotationCollection ann = Annotations;
			int count = ann.Count;
			for (int i=0;i<count;i++)
			{
				IStorageAnnotation annotation = ann[i];
				if (annotation.Name==name)
					return annotation;
			}
			return null;
		}

		public bool AnnotationsDirty
		{
			get
			{
				// Needs annotations already loaded. It checks the collection flag first, then each
				// annotation, and stops at the first dirty one.
				int count = annotations.Count;
				bool dirty = annotations.Dirty;
				for (int i=0;i<count && !dirty;i++)
				{
					DiskAnnotation ann = (DiskAnnotation)(IStorageAnnotation)annotations[i];
					dirty = dirty || ann.Dirty;
				}
				return dirty;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				FileAttributes attrs;
				try
				{
					// A missing file, or an attributes value of -1, counts as not read-only.
					attrs = ExtFile.GetAttributes(PathName);
				}
				catch (System.IO.FileNotFoundException)
				{
					return false;
				}

				if ((int)attrs == -1)
					return false;
				return ((attrs&System.IO.FileAttributes.ReadOnly)!=0);
			}
		}

		/// <summary>
		/// This function allows for other functions to get hold of the real
		/// underlying file of the group. No access is allowed when the file
		/// is opened elsewhere/ other programs are using the file
		/// </summary>
		/// <param name="access">File.Read/ Writing may be desired</param>
		public string BeginDiskAccess(System.IO.FileAccess access)
		{
			// Only one access may be open at a time. Pending changes are saved first so the file
			// on disk matches memory, and that save may throw on a read-only file.
			if (isAccessed)
				throw new System.IO.IOException("Cannot access the annotation group file as it is opened or accessed");
			SaveAnnotations();
			isAccessed = true;
			this.access = access;
			return PathName;
		}

		/// <summary>
		/// Invoke this to allow loading of the annotations again
		/// </summary>
		/// <param name="wasModified"></param>
		public void EndDiskAccess(bool wasModified)
		{
			if (!isAccessed)
				// Badly matched calls to BeginDiskAccess and EndDiskAccess
				return;
			isAccessed = false;

			// Reloads only when the caller reports a change under a non-Read access; otherwise the
			// in-memory copy is kept.
			if (wasModified)
				if (access != System.IO.FileAccess.Read)
					LoadAnnotations();
		}

		#region Annotation Group Management

		/// <summary>
		/// Ten collections, indexes 0 to 9 for groups 1 to 10, kept apart from the single
		/// annotations collection.
		/// </summary>
		private DiskAnnotationCollection[] annotationsGroups = null;

		public bool IsAnnotationsGroups
		{
			get
			{
				return !(annotationsGroups == null);
			}
		}

		public void RemoveAnnotation(int group,string name)
		{
			IStorageAnnotationCollection ann = AnnotationsGroup(group);
			int count = ann.Count;
			for (int i=0;i<count;i++)
			{
				IStorageAnnotation annotation = ann[i];
				if (annotation.Name==name)
				{
					ann.Remove(annotation);
					return;
				}
			}
		}

		public void RemoveAnnotation(string name)
		{
			IStorageAnnotationCollection ann = Annotations;
			int count = ann.Count;
			for (int i=0;i<count;i++)
			{
				IStorageAnnotation annotation = ann[i];
				if (annotation.Name==name)
				{
					ann.Remove(annotation);
					return;
				}
			}
		}

		public IStorageAnnotation GetAnnotation(int group,string name)
		{
			IStorageAnnotationCollection ann = AnnotationsGroup(group);
			int count = ann.Count;
			for (int i=0;i<count;i++)
			{
				IStorageAnnotation annotation = ann[i];
				if (annotation.Name==name)
					return annotation;
			}
			return null;
		}

		public IStorageAnnotation NewAnnotation(int group,string name,string val)
		{
			IStorageAnnotationCollection annCol = (IStorageAnnotationCollection)AnnotationsGroup(group);

			if (GetAnnotation(group,name)!=null)
				throw new System.ArgumentException("NewAnnotation: The annotation '" +
					name + "' already exists in group " + group.ToString());

			// Type and description are null, so only Name and Value get written.
			DiskAnnotation annotation = new DiskAnnotation(name,null,null,val);
			annCol.Add(annotation);

			return annotation;
		}

		public IStorageAnnotationCollection AnnotationsGroup(int group)
		{
			if (annotationsGroups == null)
				LoadAnnotationsGroups();
			// Group numbers are 1-based, so 0 or anything above 10 throws
			// IndexOutOfRangeException.
			return annotationsGroups[group - 1];
		}

		public void LoadAnnotationsGroups()
		{
			annotationsGroups = new DiskAnnotationCollection[10];
			for (int i=0;i<annotationsGroups.Length;i++)
				annotationsGroups[i] = new DiskAnnotationCollection();

			if (!ExtFile.Exists(PathName))
				return;

			FileStreamWin32 fileStream = new FileStreamWin32(PathName,
				FileMode.Open,FileAccess.Read,FileShare.Read,4096);
			BKXmlTextReader xmlTextReader = null;
			try
			{
				xmlTextReader = new BKXmlTextReader(fileStream);
			}
			catch (Exception)
			{
				fileStream.Close();
				throw;
			}

			if (fileStream.Length == 0)
			{
				xmlTextReader.Close();
				if (annotations != null)
					annotations.Dirty = false;
				return;
			}

			// Annotations stored directly inside the <Annotations> tag (older file format)
			// are put into the 1st group. In the group format each group is introduced by
			// a tag carrying the group number (eg: <Group1>).

			try
			{
				xmlTextReader.Read();
				if (xmlTextReader.Name!="Annotations")
				{
					fileStream.Close();
					if (annotations != null)
						annotations.Dirty = false;
					return;
				}

				int depth = 1;
				int group = 0;
				while (depth>0 && xmlTextReader.Read())
				{
					switch(xmlTextReader.NodeType)
					{
						case XmlNodeType.Element:
						if (!xmlTextReader.IsEmptyElement)
							depth++;

						string name = xmlTextReader.Name;
						// Any element name starting with Group switches the target, and the rest
						// must parse as 1 to 10. For example, Group3 selects index 2. A non-number
						// or out-of-range number throws, and the catch below deletes the file.
						if (name.IndexOf("Group")==0)
						{
							// Now set the current group being processed
							string groupstring = name.Substring(5);
							group = int.Parse(groupstring);
							if (group < 1 || group > annotationsGroups.Length)
								throw new System.IndexOutOfRangeException("LoadAnnotationsGroups");
							// 0 based in internal coding
							group--;
						}
						switch(name)
						{
							case "Annotation":
								DiskAnnotation annotation = new DiskAnnotation(xmlTextReader);
								annotationsGroups[group].Add(annotation);
								break;
						}

						// An end tag here closes an Annotation. Depth gets back to 1 only for an
						// annotation directly under the root, and only then is that group's dirty
						// flag cleared.
						if (xmlTextReader.NodeType == XmlNodeType.EndElement)
						{
							depth--;
							if (depth == 1)
								annotationsGroups[group].Dirty = false;
						}
						break;

						case XmlNodeType.EndElement:
						depth--;
						break;

						default:
						break;
					}
				}
			}
			catch (Exception)
			{
				fileStream.Close();
				ExtFile.Delete(PathName);
			}
			finally
			{
				xmlTextReader.Close();
			}
		}

		public void SaveAnnotationsGroups(bool ignoreWriteError)
		{
			if (annotationsGroups==null)
				// Nothing has been loaded, so there is nothing to save
				return;

			DiskAnnotationCollection previousAnnotations = annotations;
			bool dirty = false;
			int count = 0;
			int groupCount = annotationsGroups.Length;
			for (int i=0;i<groupCount;i++)
			{
				// Reuses the annotations field to evaluate AnnotationsDirty per group; afterwards
				// its previous value is restored.
				annotations = annotationsGroups[i];
				count += annotations.Count;
				dirty = dirty || AnnotationsDirty;
			}
			annotations = previousAnnotations;

			// When every group is empty, the file is deleted instead of written.
			if (count == 0)
			{
				if (ExtFile.Exists(PathName))
					ExtFile.Delete(PathName);
				return;
			}
			if (!dirty)
				return;
			if (ignoreWriteError && IsReadOnly)
				return;

			// Save if dirty, otherwise do nothing
			XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(PathName,System.Text.Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;

			// The Start Element - will be done iif annotations are present
			xmlWriter.WriteStartElement("Annotations");

			// Only non-empty groups get a Group element, numbered from 1, so index 2 is written as
			// Group3, the same form the group loader parses.
			for (int i=0;i<groupCount;i++)
			{
				annotations = annotationsGroups[i];
				// Each group's dirty flag is cleared as it is written. Its annotations' own flags
				// are cleared by BKXmlSerialize.
				annotations.Dirty = false;

				int annotationCount = annotations.Count;
				if (annotationCount > 0)
					xmlWriter.WriteStartElement("Group" + (i+1).ToString());

				for (int annotationNumber=0;annotationNumber<annotationCount;annotationNumber++)
				{
					DiskAnnotation diskAnnotation = (DiskAnnotation)((IStorageAnnotation)annotations[annotationNumber]);
					xmlWriter.WriteStartElement("Annotation");
					diskAnnotation.BKXmlSerialize(xmlWriter);
					xmlWriter.WriteEndElement();
				}

				if (annotationCount > 0)
					xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			DateTime now = Time.GetSystemDateTime();
			ExtFile.SetCreationTimeBkUtc(PathName,now);
			ExtFile.SetLastWriteTimeBkUtc(PathName,now);

			// The loop reused the annotations field, so it is restored. Otherwise Annotations and
			// SaveAnnotations would act on the last group.
			annotations = previousAnnotations;
		}
		#endregion
	}
}
