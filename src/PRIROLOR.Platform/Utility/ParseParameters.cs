/*
 * Int-backed parse options that are not visible to COM.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisibleAttribute(false)]
	public enum ParseParameters : int
	{
		None = 0,
		Reference = 1,
	}
}
