/*
 * Declares int-backed enums for gain, high-pass filter frequency, input signal, on/off state, data
 * read mode, sound output, windscreen and selector settings; most end with a NoOf member whose
 * value equals the count of members before it.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
    public enum TGain : int
    {
        /// <summary>
        /// Values run opposite to the gain: 0 dB is 3 and 30 dB is 0, so a larger number means less
        /// gain.
        /// </summary>
        Gain0dB = 3,
        Gain10dB = 2,
        Gain20dB = 1,
        Gain30dB = 0,
        NoOfGains = 4,
    }
    public enum THpfFrequency : int
    {
        Cross = 0,
        DC = 1,
        Hz01 = 2,
        Hz5 = 3,
        NoOfHpfFrequencies = 4,
    }
    public enum TInputSignal : int
    {
        CCLD = 0,
        Direct = 1,
        Microphone = 2,
        Generator = 3,
        Tacho = 4,
        VRef = 5,
        GND = 6,
        NoOfInputSignals = 7,
    }
    public enum TOnOff : int
    {
        /// <summary>
        /// Off is 1 and on is 0, so code must not treat 1 as on when converting to or from an int.
        /// </summary>
        EOff = 1,
        EOn = 0,
        NoOfOnOffs = 2,
        /// <summary>
        /// CICOn is 3, which is past NoOfOnOffs, so a loop from 0 up to the count reaches only EOn
        /// and EOff.
        /// </summary>
        CICOn = 3,
    }
    public enum TReadDataMode : int
    {
        Mode8Bites = 0,
        Mode16Bites = 1,
        NoOfDataModes = 2,
    }
    public enum TSound : int
    {
        Disabled = 0,
        Mono = 1,
        Stereo = 2,
        NoOfSounds = 3,
    }
    public enum TSoundBitsPerSample : int
    {
        Bits16 = 0,
        Bits24 = 1,
        NoOfSoundBitsPerSample = 2,
    }
    public enum TSoundSampleFrequency : int
    {
        SF8kHz = 0,
        SF16kHz = 1,
        SF24kHz = 2,
        SF48kHz = 3,
        NoOfSoundSampleFrequencies = 4,
    }
    /// <summary>
    /// Unlike the other enums, this one has no count member.
    /// </summary>
    public enum TWindScreen : int
    {
        None = 0,
        Unknown = 1,
        UA1650 = 2,
        Type2 = 3,
        Type3 = 4,
        Type4 = 5,
    }
    public enum TuLanSelector : int
    {
        Direct1 = 0,
        Direct2 = 1,
        Microphones = 2,
        Tender = 3,
        NoOfuLanSelectors = 4,
    }
}
