/*
 * Microphone transducer details, all settable: preamp serial number, microphone type, polarization
 * and free-field flags, and capacitance.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataMicrophoneTransducer
	{
        string PreampSerialNo { get; set; }
        MicrophoneType MicrophoneType { get; set; }
        bool UsePolarizationVoltage { get; set; }
        bool IsFreeField { get; set; }
        double Capacitance { get; set; }
    }
} // PRIROLOR.BasicEnv.Application
