using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Event arguments for events from IDescriptorCollection
	/// </summary>
	// ProgId required by e.g. the BKToolNoIR.dll
	[ProgId("BKPlatform.DescriptorCollectionEventArgs")]
	[Guid("3605DE04-53DD-4364-A9A0-47D696AFAEF7")]
	[Description("Event arguments for events from IDescriptorCollection")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DescriptorCollectionEventArgs : EventArgs
	{
		private IDescriptor descriptor;

		/// <summary>
		/// Method for getting the descriptor of the event.
		/// </summary>
		public IDescriptor Descriptor
		{
			get
			{
				return descriptor;
			}
		}

		/// <summary>
		/// Constructor for DescriptorCollectionEventArgs.
		/// </summary>
		public DescriptorCollectionEventArgs(IDescriptor descriptor)
		{
			// Because of this check, the Descriptor property is never null.
			if (descriptor == null)
			{
				throw new System.ArgumentNullException("descriptor","DescriptorCollectionEventArgs constructor - A non-null descriptor must be supplied");
			}
			// The args hold a reference to the descriptor, and handlers see its current state.
			this.descriptor=descriptor;
		}
	}
}
