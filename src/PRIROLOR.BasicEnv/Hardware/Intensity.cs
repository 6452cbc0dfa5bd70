/*
 * Static facade over one IDllLedIntensity, which DllLedIntensityFactory picks for the detected SLM
 * generation. OpenMicroLan must succeed before the setters do anything, because each setter checks
 * Open first. Error holds the outcome of the last call: 0 for success, -1 for a failed init, -2
 * for a failed or premature close, and 1 to 4 for a failed Off, Low, Normal or High. The last
 * level set successfully is remembered, so Resume can reopen and restore it after Suspend.
 */
using System.Threading;

namespace PRIROLOR.BasicEnv.Hardware
{
  // Intensity setting
  public enum Intensity
  {
    Off = 0,
    Low = 1,
    Normal = 2,
    High = 3
  }
  
    public sealed class LedIntensity
    {
		public static bool Open;
		public static int Error = 0;
		/// <summary>
		/// Stays null until the first OpenMicroLan call and is replaced on each reopen.
		/// </summary>
		static IDllLedIntensity DllLedIntensity;
	    /// <summary>
	    /// Starts as Off, because that is the enum's 0 value. It changes only when a setter
	    /// succeeds.
	    /// </summary>
	    static Intensity intensity;

		private LedIntensity()
		{
		}

		public static bool OpenMicroLan()
		{
			DllLedIntensity = DllLedIntensityFactory.Create();
            Error = 0;
		
			if (DllLedIntensity.Init() == 0)
			{
				Open = true;
				Thread.Sleep(100);
	    		// When this fails, Open stays true even though the method returns false with Error
	    		// 1, so CloseMicroLan can still deinitialise.
	    		if (DllLedIntensity.TraficLightIntensityOff() != 0)
    			{
		    		Error = 1;
    				return false;
	    		}
	    		else
	    		{
					return true;
	    		}
			}
			else
			{
				Open = false;
		    	Error = -1;
		  		return false;
			}
		}

		public static bool CloseMicroLan()
		{
			Error = 0;
			
			// Calling this before a successful open, or twice, yields Error -2 and returns false.
			if (Open)
			{
				DllLedIntensity.TraficLightIntensityOff();
				if (DllLedIntensity.DeInit() == 0)
				{
					Open = false;
				}
				else
				{
					Error = -2;
				}
			}
			else
			{
				Error = -2;
			}
			
			return (Error == 0);
		}

		public static bool IntensityOff()
		{
			// The && short-circuits, so when the device is not open the DLL is never called; this
			// includes the case where DllLedIntensity is still null.
			if ( Open && DllLedIntensity.TraficLightIntensityOff() == 0 )
			{
		    	Error = 0;
		    	intensity = Intensity.Off;
		    	return true;
			}
			else
			{
		    	Error = 1;
		    	return false;
			}
		}

		public static bool IntensityLow()
		{
			if ( Open && DllLedIntensity.TraficLightIntensityLow() == 0 )
			{
		    	Error = 0;
		    	intensity = Intensity.Low;
		    	return true;
			}
			else
			{
		    	Error = 2;
		    	return false;
			}
		}

		public static bool IntensityNormal()
		{
			if ( Open && DllLedIntensity.TraficLightIntensityNorm() == 0 )
			{
		    	Error = 0;
		    	intensity = Intensity.Normal;
		    	return true;
			}
			else
			{
		    	Error = 3;
		    	return false;
			}
		}

		public static bool IntensityHigh()
		{
			if ( Open && DllLedIntensity.TraficLightIntensityHigh() == 0 )
			{
		    	Error = 0;
		    	intensity = Intensity.High;
		    	return true;
			}
			else
			{
		    	Error = 4;
		    	return false;
			}
		}
		
		public static bool SetIntensity(Intensity intensity)
		{
			switch (intensity)
			{
 				case Intensity.Off:
					return IntensityOff();
 				case Intensity.Low:
					return IntensityLow();
 				case Intensity.Normal:
					return IntensityNormal();
 				case Intensity.High:
					return IntensityHigh();
	  		}
	  		// Values outside the four members return false and leave Error unchanged.
	  		return false;
		}

		public static void Suspend()
		{
			CloseMicroLan();
		}

		public static void Resume()
		{
			OpenMicroLan();
			// OpenMicroLan's result is not checked here. If it left Open false, SetIntensity fails
			// and records its own Error code.
			SetIntensity(intensity);
		}

    }
}
