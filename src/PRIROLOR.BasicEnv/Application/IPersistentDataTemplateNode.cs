/*
 * The node base for both templates and template folders. It parallels IPersistentDataNode, but its
 * parent is a template folder and it exposes a user rather than a job and a device.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataTemplateNode : IPersistentDataAnnotationContainer, 
                                                   IPersistentDataLockableObject
    {
        string Name 
		{
			get;
		}
		
        IPersistentDataTemplateFolder ParentTemplateFolder
		{
			get;
		}

        DateTime CreationTimeUtc
		{
			get;
			set;
		}
		
        DateTime CreationTime
		{
            get;
			set;
		}
		
        DateTime LastWriteTimeUtc
		{
			get;
			set;
		}
		
        DateTime LastWriteTime
		{
            get;
			set;
		}
		
        long Size
		{
			get;
		}
		
        void Delete();
        IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder);
        IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName);
        /// <summary>
        /// Only this CopyTo overload takes sendEvent; the other two CopyTo overloads and both
        /// MoveTo overloads omit it.
        /// </summary>
        IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName, bool sendEvent);
        IPersistentDataTemplateNode MoveTo(IPersistentDataTemplateFolder newParentTemplateFolder);
        IPersistentDataTemplateNode MoveTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName);
        void Rename(string newName);
        /// <summary>
        /// The same disk access bracket as on IPersistentDataNode: a string is returned first, and
        /// EndDiskAccess takes only a modified flag.
        /// </summary>
        string BeginDiskAccess(System.IO.FileAccess access);
        void EndDiskAccess(bool wasModified);
        IPersistentDataUser User
		{
			get;
		}
		
        object UserObject
		{
			get; set;
        }

    }
} // PRIROLOR.BasicEnv.Application
