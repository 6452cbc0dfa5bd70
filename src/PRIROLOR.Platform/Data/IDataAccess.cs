/*
 * Declares a serializable callback taking a time, command and argument, a collection of
 * IDataAccess items addressable by position or by name, and its typed enumerator.
 */
using System;
using System.Collections;

namespace PRIROLOR.Platform.Data 
{
	[Serializable]
	public delegate void ScheduledCommandHandler(long time, string command, object argument);

	public interface IDataAccessCollection : ICollection, IDisposable
	{
		int Length 
		{ 
			get; 
		}
		IDataAccess this[int index]
		{
			get;
			set;
		}
		IDataAccess this[string name]
		{
			get;
			set;
		}
	}

	public interface IDataAccessEnumerator : IEnumerator
	{
		new IDataAccess Current { get; }
	}
}
