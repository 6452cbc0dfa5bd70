using System;
using System.Diagnostics;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Disposal only sets the flag, because the class holds no resources.
	/// </summary>
	public class SISoundPower : IDisposable
	{
		// Handle disposed flag.
		protected bool disposed = false;

		#region Destructor and disposer

		~SISoundPower()
		{
			// Call helper method to clean up unmanaged resources.
			Dispose(false);
		}

		/************************************************************************/
		// Implement IDisposable.
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			// Call helper method.
			// Specify true to signal that the call is not from
			// the finalizer.
			Dispose(true);
		}

		/****************************** Utils ******************************/

		// Helper method for Dispose.
		protected virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				if(!disposed)
				{
					disposed = true;
				}
			}
		}

		#endregion
	
		#region Octave band calculatios

		/*
		*	calculates reference frequency for a given band width (1/1 or 1/3)
		*/
		private double Index2Frequency(int bandWidth, int index)
		{
			// add is 0.5 for even bandWidth and 0 for odd bandWidth, so indices fall between the
			// odd-width centres.
			double add = ((bandWidth + 1) % 2) / 2.0;
			// Frequency is 10^(0.3 * index / bandWidth). Example: bandWidth 1 and index 8 give
			// 10^2.4, about 251.
			return Math.Pow(10, 0.3 * (index + add) / bandWidth);
		}

		/*
		*	calculates index for a given band width (1/1 or 1/3)
		*/
		private int Frequency2Index(int bandWidth, double centerFrequency)
		{
			double add = ((bandWidth + 1) % 2) / 2.0;
			// Inverse of Index2Frequency, rounded to the nearest index. Example: bandWidth 3 and
			// 25000 give round(3 * 4.398 / 0.3), which is 44.
			return (int) Math.Round(bandWidth * Math.Log10(centerFrequency) / 0.3 - add);
		}

		public void Test()
		{
			double f = this.Index2Frequency(1, 8);
			int i = this.Frequency2Index(3, 25000);
			Trace.WriteLine("f=" + f);
			Trace.WriteLine("i=" + i);
		}

		#endregion

		#region Conversion

		/// <summary>
		/// Rounds half away from zero: 2.5 gives 3 and -2.5 gives -3.
		/// </summary>
		private int Double2Int(double value)
		{
			if (value < 0)
			{
				// round value upwards
				return (int) Math.Ceiling((value - 0.5));
			}
			else if(value > 0)
			{
				// round value downwards
				return (int) Math.Floor((value + 0.5));
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Same rounding as Double2Int; values outside the short range are not clamped before the
		/// cast.
		/// </summary>
		private short Double2Short(double value)
		{
			if (value < 0)
			{
				// round value upwards
				return (short) Math.Ceiling((value - 0.5));
			}
			else if(value > 0)
			{
				// round value downwards
				return (short) Math.Floor((value + 0.5));
			}
			else
			{
				return 0;
			}
		}

		#endregion
	
		#region Operation

		public bool CalculateSoundPower(string folderPath)
		{

			return true;
		}

		#endregion
	}
}
