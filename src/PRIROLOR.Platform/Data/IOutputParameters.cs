/*
 * Combines a COM interop parameter collection with an update interval.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Data
{
	using System;
	using System.Runtime.InteropServices;


	[Guid("76963195-4819-4bf1-A31E-E442421BFC60")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOutputParameters : IParameterCollection, IUpdateInterval
	{
		/// <summary>
		/// Looks up a parameter by name and signal number.
		/// </summary>
		IParameter this[String name, Int32 signalNo] {get;}
	}
}
