/*
 * Internal callback signature with no parameters or return value, visible only inside this
 * assembly.
 */
namespace NMTStreamer
{
    internal delegate void RestartStreamerDelegate();
}
