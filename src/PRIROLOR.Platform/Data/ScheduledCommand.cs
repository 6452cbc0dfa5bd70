/*
 * Holds one command queued by Computer: the time it fires, its name and its argument.
 */
namespace PRIROLOR.Platform.Data {
public class ScheduledCommand {
	public long   time;
	public string command;
	public object argument;
	
	public ScheduledCommand(long time, string command, object argument) {
		this.time     = time;
		this.command  = command;
		this.argument = argument;
	}
}

} // end of namespace
