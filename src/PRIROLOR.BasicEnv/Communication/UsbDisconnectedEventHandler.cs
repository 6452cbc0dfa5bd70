/*
 * Handler signature for events that pass a sender and a UsbAddress.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	public delegate void UsbDisconnectedEventHandler(object sender, UsbAddress usbAddress);
}
