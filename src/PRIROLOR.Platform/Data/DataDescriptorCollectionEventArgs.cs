using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Event arguments for events from IDataDescriptorCollection
	/// </summary>
	// ProgId required by e.g. the BKToolNoIR.dll
	[ProgId("BKPlatform.DataDescriptorCollectionEventArgs")]
	[Guid("C33CEA32-EC93-4e1c-BB19-198199A2B7F6")]
	[Description("Event arguments for events from IDataDescriptorCollection")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DataDescriptorCollectionEventArgs : EventArgs
	{
		private IDataDescriptor descriptor;

		/// <summary>
		/// Method for getting the descriptor of the event.
		/// </summary>
		public IDataDescriptor DataDescriptor
		{
			get
			{
				return descriptor;
			}
		}

		/// <summary>
		/// Constructor for DataDescriptorCollectionEventArgs.
		/// </summary>
		public DataDescriptorCollectionEventArgs(IDataDescriptor descriptor)
		{
			// Because of this check, the Descriptor property is never null.
			if (descriptor == null)
			{
				throw new System.ArgumentNullException("descriptor","DataDescriptorCollectionEventArgs constructor - A non-null descriptor must be supplied");
			}
			// The args hold a reference to the descriptor itself, so handlers see later changes
			// made to it.
			this.descriptor=descriptor;
		}
	}
}
