/*
 * A stored node under a job and a device, with local and UTC timestamps, size and a hidden flag.
 * It can be copied, moved, renamed or deleted, and has a Begin/End bracket for direct disk access.
 */
using System;
using System.IO;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataNode : IPersistentDataAnnotationContainer, IPersistentDataLockableObject
    {

        /// <summary>
        /// Name is read-only here; it changes through Rename, or through CopyTo and MoveTo when
        /// given a new name.
        /// </summary>
        string Name
		{
			get;
		}
		
        IPersistentDataJob ParentJob
		{
			get;
		}
		
        IPersistentDataDevice Device
		{
			get;
		}

        DateTime CreationTimeUtc
		{
			get;  set;
		}
		
        DateTime CreationTime
		{
            get;  set;
		}
		
        DateTime LastWriteTimeUtc
		{
			get;  set;
		}
		
        DateTime LastWriteTime
		{
            get;  set;
		}
		
        long Size
		{
			get;
		}
		
        bool IsHidden
		{
			get;
		}
		
        void Delete();
        IPersistentDataNode CopyTo(IPersistentDataJob newParentJob);
        IPersistentDataNode CopyTo(IPersistentDataJob newParentJob, string newName);
        IPersistentDataNode MoveTo(IPersistentDataJob newParentJob);
        IPersistentDataNode MoveTo(IPersistentDataJob newParentJob, string newName);
        void Rename(string newName);
        object UserObject
		{
			get;  set;
		}

		/// <summary>
		/// EndDiskAccess takes only a modified flag, not the string returned here.
		/// </summary>
		string BeginDiskAccess(FileAccess access);
        void EndDiskAccess(bool wasModified);
    }
} // PRIROLOR.BasicEnv.Application
