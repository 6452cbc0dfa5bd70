using System;
using System.Runtime.InteropServices;
namespace PRIROLOR.BasicEnv.Application
{
	public partial class DiskToolsWrapper
	{
		[DllImport("coredll.dll", SetLastError = true)]
		static extern bool WriteMsgQueue(IntPtr hMsgQ, ref int lpBuffer, int cbDataSize, int dwTimeout, int dwFlags);

		/// <summary>
		/// Tells the readers of STORAGE_DEVICE_MSG_QUEUE that the named device goes away (false)
		/// or is back (true). These events come from software, not from the driver, so SD devices
		/// get the SIMULATED_SD values; CF and USB have only their plain values. A name that is no
		/// known device, or a queue that could not be created, sends nothing.
		/// </summary>
		static void SetInsertRemoveEvent(string name, bool insert)
		{
			InsertRemoveMessage message;
			if (IntPtr.Zero == hMsgQueue)
			{
				return;
			}
			if (IsDevice(name, sdName))
			{
				message = insert ? InsertRemoveMessage.SIMULATED_SD_INSERT_MESSAGE : InsertRemoveMessage.SIMULATED_SD_REMOVE_MESSAGE;
			}
			else if (IsDevice(name, sdTopName))
			{
				message = insert ? InsertRemoveMessage.SIMULATED_SD_INSERT_TOP_MESSAGE : InsertRemoveMessage.SIMULATED_SD_REMOVE_TOP_MESSAGE;
			}
			else if (IsDevice(name, sdBottomName))
			{
				message = insert ? InsertRemoveMessage.SIMULATED_SD_INSERT_BOTTOM_MESSAGE : InsertRemoveMessage.SIMULATED_SD_REMOVE_BOTTOM_MESSAGE;
			}
			else if (IsDevice(name, cfName))
			{
				message = insert ? InsertRemoveMessage.CF_INSERT_MESSAGE : InsertRemoveMessage.CF_REMOVE_MESSAGE;
			}
			else if (IsDevice(name, usbDeviceName))
			{
				message = insert ? InsertRemoveMessage.USB_INSERT_MESSAGE : InsertRemoveMessage.USB_REMOVE_MESSAGE;
			}
			else
			{
				return;
			}
			int value = (int)message;
			if (!WriteMsgQueue(hMsgQueue, ref value, 4, 0, 0))
			{
				Log("SetInsertRemoveEvent(" + name + ") could not write " + message);
			}
		}

		/// <summary>
		/// Device names are compared without case and without a leading backslash.
		/// </summary>
		static bool IsDevice(string name, System.Text.StringBuilder deviceName)
		{
			string device = deviceName.ToString();
			return device.Length > 0 && string.Compare(name.TrimStart('\\'), device.TrimStart('\\'), true) == 0;
		}
	}
}
