/*
 * Wraps a native axis control that is created by class name through CppExternal, and keeps managed
 * copies of the range and tick data that it sends to the native side. Each native call signals
 * failure by returning 0, and that becomes an InvalidOperationException. The constructors create
 * the native control before they call InitializeInput, so cppControl is already set when input is
 * wired up. The range setters check the new minimum against the maximum, or the reverse, before
 * they store it and call SetRange.
 */
using System;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppAxis : CppControl
	{
		/// <summary>
		/// cppFFTAxis is the native class name passed to CppCreateControl; a zero result aborts
		/// construction.
		/// </summary>
		public CppAxis(Form parent, string cppFFTAxis):base(parent)
		{
			// Create syncontrol
			basicEnvCppFFTAxis = cppFFTAxis;

			if (CppExternal.CppCreateControl(this.hWndParent, this.basicEnvCppFFTAxis, out this.cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ axis control");

			InitializeInput();
		}

		public CppAxis(CppControl parent, string cppFFTAxis):base(parent)
		{
			// Create syncontrol
			basicEnvCppFFTAxis = cppFFTAxis;

			if (CppExternal.CppCreateControl(this.hWndParent, this.basicEnvCppFFTAxis, out this.cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ axis control");

			InitializeInput();
		}

		public virtual void SetRange()
		{
			// Sends noOfTickmarks, the real minimum and maximum, and both tick arrays, each of
			// which has maxNoOfTicks (6) entries.
			if (CppExternal.CppFFTSetRange(this.cppControl, this.noOfTickmarks, realMinValue, realMaxValue, tickmarkValue, realTickMarkValue) == 0)
				throw new InvalidOperationException("Could not set range of C++ CppFFTAxis control");
		}
		public virtual void ResetLogScale()
		{
			CppExternal.CppFFTResetLogScale(this.cppControl);
		}
		/// <summary>
		/// Sends log mode with the pixel positions first, then sends the range using the caller's
		/// tick count, frequency bounds and log tick values rather than the stored fields.
		/// </summary>
		public virtual void SetLogScale(short[] logticksPixel, double[] logtickmarkValue, short noofticks, double minFreq, double maxFreq)
		{
			CppExternal.CppFFTSetLogScale(this.cppControl, isFFTXaxisLog, logticksPixel);
			if (CppExternal.CppFFTSetRange(this.cppControl, noofticks, minFreq, maxFreq, logtickmarkValue, realTickMarkValue) == 0)
				throw new InvalidOperationException("Could not set range of C++ CppFFTAxis control");
		}
		public virtual void SetLogText(string logText)
		{
			if (CppExternal.CppSetLogText(this.cppControl, logText) == 0)
			{
				throw new InvalidOperationException("Could not set localized text for log X axis");
			}
		}

		public void SetBorder()
		{
			// Masking ToArgb with 0x00ffffff drops the alpha byte, so opaque red 0xFFFF0000 is
			// sent as 0x00FF0000.
			if (CppExternal.CppSetBorder(this.cppControl, 0xffff, this.ActiveElementWidth, 
						this.ActiveElementColor.ToArgb() & 0x00ffffff, this.ActiveElementColor.ToArgb() & 0x00ffffff) == 0)
				throw new InvalidOperationException("Could not set border of C++ CppFFTAxis control");
		}

		public string Separator
		{
			set
			{
				if (CppExternal.CppSetFFTAxisSeparator(this.cppControl, value) == 0)
				{
					throw new InvalidOperationException("Could not set separator of C++ CppFFTAxis control");
				}
			}
        }

		public virtual double AxisMinValue
		{
			get 
			{
				return minValue;
			}
			// A value above maxValue is ignored with no error: if the maximum is 100, setting 150
			// leaves minValue as it was. Because maxValue starts at double.MaxValue, the first
			// assignment always succeeds.
			set 
			{
				if (this.maxValue >= value)
				{
					minValue = value;
					this.SetRange();
                }
            }
		}

		public virtual double AxisMaxValue
		{
			get 
			{
				return maxValue;
			}
			// Mirrors AxisMinValue: a value below minValue is ignored silently, and minValue
			// starts at double.MinValue, so the first assignment always succeeds.
			set 
			{
				if (this.minValue <= value)
				{
					maxValue = value;
					this.SetRange();
                }
            }
		}

		public const short minNoOfTicks = 5;
		public const short maxNoOfTicks = 6;

		protected double minValue = double.MinValue;
		protected double realMinValue = double.MinValue;
		protected double maxValue = double.MaxValue;
		protected double realMaxValue = double.MaxValue;
		protected double tickMarkSpacing = double.MinValue;
		/// <summary>
		/// Both tick arrays are fixed at maxNoOfTicks entries.
		/// </summary>
		protected double[] tickmarkValue = new double[maxNoOfTicks];
		protected double[] realTickMarkValue = new double[maxNoOfTicks];
		protected double[] temptickmarkValue;
		protected short[] logticksPixel;
		protected string basicEnvCppFFTAxis;
		protected short noOfTickmarks;

		protected bool isFFTXaxisLog;
		
	}
}
