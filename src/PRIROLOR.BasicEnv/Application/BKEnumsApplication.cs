/*
 * Declares the enumerations used as settings and selectors in the application; they hold no
 * behaviour. Several end with a NoOf member whose value equals the count of the members before it,
 * which suits array sizes and loop bounds.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum SoundSampleFrequency
    {
        /// <summary>
        /// Values are the default 0 to 3, not frequencies in hertz.
        /// </summary>
        SF8kHz, SF16kHz, SF24kHz, SF48kHz
    }

    public enum OutputSelector
    {
        LInst, LMax, LMin, Lpk, LIm, Leq, OverloadPercentage, LInstCPB, LMaxCPB, LMinCPB, LeqCPB,
        LInst10ms, Leq100ms, Overload, overload10ms, OverloadCPB, FFTSpectrum, MaxSpectrum,
        /// <summary>
        /// noOfOutputSelectors is 18, the count of members before it only; RPM through
        /// IntensityLeqSign take values 19 and up.
        /// </summary>
        noOfOutputSelectors, RPM, TriggerNo, SpectrumNo, TriggerFlag, Underrange, SyncInfo, AllFFTSpectrum,
        PressureInst, PressureLeq, PressureInstSign, PressureLeqSign, IntensityInst, IntensityLeq, IntensityInstSign, 
        IntensityLeqSign
    }

    public enum mS { stopped, paused, running, wfs, wfp, wfr, wfpp, error, stopStart, noOfmeasurementStates }

    /// <summary>
    /// NoTimeWeight is -1, so Fast starts at 0 and NoOfTimeWeights is 3, a count that leaves out
    /// NoTimeWeight.
    /// </summary>
    public enum TimeWeight { NoTimeWeight = -1, Fast, Slow, Impulse, NoOfTimeWeights }

    public enum SoundField { FreeField, DifuseField, NoOfSoundFields }

    public enum WindScreenCorrection
    {
        NoCorrection, UA1650, UA1404, UA1679, UA0237, UA0781,
        UA1070, NoOfWindScreenCorrections
    }

    /// <summary>
    /// In these per-type subsets the same name has a different number than in WindScreenCorrection.
    /// UA0781 is 5 there but 1 here, so a plain integer cast between them would yield the wrong
    /// member.
    /// </summary>
    public enum WindScreenCorrection4181
    {
        NoCorrection, UA0781, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4184A
    {
        /// <summary>
        /// This subset has no NoCorrection member, so its default value 0 is UA1070.
        /// </summary>
        UA1070, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4189
    {
        NoCorrection, UA1650, UA1404, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4190
    {
        NoCorrection, UA1650, UA1404, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4191
    {
        NoCorrection, UA1650, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4193
    {
        NoCorrection, UA1650, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4197
    {
        NoCorrection, UA0781, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4939
    {
        NoCorrection, UA0781, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4950
    {
        NoCorrection, UA0237, NoOfWindScreenCorrections
    }

    public enum WindScreenCorrection4952
    {
        UA1679, NoOfWindScreenCorrections
    }

    public enum SoundSourceEqualizationType { Off, Type4292opt, Type4295opt, Type4296opt, Type4292, Type4295, Type4296 }

    public enum WindScreenAutoDetect { Off, On, NoOfWindScreenAutoDetect }
    public enum SimulationTypeBA
    {
        L1, L2, T2Impulse, T2InterruptedNoise, B2, L1andL2
    }
    public enum SimulationTypeSI
    {
        SIPressure, SIPhaseCalib, SIPhaseVerify, SIFieldCheck1, SIFieldCheck2
    }
    public enum SimulationTypeRT
    {
        T2Impulse, T2InterruptedNoise
    }
    public enum SoundBitsPerSample
    {
        Bits16, Bits24
    }
    public enum PolVolt
    {
        V0, V200, noOfPolVolts
    }

    public enum StatisticsBase { Leq, LAF, LAS, LBeq, LBF, LBS, noOfStatisticsInputTypes }
    public enum StatisticsBaseCpb { Fast, Slow, noOfStatisticsInputTypes }
}
