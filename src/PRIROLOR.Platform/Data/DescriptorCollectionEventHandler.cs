using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Signature for events from IDescriptorCollection
	/// </summary>
	[Guid("876E9FFC-11CF-468b-97CA-2A84DB6E4620")]
	[Description("Signature for events from IDescriptorCollection")]
	public delegate void DescriptorCollectionEventHandler(Object sender, DescriptorCollectionEventArgs e);
}
