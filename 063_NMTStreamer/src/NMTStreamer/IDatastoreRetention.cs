using System;

namespace NMTStreamer
{
	internal interface IDatastoreRetention : IDisposable
	{
		uint DatastoreRetention { get; set; }
	}
}
