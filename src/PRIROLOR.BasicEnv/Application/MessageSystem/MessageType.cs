/*
 * Declares message kinds numbered from zero, with a failure kind for each sending kind.
 */
namespace PRIROLOR.BasicEnv.Application.MessageSystem 
{
    public enum MessageType
    {
        Email = 0,
        SMS,
        SMSReceived,
        EmailFailed,
        SMSFailed,
        DYNDNS,
        DYNDNSFailed
    }
}
