/*
 * Restricts the inherited Matron settings to devices whose slmGeneration is G4 or later, and
 * reports them as off on older ones. Initialize and the dispose methods pass through to the base
 * class and keep one-time flags.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;


namespace PRIROLOR.BasicEnv.Application
{
	public class SettingsLoggingLight : SettingsLogging
	{
		private bool disposed;
		private bool initialize = true;


		// C'tor
		public SettingsLoggingLight()
		{
		}


		// overrides
		//-------------------------------------------------------------------------------------------------
		public override void Initialize()
		{
			base.Initialize();
			// base.Initialize runs on every call, but code after this check runs only on the
			// first.
			if (!initialize) return;
			initialize = false;
		}

		public override bool MatronEnable
		{
			// Below G4 the value is dropped without error, so the base setting stays unchanged.
			set { if (slmGeneration >= SlmGeneration.G4) base.MatronEnable = value; }
			get { return slmGeneration >= SlmGeneration.G4 ? base.MatronEnable : false; }
		}

		public override bool MatronLed
		{
			// Only writes are gated; reads use the base getter directly.
			set { if (slmGeneration >= SlmGeneration.G4) base.MatronLed = value; }
		}

		public override bool MatronSupported
		{
			get { return slmGeneration >= SlmGeneration.G4 ? base.MatronSupported : false; }
		}

		public override bool MatronSwitch
		{
			set { if (slmGeneration >= SlmGeneration.G4) base.MatronSwitch = value; }
			get { return slmGeneration >= SlmGeneration.G4 ? base.MatronSwitch : false; }
		}


		// overrides
		//-------------------------------------------------------------------------------------------------
		~SettingsLoggingLight()
		{
			Dispose(false);
		}

		public override void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected override void Dispose(bool disposing)
		{
			// Runs before the disposed check, so base cleanup happens on each call.
			base.Dispose(disposing);
			if (disposing)
			{
				if (disposed) return;
				disposed = true;
			}
		}		
	}
}
