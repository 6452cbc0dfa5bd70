using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageSignal.
	/// </summary>
	public interface IStorageSignal : ISignal
	{
		/// <summary>
		/// Declared settable here. Signal groups look signals up by this name through GetSignal.
		/// </summary>
		string Name{get; set;}
	}
}
