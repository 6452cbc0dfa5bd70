using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Signature for events from IDataDescriptorCollection
	/// </summary>
	[Guid("16E29890-501A-4d97-A606-2F5CBFA14478")]
	[Description("Signature for events from IDataDescriptorCollection")]
	public delegate void DataDescriptorCollectionEventHandler(Object sender, DataDescriptorCollectionEventArgs e);
}
