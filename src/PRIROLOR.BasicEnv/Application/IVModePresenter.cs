/*
 * Defines small option enums for notifications, instrument types, manual or triggered measurement,
 * microphone pairs and parts, an off/on switch, network auto-connect, level slope and image
 * control mode.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum Notifications
    {
        None,
        EMail,
        SMS
    }


    public enum InstrumentTypes
    {
        TypeUnknown,
        Type2250,
        Type2250Light,
        Type2250MatronLight,
        Type2270,
        /// <summary>
        /// NoOfValues is 5, the count of the members before it, rather than an instrument, so it
        /// can serve as an exclusive loop bound.
        /// </summary>
        NoOfValues
    }

    public enum MeasMode
    {
        Manual,
        Triggered
    }

    public enum MicrophonePairType
    {
        Type4197,
        Type4178,
        Type4181,
        /// <summary>
        /// NoOfMicrophonePairs is 3, and NoOfMicrophoneParts below is also 3, so each acts as a
        /// count rather than a real choice.
        /// </summary>
        NoOfMicrophonePairs
    }

    public enum MicrophonePartType
    {
        Part1,
        Part2,
        NonePart,
        NoOfMicrophoneParts
    }

    public enum OffOn
    {
        off,
        on
    }

    public enum NMTAutoConnect
    {
        Yes = 0,		// Connect always
        No = 1			// Do not connect
    }
    
    
    public enum LevelSlope
    {
        Rising = 0,
        Falling = 1
    }

    public enum ImageControlMode 
    {
        ViewFinder = 0, 
        ManualEvent = 1
    }



}
