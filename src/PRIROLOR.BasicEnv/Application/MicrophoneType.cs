namespace PRIROLOR.BasicEnv.Application
{
    public enum MicrophoneType
    {
        /// <summary>
        /// Unknown is 0 and is the default. NoOfMicrophoneTypes (15) counts every member before it.
        /// </summary>
        Unknown = 0,
        M4189 = 1,
        M4191 = 2,
        M4193 = 3,
        M49520 = 4,
        M495290 = 5,
        M4950 = 6,
        M4190 = 7,
        M4184A0 = 8,
        M4197 = 9,
        M4939 = 10,
        M4181 = 11,
        M4184A90 = 12,
        Mic_ACTUATOR = 13,
        Actuator = 14,
        NoOfMicrophoneTypes = 15
    }
}
