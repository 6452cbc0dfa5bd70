/*
 * Callbacks for a transfer's start and end, each given the adapter concerned.
 */
using System.Net.Sockets;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public delegate void TransferCompleteHandler (IENVDataAdapter adapter);

    public delegate void TransferStartedHandler (IENVDataAdapter adapter);
}
