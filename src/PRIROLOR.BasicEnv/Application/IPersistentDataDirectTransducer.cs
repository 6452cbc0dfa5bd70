namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A transducer that gives a voltage directly (on the auxiliary input), neither microphone
    /// nor accelerometer.
    /// </summary>
    public interface IPersistentDataDirectTransducer
    {
    }
}
