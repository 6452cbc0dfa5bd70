/*
 * Enumerates sixteen three-direction step sequences, numbered 0 to 15, in which the middle
 * direction always turns perpendicular to the first.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	public enum StepPattern
	{
		RightUpLeft = 0,
		RightDownLeft = 1,
		RightUpRight = 2,
		RightDownRight = 3,
		LeftUpRight = 4,
		LeftDownRight = 5,
		LeftUpLeft = 6,
		LeftDownLeft = 7,
		/// <summary>
		/// Values 0 to 7 begin horizontally; from 8 onward they begin vertically.
		/// </summary>
		DownRightUp = 8,
		DownLeftUp = 9,
		DownRightDown = 10,
		DownLeftDown = 11,
		UpRightDown = 12,
		UpLeftDown = 13,
		UpRightUp = 14,
		UpLeftUp = 15,
	}
}
