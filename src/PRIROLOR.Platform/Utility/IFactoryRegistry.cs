using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A requirement for a factory registry - sets up the type specifications from an XML
	/// </summary>
	[ComVisible(false)]
	public interface IFactoryRegistry
	{
		/// <summary>
		/// A string representation of the key / location in the registry
		/// </summary>
		string KeyRegistryName {get ; set ; }
	}
}
