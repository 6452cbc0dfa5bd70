using System;
using System.Reflection;


namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// This method returns the BKStorageManager Version.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly,AllowMultiple=false)]
	public class VersionInfo: Attribute
	{
		/// <summary>
		/// The reported version is fixed here and does not follow the assembly's own version
		/// number.
		/// </summary>
		private Version storageManagerVersion = new Version("1.1.0.0");
		
		/// <summary>
		/// Overriding ToString().
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return storageManagerVersion.ToString();
		}
	}
}
