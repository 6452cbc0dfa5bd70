/*
 * Defines a named signal that refers back to its signal group and is released through IDisposable.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
	[Guid("D9A27A28-0A68-497d-819D-A028EEB8F9FD")]
	[Description("Signal definition")]
	public interface ISignal: IDisposable
	{
		#region Properties
		string     Name {get;}
		ISignalGroup SignalGroup {get;}
		#endregion
	}
}
