/*
 * Callback shape passed to the native RegisterDetachCallback export; receives an int address.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	internal delegate void DetachCallbackDelegate(int address);
}
