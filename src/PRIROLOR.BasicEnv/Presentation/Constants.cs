namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Virtual key codes of the keypad, as the native controls report them in key events.
	/// </summary>
	public class Constants
	{
		public const int VK_LEFT = 0x25;
		public const int VK_RIGHT = 0x27;
	}
}
