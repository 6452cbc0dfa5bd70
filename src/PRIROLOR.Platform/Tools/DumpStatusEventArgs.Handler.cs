/*
 * Declares the callback signature for handlers that receive dump status events.
 */
namespace PRIROLOR.Platform.Tools
{	
	public delegate void DumpStatusEventHandler(object sender, DumpStatusEventArgs e);
}
