/*
 * Channel layout whose integer value WaveIn and WaveOut pass to WaveInOut as the channel count.
 */
namespace PRIROLOR.Platform.Hardware
{
    public enum SoundCardMode
    {
		Mono = 1,
		Stereo = 2
	}
}
