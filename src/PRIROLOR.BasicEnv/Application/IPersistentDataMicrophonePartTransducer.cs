/*
 * One half of a microphone pair: which part it is, its partner, the pair type and a settable phase
 * correction.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataMicrophonePartTransducer
	{
        PersistentDataMicrophonePartTransducer OtherPart { get; set; }
        MicrophonePartType Part { get; set; }
        MicrophonePairType MicrophonePair { get;}
        double AcousticPhaseCorrection { get; set; }
    }
} // PRIROLOR.BasicEnv.Application
