/*
 * Fixed indexes 0 to 29, with no gaps, into the status panel controller's parameter list, so code
 * can address a slot by name instead of a bare number. Each value must equal the position the
 * controller really uses.
 */
namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Slots of SIStatusPanelController's parameter list, in the order the controller names them
	/// (30 slots).
	/// </summary>
	internal static class StatuspanelParameters
	{
		public const int Device = 0;
		public const int Job = 1;
		public const int ProjectName = 2;
		public const int ProjectDirty = 3;
		public const int MeasState = 4;
		public const int MomentaryOverload = 5;
		public const int PersistentOverload = 6;
		public const int ElapsedTime = 7;
		public const int FeedBack = 8;
		public const int TransducerIcon1 = 9;
		public const int TransducerIcon2 = 10;
		public const int CalibrationState = 11;
		public const int IsCalibrated1 = 12;
		public const int Input = 13;
		public const int TransducerId1 = 14;
		public const int AuxOutput = 15;
		public const int Input2 = 16;
		public const int TransducerId2 = 17;
		public const int ChannelUsed = 18;
		public const int NoiseGen = 19;
		public const int IsCalibrated2 = 20;
		public const int GridCursor = 21;
		public const int SurfaceNames = 22;
		public const int SegmentStatusA = 23;
		public const int TotalStatusA = 24;
		public const int MomentaryUnderrange = 25;
		public const int TotalSurfaceType = 26;
		public const int SITask = 27;
		public const int Standard = 28;
		/// <summary>
		/// Highest index, so the list holds 30 entries; a new slot would take 30.
		/// </summary>
		public const int PagesActive = 29;
	}
}
