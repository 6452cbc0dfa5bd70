/*
 * Names the wire-format versions a formatter can read or write.
 */
namespace PRIROLOR.Platform.Communication
{
	public enum BinaryFormatterVersion
	{
		None=0,
		PreRelease=1,
		ReleaseV1=2
	}
}
