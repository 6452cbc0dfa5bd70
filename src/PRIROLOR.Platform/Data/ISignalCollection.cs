/*
 * Declares a typed collection of signals with no events, offering lookup by position, read-only
 * lookup by name and a typed enumerator.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
	[Guid("A152940F-FC2A-4fd1-8866-96D5B468D419")]
	[Description("Signal collection")]
	public interface ISignalCollection : ICollection
	{
		#region Methods
		int  Add(ISignal signal);
		void Remove(ISignal signal);
		ISignalEnumerator GetEnumerator();
		#endregion
		#region Properties
		/// <summary>
		/// Browsable(false) keeps this indexer out of property grids.
		/// </summary>
		[Browsable(false)]
		ISignal this[int    index] { get; set; }
		ISignal this[string name] { get; }
		#endregion
	}
}
