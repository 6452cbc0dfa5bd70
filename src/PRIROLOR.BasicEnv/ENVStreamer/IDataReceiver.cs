/*
 * Takes messages handed over by a communicator; Types lists message type codes.
 */
namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public interface IDataReceiver
    {
        void OnMessage (Message m, ICommunicator communicator);
        ushort[] Types { get; }
    }
}
