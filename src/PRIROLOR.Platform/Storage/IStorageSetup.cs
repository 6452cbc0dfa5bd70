/*
A BwSetup file is a file containing a number of setups for a given BwSignalGroup.
The BwSignalGroups in a recording file uses the number of setups to keep track
of which setups to read. A new setup file with number 1 is created when the first
BwSignalGroup.SetDataType(BwSetup setup) is called. Setups can in this way share
signals.
A change in the setup, i.e. changing the data type of a signal in the signal group also
creates a new setup, copying previous numbers to the new setup hereby adding the new setup
to the list in which changes has occured.
*/

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// A setup is also a file and a node. CreateBegin returns the setup-specific open handle.
	/// </summary>
	public interface IStorageSetup : IStorageFile
	{
		IStorageOpenSetup CreateBegin();
	}
}
