using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	public class FrontendLoggingLight : FrontendLogging
	{
		private bool disposed;

		public FrontendLoggingLight(string name, bool Instrument2270)
			: base(name, Instrument2270)
		{
		}

		/// <summary>
		/// An octaveBase of 2 gives a base-2 CPB axis; any other value a base-10 one. The
		/// axis gets the last band index, so 10 bands give 9.
		/// </summary>
		internal override void BandsChanged(int firstBandIndex, int noOfBands, int bandwidth, int octaveBase)
		{
			AxisType type;
			if (octaveBase == 2)
			{ type = AxisType.CPB2; }
			else
			{ type = AxisType.CPB10; }
			AxisDescriptor axisDescriptor = new AxisDescriptor(DataDescriptorCategory.Axis, 0, 0, type, firstBandIndex, bandwidth, noOfBands - 1);
			OnExecuteCommand(CommandType.AxisDescriptor, axisDescriptor);
		}

		internal override void InitializeSettings()
		{
			Settings = new SettingsLoggingLight();
		}

		~FrontendLoggingLight()
		{
			Dispose(disposing: false);
		}

		public override void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(disposing: true);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}
	}
}
