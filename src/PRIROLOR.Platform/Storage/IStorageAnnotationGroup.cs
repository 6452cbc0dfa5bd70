/*
 * Contract for a disposable group of named annotations: load them, read or change them through
 * Annotations, GetAnnotation or NewAnnotation, then save them, optionally ignoring write errors.
 */
using System;
using System.IO;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageAnnotationGroup.
	/// </summary>
	public interface IStorageAnnotationGroup : IDisposable
	{
		bool HasAnnotations {get;}
		
		IStorageAnnotation NewAnnotation(string name, string type,
				string description, string val);

		void LoadAnnotations();

		void SaveAnnotations(bool ignoreWriteError);

		void SaveAnnotations();

		IStorageAnnotationCollection Annotations {get;}
		IStorageAnnotation GetAnnotation(string name);

		bool AnnotationsDirty {get;}

		bool IsReadOnly {get;}

		/// <summary>
		/// The same disk-access bracket as on IStorageNode, and each call is paired with
		/// EndDiskAccess.
		/// </summary>
		string BeginDiskAccess(FileAccess access);

		void EndDiskAccess(bool wasModified);
	}
}
