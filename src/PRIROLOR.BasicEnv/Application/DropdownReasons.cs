/*
 * Numbers the reasons a dropdown can be opened as plain int constants, running without gaps from 0
 * to 21, followed by a count constant.
 */
namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Reasons for opening a dropdown.
	/// </summary>
	internal static class DropdownReasons
	{
		/// <summary>
		/// Zero, which is also the default of an unset int field, marks that no dropdown is open.
		/// </summary>
		public const int notActive = 0;
		public const int frequencySelector = 1;
		public const int parameterSelector = 2;
		public const int refParamSelector = 3;
		public const int valueSelector = 4;
		public const int yAxisSelector = 5;
		public const int sourceReceiverNode = 6;
		public const int relationSelector = 7;
		public const int channelParamSelector = 8;
		public const int rtParamSelector = 9;
		public const int rtDualParamSelector = 10;
		public const int rowSelector = 11;
		public const int columnSelector = 12;
		public const int segmentSelector = 13;
		public const int imageSelector = 14;
		public const int surfaceSelector = 15;
		public const int colorScaleSelector = 16;
		public const int renderModeSelector = 17;
		public const int displaySelector = 18;
		public const int taskSelector = 19;
		public const int lowFreqSelector = 20;
		public const int highFreqSelector = 21;
		/// <summary>
		/// Equals 22 because the reasons run from 0 to 21; adding a reason means raising this count
		/// by one.
		/// </summary>
		public const int numberOfReasons = 22;
	}
}
