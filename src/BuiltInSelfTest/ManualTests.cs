namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Tests that require manual control during the test
	/// </summary>
	internal sealed class ManualTests : TestSuite
	{
		/// <summary>
		/// Tests run in the order they are added here.
		/// </summary>
		public ManualTests()
		{
			Add(new KeypadTest());
			Add(new DeadPixelTest());
			Add(new MatronTest());
			Add(new BacklightTest());
			Add( new BatteryTest() );
			Add( new HeadPhoneTest() );
		}

		public override string Name
		{
			get { return "Manual tests"; }
		}

	}
}
