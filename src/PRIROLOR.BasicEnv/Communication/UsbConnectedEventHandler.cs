/*
 * Handler signature for events that pass a sender and a UsbAddress.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	public delegate void UsbConnectedEventHandler(object sender, UsbAddress usbAddress);
}
