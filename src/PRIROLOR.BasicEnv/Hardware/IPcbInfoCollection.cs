namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// The identification records of the instrument's boards, one per Pcb.
	/// </summary>
	public interface IPcbInfoCollection
	{
		IPcbInfo this[Pcb pcb] { get; }
	}
}
