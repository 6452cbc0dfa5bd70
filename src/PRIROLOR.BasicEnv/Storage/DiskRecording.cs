using System;
using System.IO;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;



namespace PRIROLOR.BasicEnv.Storage
{
    /// <summary>
    /// Disk Recording provides the mechanism for accessing a recording node on disk.
    /// This node automatically opens all the streams within the recording directory as a single stream (ie
    /// is concatenated)
    /// </summary>
	public class DiskRecording : DiskDirectoryNode, IStorageRecording
    {
		/// <summary>
		/// A recording is a directory containing Recording.recdesc. Its annotation flags are not
		/// tracked here.
		/// </summary>
		public DiskRecording(IStorageFolder parentFolder, string fileName,
			DateTime creationTimeUtc, DateTime lastWriteTimeUtc) :
            base(parentFolder.Device, parentFolder, fileName, StorageNodeType.Recording, creationTimeUtc, lastWriteTimeUtc)
        {
            // Empty
        }
        
		public override IStorageOpenNode Open(FileAccess access)
        {
			lock(this)
			{
				// Only read access is supported
				if(access != FileAccess.Read)
				{
					// Only read access is accepted. Writing goes through CreateBegin instead.
					throw new ArgumentOutOfRangeException("access", String.Format("Recording.Open: Currently only read access is possible - specified access is: '{0}'", access.ToString()));
				}
				else
				{
					return new DiskOpenRecording(this, access, FileMode.Open);
				}
			}
        }

		/// <summary>
		/// Opens the current recording object for writes. If the recording already exists, it is overwritten
		/// </summary>
		/// <returns>The newly opened recording</returns>
		public IStorageOpenRecording CreateBegin()
		{
			// Lock this all the way through
			lock(this)
			{
				// FileMode.Create overwrites an existing recording. ReadWrite access touches the
				// node when it is opened.
				return new DiskOpenRecording(this, FileAccess.ReadWrite, FileMode.Create);
			}
		}
                
		/// <summary>
		/// Nothing is cached, so there is nothing to refresh.
		/// </summary>
		public override void Refresh()
		{
			// empty
		}
		
		/// <summary>
		/// This replaces the base disposal entirely, so no base cleanup runs for a recording.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		}
	}
}
