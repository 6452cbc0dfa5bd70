/*
 * Declares an internal, disposable contract that exposes a readable and writable unsigned
 * DatastoreRetention value.
 */
using System;
using MelroRen;

namespace NMTStreamer
{
	internal interface IDatastoreRetention : IDisposable
	{
		uint DatastoreRetention { get; set; }
	}
}
