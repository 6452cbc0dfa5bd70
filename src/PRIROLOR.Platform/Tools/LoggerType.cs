/*
 * Kinds of logger node; the Logger constructor rejects None.
 */
namespace PRIROLOR.Platform.Tools{
	public enum LoggerType {
		None,
		Class,
		Global,
		Interface,
		Assembly
	}

}
