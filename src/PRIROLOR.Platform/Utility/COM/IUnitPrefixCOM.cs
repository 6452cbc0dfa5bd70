using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface to specialized sub-class <code>UnitPrefix</code>.  In addition to
	/// the sub-class there are several properties for cooperating with the sub-class
	/// <code>IUnitPrefixTable</code>.
	/// </summary>
	[Guid("8780BEC9-9CD8-4f3c-B68E-38BBAB3D7526")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUnitPrefixCOM
	{
		/// <summary>
		/// The prefix name, such as mega.
		/// </summary>
		[DispId(1610743808)]
		string Name {get;}
        /// <summary>
        /// Contains the index of this prefix.
        /// </summary>
		[DispId(1610743809)]
		int Index {get;}
        /// <summary>
        /// Contains the number of powers of 10 to apply for the given prefix.
        /// E. g. for <code>UnitSIPrefix.mega</code> this number is <code>6</code>,
        /// because 10 ^ 6 yields the mega power and the prefix is called 'mega'.
        /// </summary>
		[DispId(1610743810)]
		int Scale {get;}
        /// <summary>
        /// Contains a flag indicating that the unit isn't a prefix.
        /// </summary>
		[DispId(1610743811)]
		bool NotPrefix {get;}
        /// <summary>
        /// Contains the description of this prefix.
        /// </summary>
		[DispId(1610743812)]
		string Description {get;}
	}
}
