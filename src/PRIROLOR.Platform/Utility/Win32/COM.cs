using System;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Summary description for COM.
	/// </summary>
	public class COM
	{
		/// <summary>
		/// Create a GUID
		/// </summary>
		/// <param name="pGuid">Guid that will receive the value</param>
		/// <returns>Success/Failure code: HRESULT</returns>
		public static int CoCreateGuid(ref Guid pGuid)
		{
			// Always throws, so pGuid is left unchanged and no HRESULT is ever returned.
			throw new NotSupportedException("CoCreateGuid is not currently supported for Windows CE");
		}
	}
}
