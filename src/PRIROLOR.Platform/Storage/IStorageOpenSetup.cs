using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageOpenSetup.
	/// </summary>
	public interface IStorageOpenSetup : IStorageOpenFile
	{
		/// <summary>
		/// Before the setup is ready for use the file system must either WriteToFile(Stream stream) or
		/// ReadFromStorageSetup(), depending on wether the file was created, i.e. the stream is writable
		/// or if the file exists already, then reading must be done first. Note that new parameters added
		/// in the ParameterGroup, that has not been stored in the file, will have their undefined value,
		/// creted in the constructor of the group.
		/// </summary>
		void AddGroup(IStorageParameterGroup groupToAdd);

		void CreateEnd();

		/// <summary>
		/// After adding groups, call ReadFromStorageSetup for an existing setup or
		/// WriteToStorageSetup for a newly created writable one before the setup is used.
		/// </summary>
		void ReadFromStorageSetup();
		void WriteToStorageSetup();
	}
}
