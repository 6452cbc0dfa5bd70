/*
 * Callback shape passed to the native RegisterAttachCallback export; receives an int address.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	internal delegate void AttachCallbackDelegate(int address);
}
