using System;
using System.Collections;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Summary description for BasicEnvCppXAxis.
	/// </summary>
	public class CppXAxisTime : CppControl
	{
		private DateTime minValue;
		private DateTime middleValue;
		private DateTime maxValue;
		private DateTime startValue;
		private DateTime endValue;
		private const int pointSize = 2;
		private string timeFormatString;
		private string decimalSeparator = ".";
		private int leftMargin = 7;
		private int rightMargin = 7;
		private int noPoints;
		private long ticksBetweenValues;
		private long msTimeInterval;

		public CppXAxisTime(Form parent) : base(parent)
		{
			if(CppExternal.CppCreateControl(hWndParent, "BasicEnvCppXAxis", out cppControl)==0)
				throw new InvalidOperationException("Could not create C++ X-axis control");
			InitializeInput();
		}
		public CppXAxisTime(CppControl parent) :base(parent)
		{
			if(CppExternal.CppCreateControl(hWndParent, "BasicEnvCppXAxis", out cppControl)==0)
				throw new InvalidOperationException("Could not create C++ X-axis control");
			InitializeInput();
		}

		/// <summary>
		/// Sets the start and end value of the XAxis.
		/// This sets true range values, middleValue is set to the exact middle.
		/// </summary>
		public void SetXAxis(DateTime startTime, DateTime endTime)
		{
			startValue = startTime;
			endValue = endTime;

			SetXAxis();
		}

		private void SetXAxis()
		{
			int pointSpace = 3;
			// The midpoint is computed in ticks so that no fractional milliseconds are lost.
			middleValue = new DateTime(((endValue.Ticks-startValue.Ticks)/2) + startValue.Ticks);

			string axisText;
			// The middle label is shown only when the format lacks a "t" or an "f"; otherwise the
			// middle slot stays blank.
			if (timeFormatString == null || timeFormatString.IndexOf("t")==-1 ||
				timeFormatString.IndexOf("f")==-1)
				axisText = formatTime(startValue) + "/" + formatTime(middleValue) + "/" + formatTime(endValue);
			else
				axisText = formatTime(startValue) + "/ /" + formatTime(endValue);

			if (CppExternal.CppSetXAxis(cppControl, axisText, pointSpace, pointSize, leftMargin, rightMargin) == 0)
				throw new InvalidOperationException("Could not set C++ CppXAxisTime control");
		}

		private void SetOpenEndedXAxis(int endMarkPosition, DateTime endValue)
		{
			int pointSpace = 3;
			int pointSize2 =2;
			string axisText;

			axisText = formatTime(startValue) + "/" + formatTime(endValue);
			
			if (CppExternal.CppSetEndMarkPos(cppControl, endMarkPosition) == 0)
				throw new InvalidOperationException("Could not set C++ CppXAxisTime control: EndValPosition");
		
			if (CppExternal.CppSetXAxis(cppControl, axisText, pointSpace, pointSize2, leftMargin, rightMargin) == 0)
				throw new InvalidOperationException("Could not set C++ CppXAxisTime control");
		}

		public void SetRange(DateTime startTime, long msBetweenValues)
		{
			// One DateTime tick is 100 ns, so a millisecond is 10000 ticks.
			ticksBetweenValues = msBetweenValues*10000;

			startValue = startTime;
			// Each sample takes pointSize pixels, so a 200 pixel wide axis with 7 pixel margins
			// holds (200-14)/2 = 93 points.
			noPoints = (Width-leftMargin-rightMargin)/pointSize;
			// The first point sits at startTime, so n points span only n-1 intervals.
			msTimeInterval = (noPoints-1) * msBetweenValues;
			endValue = startTime.AddMilliseconds(msTimeInterval);

			SetXAxis();
		}

		public void SetRangeNicefied(DateTime startTime, long msBetweenValues)
		{
			long msPartInterval;

			DateTime endPartValue = DateTime.MinValue;
			ticksBetweenValues = msBetweenValues*10000;

			startValue = startTime;
			noPoints = (Width-leftMargin-rightMargin)/pointSize;
			// Unlike SetRange, the span here counts all noPoints intervals.
			msTimeInterval = noPoints * msBetweenValues;

			msPartInterval = msTimeInterval;
			int msStepValue = 0;  //step size adjusted to time in milliseconds

			// The label step is picked from the total span; spans under 100 ms leave it at 0, and
			// then no axis text is set at all.
			if (msTimeInterval > 2000)
				msStepValue = 2000;
			else if (msTimeInterval > 1000)
				msStepValue = 1000;
			else if (msTimeInterval >= 500)
				msStepValue = 500;
			else if (msTimeInterval > 200)
				msStepValue = 200;
			else if (msTimeInterval >= 100)
				msStepValue = 100;

			endValue = startTime.AddMilliseconds(msTimeInterval);

			if (msStepValue > 0)
			{
				// When the span is not a whole number of steps, the last labelled mark is placed
				// at the last full step, given as a percentage of the axis width.
				if ((msTimeInterval % msStepValue) > 0)
				{
					msPartInterval -= msTimeInterval % msStepValue;
					endPartValue = startTime.AddMilliseconds(msPartInterval);
					// For example, a 4650 ms span with a 2000 ms step gives a part interval of
					// 4000 ms and a mark at (4000*100)/4650 = 86 percent.
					int endMarkPosition = (int)((msPartInterval*100d)/msTimeInterval);
					SetOpenEndedXAxis(endMarkPosition, endPartValue);
				}
				else
				{
					// A zero end mark clears any earlier open-ended mark before the full axis text
					// is set again.
					SetOpenEndedXAxis(0,DateTime.MinValue);
					SetXAxis();
				}
			}
		}


		public int Period
		{
			set
			{
				// The range is recomputed only when the period really changes, since SetRange
				// resets the end value and the axis text.
				if (ticksBetweenValues != value*10000L)
					SetRange(startValue,value);
			}
		}

		public void ValuesToPositions(ArrayList values, int[] positions, int length)
		{
			for (int i=0;i<length;i++)
				positions[i] = ValueToPosition((DateTime)values[i]);
		}


		public void ValuesToPositions(ArrayList values, int[] positions)
		{
			int length = values.Count;
			for (int i=0;i<length;i++)
				positions[i] = ValueToPosition((DateTime)values[i]);
		}

		public void ValuesToPositions(DateTime[] values, int[] positions, int length)
		{
			for (int i=0;i<length;i++)
				positions[i] = ValueToPosition(values[i]);
		}


		public void ValuesToPositions(DateTime[] values, int[] positions)
		{
			int length = values.Length;
			for (int i=0;i<length;i++)
				positions[i] = ValueToPosition(values[i]);
		}


		/// <summary>
		/// Gets the position corresponding to the specified time value
		/// </summary>
		/// <param name="valueIn">a time value</param>
		/// <returns>the position corresponding to the specified time value</returns>
		public int ValueToPosition(DateTime valueIn)
		{
			long period = valueIn.Ticks-startValue.Ticks;

			// Times before the start are clamped to position 0; the tick overload returns -1
			// instead.
			if (period < 0) period = 0;		// time is earlier than time range start

			// This divides by ticksBetweenValues, so SetRange or SetRangeNicefied must run first
			// or a divide by zero follows.
			int index = (int)(period/ticksBetweenValues);

			return (index * pointSize);
		}


		/// <summary>
		/// Get position for a time
		/// </summary>
		/// <param name="valueIn">a value between timeStart and timeEnd that should be converted to a position</param>
		/// <param name="StartTime">time when the conversion starts</param>
		/// <param name="EndTime">time when the conversion ends</param>
		/// <returns>position for the timeValue</returns>
		public int ValueToPosition(DateTime valueIn, DateTime StartTime, DateTime EndTime)
		{
			long period = valueIn.Ticks-StartTime.Ticks;
			if (period<0) period = 0;		// time is earlier than time range start

			// This maps the range onto 0..200, with 2 positions per percent; a zero-length range
			// divides by zero.
			double perCent = (period*100d)/(EndTime.Ticks-StartTime.Ticks);
			return (int)(perCent*2);
		}


		/// <summary>
		/// Gets the Position corresponding to the specified time value
		/// </summary>
		/// <param name="ticksIn">a time value in ticks</param>
		/// <returns>the position corresponding to the specified time value</returns>
		public int ValueToPosition(long ticksIn)
		{
			long period = ticksIn-startValue.Ticks;

			if (period < 0)  return -1;

			int index = (int)(period/ticksBetweenValues);

			return (index * pointSize);
		}

		/// <summary>
		/// Gets the time corresponding to the specified position
		/// </summary>
		/// <param name="valueIn">a position value</param>
		/// <returns>the time corresponding to the specified position value</returns>
		public DateTime PositionToValue(int valueIn)
		{
			// This is the inverse of ValueToPosition; positions between points fall onto
			// fractional ticks rather than snapping to a point.
			return new DateTime((valueIn * ticksBetweenValues/pointSize) + startValue.Ticks);
		}

		public DateTime MinValue {
			get{return minValue;}
			set{minValue = value;}
		}
		public DateTime MaxValue {
			get{return maxValue;}
			set{maxValue = value;}
		}
		public DateTime StartValue {
			get{return startValue;}
		}
		public DateTime EndValue {
			get{return endValue;}
		}
		/// <summary>
		/// Sets the format to be used for the axis texts
		/// </summary>
		public string TimeFormatString {
			set{
				timeFormatString = value;
				// Setting the format redraws the axis texts at once with the current start and end
				// values.
				SetXAxis();
			}
			get{return timeFormatString;}
		}
		public string DecimalSeparator
		{
			set{decimalSeparator = value;}
		}

		private string formatTime(DateTime time)
		{
			string r="";
			switch (timeFormatString)
			{
				// "SecAndMs" pads the milliseconds to three digits, so 5 s and 50 ms shows as "5.050".
				case "SecAndMs":
				{
					r = time.Second.ToString() + decimalSeparator + time.Millisecond.ToString("000");
					break;
				}
				default:
				{
					r = time.ToString(timeFormatString, Thread.CurrentThread.CurrentCulture);
					break;
				}
			}
			return r;
		}
	}
}
