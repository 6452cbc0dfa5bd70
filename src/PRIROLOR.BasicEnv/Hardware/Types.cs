/*
 * Enums for transducer family, input socket and channel selection; TChannels.NoOfChannels (2)
 * sizes the per-channel arrays.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	public enum FamilyEnum
	{
		Unknown = -1,
		Microphone = 0,
		Accelerometer = 1,
		Auxiliary = 2,
		Built_inTransducers = 3
	}

	public enum InputEnum
	{
		Unknown = -1,
		TopSocket = 0,
		RearSocket = 1,
		TransducerCCLD = 2
	}

	public enum TChannels
	{
		Ch1 = 0,
		Ch2,
		NoOfChannels,
		Unknown
	}

	public enum   FamilyListEnum
	{
		Unknown = -1,
		Microphone = 0,
		Accelerometer = 1,
		Auxiliary = 2
	};
}
