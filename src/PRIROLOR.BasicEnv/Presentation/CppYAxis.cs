/*
 * Wraps a native Y-axis control and keeps the value limits it shows in two modes. With unit "dB"
 * the axis spans yMinValue..yMaxValue, bounded by the minValue..maxValue window that FullScale
 * derives; with unit "s" it spans 0..yMaxValueRT. Every limit change ends in SetRange, which
 * pushes the pair to the native control, and GetMinMax picks the pair for the current unit so
 * value-to-pixel conversions match what is drawn. yAxisOperations and yAxisOperationsRT turn named
 * actions such as "ZoomIn" or "AutoScale" into new limits taken from the fixed yRanges and
 * yRangesRT tables, and the active-state events switch a border on and off.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Summary desc for CppYAxis.
	/// </summary>
	public class CppYAxis : CppControl
	{
		/// <summary>
		/// Allowed span widths (yMaxValue - yMinValue) for the dB axis, in ascending order;
		/// searches stop at the first entry not below a span, capped at the last entry.
		/// </summary>
		private short[] yRanges = {500,1000,2000,4000,6000,8000,10000,12000,14000,16000};
		/// <summary>
		/// Allowed top values for the "s" axis, whose bottom is always 0; ascending and searched
		/// the same way as yRanges.
		/// </summary>
		private short[] yRangesRT = {50,100,200,500,1000,2000,5000,10000};//0.05s,0.1s,0.2s,0.5s,1.0s,2.0s ,5.0s, 10.0s,
		/// <summary>
		/// Width of the bound window set by FullScale: minValue is always set to maxValue minus
		/// this.
		/// </summary>
		private const short fullRange = 16000;
		/// <summary>
		/// Current dB limits; they start at the full short range and are replaced by the bounds
		/// once FullScale is set.
		/// </summary>
		private short yMaxValue = 32767;
		private short yMinValue = -32768;
		private short maxValue = 32767;	// max value that yMaxValue can get
		private short minValue = -32768;  // min value that yMinValue can get
		/// <summary>
		/// Top of the "s" axis; 2000 is one of the yRangesRT entries, so RT zooming starts from an
		/// exact table step.
		/// </summary>
		private short yMaxValueRT = 2000;
		private short fullScale;
		/// <summary>
		/// Selects which limit pair is in effect; only "dB" and "s" make UnitString change the
		/// native range.
		/// </summary>
		private string unitString = "dB";
		#region CppYAxis creation/destruction
		public CppYAxis(Form parent) : base(parent)
		{
			if(CppExternal.CppCreateControl(hWndParent,"BasicEnvCppYAxis",out cppControl)==0)
				throw new InvalidOperationException("Could not create C++ Y-axis control");
			InitializeInput();
			// Both handlers are attached here and detached again in Dispose.
			GotActive += new EventHandler(CppYAxis_GotActive);
			LostActive += new EventHandler(CppYAxis_LostActive);
		}

		#region Disposable
		private bool disposed;

		/// <summary>
		/// The disposed flag makes a second call do nothing; handlers are removed only on the
		/// managed path, and removing them with fresh delegate instances works because delegates
		/// compare equal by target and method.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposed)
				return;
			lock (this) {
				if (disposing) {  // dispose managed resources
					GotActive -= new EventHandler(CppYAxis_GotActive);
					LostActive -= new EventHandler(CppYAxis_LostActive);
				}
				disposed = true;
				base.Dispose(disposing);
			}
		}
		#endregion

		public CppYAxis(CppControl parent) :base(parent)
		{
			if(CppExternal.CppCreateControl(hWndParent,"BasicEnvCppYAxis",out cppControl)==0)
				throw new InvalidOperationException("Could not create C++ Y-axis control");
			InitializeInput();
			GotActive += new EventHandler(CppYAxis_GotActive);
			LostActive += new EventHandler(CppYAxis_LostActive);
		}
		#endregion // CppYAxis creation/destruction

		public short FullScale
		{
			get {return fullScale;}
			// Rounds fullScale up to the next multiple of 1000 for maxValue and puts minValue
			// fullRange below it, so 12345 gives 13000 and -3000 while 12000 stays 12000 with
			// -4000. The current limits are reset to these bounds whenever they differ, but the
			// native axis is only updated while the unit is "dB".
			set
			{
				fullScale = value;

				// calculate maxValue and minValue from fullRange
				short diff = (short)(fullScale % 1000);
				if (diff == 0)
					maxValue = fullScale;
				else
					maxValue = (short)(fullScale + (1000 - diff));
				minValue = (short)(maxValue - fullRange);

				// set yMaxValue to fullscale and yMinValue to 0
				if (yMaxValue != maxValue || yMinValue != minValue)
				{
					yMinValue = minValue;
					yMaxValue = maxValue;
					if (unitString == "dB")
						SetRange(yMinValue, yMaxValue);
				}
			}
		}
		public string Separator
		{
			set
			{
				// Passed straight to the native control and not stored on the managed side; a zero
				// return throws.
				if(CppExternal.CppSetDecimalSeparator(cppControl,value)==0)
					throw new InvalidOperationException("Could not set separator of C++ CppYAxis control");
			}
		}
		public string UnitString
		{
			set
			{
				// Acts only on a real change; the new range is pushed before unitString is
				// updated, and any other unit string is stored without touching the native range.
				if (unitString != value) {
					if (value == "dB")
						SetRange(yMinValue, yMaxValue);
					else
					{
						if (value == "s")
							SetRange(0, yMaxValueRT);
					}
					unitString = value;
				}
			}
		}
		/// <summary>
		/// Gives the pair the native axis spans for the current unit, so conversions use
		/// 0..yMaxValueRT in "s" mode instead of the stored dB limits.
		/// </summary>
		private void GetMinMax(out short min, out short max)
		{
			min = yMinValue;
			max = yMaxValue;
			if (unitString == "s") 
			{
				min = 0;
				max = yMaxValueRT;
			}
		}
		public short YMaxValue
		{
			get{return yMaxValue;}
			// Values above maxValue are ignored without error; only that bound is checked, and the
			// native range is refreshed only in "dB" mode.
			set{
				if (value <= maxValue)
				{
					yMaxValue = value;
					if (unitString == "dB")
						SetRange(yMinValue,yMaxValue);
				}
			}
		}
		public short YMinValue
		{
			get{return yMinValue;}
			set
			{
				// Values below minValue are ignored; as with YMaxValue the native range is
				// refreshed only in "dB" mode.
				if (value >= minValue)
				{
					yMinValue = value;
					if (unitString == "dB")
						SetRange(yMinValue,yMaxValue);
				}
			}
		}
		public short YMaxValueRT
		{
			get{return yMaxValueRT;}
			// Stores only; the native axis shows the new top at the next SetRange, such as from
			// yAxisOperationsRT or switching UnitString to "s".
			set{yMaxValueRT = value;}
		}

		#region Regression line
		/// <summary>
		/// Flipped by the regression actions of yAxisOperations; readable but not settable from
		/// outside.
		/// </summary>
		private bool regressionLineOn =false;

		public bool RegressionLineOn
		{
			get {return regressionLineOn;}
		}
		#endregion Regression line
		#region yAxis operations
		#region RT yAxis operations
		/// <summary>
		/// Find the maximum data value within the largest RT range.
		/// </summary>
		private short GetMaxDataValueRT(int graphs,ArrayList myValues,int points)
		{
			// When graphs is above 1, myValues holds one short[] per graph; otherwise it holds the
			// boxed short samples themselves. Samples above the largest RT step are skipped, and
			// if no sample is positive the largest step is returned, so AutoZoom falls back to the
			// widest range.
			short yMax = 0;
			for (int g = 0;g<graphs;g++)
			{
				for (int p = 0;p<points;p++)
				{
					short val;
					if (graphs>1)
						val = ((short[])myValues[g])[p];
					else
						val = (short)myValues[p];
					if (val>yMax && val<=yRangesRT[yRangesRT.Length-1])
						yMax = val;
				}
			}
			if (yMax == 0) yMax = (short) yRangesRT[yRangesRT.Length-1];
			return yMax;
		}
		#endregion
		/// <summary>
		/// Largest sample strictly between minValue and maxValue, with the same myValues layout as
		/// GetMaxDataValueRT. A result of maxValue means nothing qualified, which yAxisOperations
		/// checks together with GetMinDataValue returning minValue to leave the axis untouched.
		/// </summary>
		private short GetMaxDataValue(int graphs,ArrayList myValues,int points)
		{
			short yMax = minValue;
			for (int g = 0;g<graphs;g++)
			{
				for (int p = 0;p<points;p++)
				{
					short val;
					if (graphs>1)
						val = ((short[])myValues[g])[p];
					else
						val = (short)myValues[p];
					if (val>yMax && val<maxValue)
						yMax = val;
				}
			}
			if (yMax == minValue) yMax = maxValue;
			return yMax;
		}
		/// <summary>
		/// Mirror of GetMaxDataValue: -32768 and minValue itself are excluded, and minValue comes
		/// back when no sample qualifies.
		/// </summary>
		private short GetMinDataValue(int graphs,ArrayList myValues,int points)
		{
			short yMin = maxValue;
			for (int g = 0;g<graphs;g++)
			{
				for (int p = 0;p<points;p++)
				{
					short val;
					if (graphs>1)
						val = ((short[])myValues[g])[p];
					else
						val = (short)myValues[p];
					if (val<yMin && val>minValue && val != -32768)
						yMin = val;
				}
			}
			if (yMin == maxValue) yMin = minValue;
			return yMin;
		}
		/// <summary>
		/// Rounds max up to the next multiple of 500, or of 100 when range is 1000 or less; 1234
		/// becomes 1500 with range 2000 and 1300 with range 1000, and an exact multiple is left as
		/// it is.
		/// </summary>
		private void Nicify(ref short max, short range)
		{
			short step = 500;

			if (range <= 1000) // valid range smaller then initial i.e 500
				step = 100;

			if (max % step != 0)
				max = (short)(max + (step - (max % step)));
			return;
		}
		/// <summary>
		/// Each action only picks newMaxVal and range; the shared tail then builds the limits from
		/// them, stores them and pushes them, so unrecognised actions just re-send the current
		/// limits. range starts as the current span and index as the first yRanges entry not below
		/// it.
		/// </summary>
		public void yAxisOperations(string action,ArrayList myValues,int graphs, int points)
		{
			short newMinVal = yMinValue;
			short newMaxVal = yMaxValue;
			short range = (short)(yMaxValue-yMinValue);
			int index = 0;
			int rangesLength = this.yRanges.Length;
			for (;index < rangesLength-1 && yRanges[index] < range;index++);
			if (action == "AutoScale")
			{
				// Keeps the current span and moves the top to 100 above the highest sample,
				// rounded up by Nicify; the bottom follows from the span in the tail.
				short deltaVal = 100;
				newMaxVal = GetMaxDataValue(graphs,myValues,points);
				if (newMaxVal == maxValue && GetMinDataValue(graphs,myValues,points) == minValue)
					return;
				newMaxVal = (short)(newMaxVal + deltaVal);

				Nicify(ref newMaxVal,range);
			}
			else if (action == "AutoZoom")
			{
				// Pads the data by 200 on each side, takes the smallest table span covering it and
				// rounds the top up; if the padded bottom then falls outside the span, the next
				// larger span is used. With bounds -4000..12000, data 1500..3000 pads to
				// 1300..3200, span 2000, top 3500, and since 1300 is below 1500 the span becomes
				// 4000, giving -500..3500. The padded bottom itself is replaced in the tail.
				short deltaVal = 200;
				// calculate new max and min based on data
				newMaxVal = GetMaxDataValue(graphs,myValues,points);
				newMinVal = GetMinDataValue(graphs,myValues,points);
				if (newMaxVal == maxValue && newMinVal == minValue)
					return;
				newMaxVal = (short)(newMaxVal + deltaVal);
				newMinVal = (short)(newMinVal - deltaVal);
				int rangeValue = 0;
				int len = yRanges.Length;
				for (;rangeValue<(len - 1) && yRanges[rangeValue] < (newMaxVal - newMinVal); rangeValue++);
				range = yRanges[rangeValue];

				Nicify(ref newMaxVal,range);
				if (newMinVal < (newMaxVal - range) && rangeValue < len - 1)
					range = yRanges[++rangeValue];
			}
			else if (action == "ZoomIn")
			{
				// find max and min values with current range (e.g. set with ZoomOut)
				short mean = (short)(range/2 + yMinValue);
				// find next smaller range
				if (index>0)
					range =  yRanges[index-1];//have we in bounds
				// Re-centres the next smaller span on the old middle: 0..4000 has index 3 and mean
				// 2000, so span 2000 gives top 3000 and bottom 1000. At index 0 the current span
				// is kept.
				newMaxVal = (short)(mean + (range/2));
				Nicify(ref newMaxVal,range);
			}
			else if (action == "ZoomOut")
			{
				// Takes the next larger span around the old middle: a span that is not a table
				// entry steps index back so the entry just above it is used (3000 becomes 4000),
				// an exact entry moves one step up (4000 becomes 6000), and at or beyond the last
				// entry the span is kept.
				int mean = range/2 + yMinValue;
				if (index>0 && yRanges[index] > range)
					index--;
				if ((index+1) < rangesLength)
					range = yRanges[index+1];
				newMaxVal = (short)(mean + (range/2));
				Nicify(ref newMaxVal,range);
			}
			else if (action == "ScaleUp")
			{
				// Shifts the window up by one native tick spacing, stopping at maxValue; the span
				// is unchanged.
				if (yMaxValue + TickSpacing <= maxValue)
					newMaxVal = (short)(yMaxValue + TickSpacing);
				else
					newMaxVal = maxValue;
			}
			else if (action == "ScaleDown")
			{
				// Shifts the window down by one tick; if the bottom would pass minValue, the
				// window is placed at its lowest position with its bottom at minValue.
				if (yMinValue - TickSpacing >= minValue)
					newMaxVal = (short)(yMaxValue - TickSpacing);
				else
					newMaxVal = (short)(minValue + range);
			}
			else if (action == "RegressionLineOn" || action == "RegressionLineOff")
			{
				// Take actual value of "regressionLineOn" and set it to the opposite value
				if (regressionLineOn)
				{
					// Either action name flips the flag, so "RegressionLineOff" can also turn it
					// on; the limits are then re-sent unchanged by the tail.
					regressionLineOn = false;
				}
				else
				{
					regressionLineOn = true;
				}
			}
			// Caps the top at maxValue, derives the bottom as top minus range, and if that passes
			// minValue pins the bottom and lifts the top. With bounds -3000..13000 and range 4000,
			// a top of 14000 gives 9000..13000 and a top of 0 gives -3000..1000.
			newMaxVal = newMaxVal>maxValue?maxValue:newMaxVal;
			newMinVal = (short)(newMaxVal-range);
			if (newMinVal<minValue)
			{
				newMinVal = minValue;
				newMaxVal = (short)(newMinVal+range);
			}
			yMaxValue = newMaxVal;
			yMinValue = newMinVal;
			SetRange(yMinValue, yMaxValue);
		}
		/// <summary>
		/// Only the top of the "s" axis changes; the bottom is always 0, and the result is pushed
		/// whatever the current unit. AutoZoom takes the largest sample plus 10 and the smallest
		/// step covering it (430 becomes 440, then 500). ZoomIn and ZoomOut find the first step not
		/// below the current top and move one step down or up, clamped to the table ends, so 2000
		/// gives 1000 or 5000. Other actions keep the current top.
		/// </summary>
		public void yAxisOperationsRT(string action,ArrayList myValues,int graphs, int points)
		{
			short newMaxValRT = this.yMaxValueRT;
			short newMaxVal = this.yMaxValueRT;

			if (action == "AutoZoom")
			{
				short deltaVal = 10;
				newMaxValRT = GetMaxDataValueRT(graphs,myValues,points);
				newMaxValRT = (short)(newMaxValRT + deltaVal);
				int rangeValue = 0;
				for (;rangeValue<yRangesRT.Length-1 && yRangesRT[rangeValue] < newMaxValRT;rangeValue++);
				newMaxVal = yRangesRT[rangeValue];
			}
			else if (action == "ZoomIn")
			{
				int rangeValue=0;
				for (;rangeValue<yRangesRT.Length-1 && yRangesRT[rangeValue] < newMaxValRT;rangeValue++);
				// When the current top is not a step, the located entry is the one above it, so
				// stepping down lands on the step below the top: 700 locates 1000 and gives 500.
				rangeValue--;
				rangeValue = Math.Max(rangeValue,0);
				newMaxVal = yRangesRT[rangeValue];
			}
			else if (action == "ZoomOut")
			{
				int rangeValue=0;
				for (;rangeValue<yRangesRT.Length-1 && yRangesRT[rangeValue] < newMaxValRT;rangeValue++);
				rangeValue++;
				rangeValue = Math.Min(rangeValue,yRangesRT.Length-1);
				newMaxVal = yRangesRT[rangeValue];
			}
			else if (action == "AutoScale" || action == "ScaleUp" || action == "ScaleDown" )
			{
				newMaxVal = newMaxValRT;
			}
			yMaxValueRT = newMaxVal;
			SetRange(0,this.yMaxValueRT);
		}
		/// <summary>
		/// The only path to the native range; a zero return becomes InvalidOperationException, so
		/// every limit-changing member can throw.
		/// </summary>
		private void SetRange(short min, short max)
		{
			if(CppExternal.CppSetRange(cppControl,min,max)==0)
				throw new InvalidOperationException("Could not set range of C++ CppYAxis control");
		}
		#endregion // yAxis operations
		#region value/position translations
		/// <summary>
		/// Maps values to pixel rows in the plot height mh (Height minus twice Margin): the current
		/// minimum maps to mh at the bottom and the maximum to 0 at the top, and values outside are
		/// not clamped. With Height 220, Margin 10 and range 0..2000, the value 500 gives 200 -
		/// 0.25*200 = 150. ArrayList entries must be boxed shorts, and only the first length
		/// entries are converted.
		/// </summary>
		public void ValuesToPositions(ArrayList values, int[] positions, int length)
		{
			int mh = Height-2*Margin;
			short minVal, maxVal;
			GetMinMax(out minVal, out maxVal);
			for(int i=0; i<length; i++)
				positions[i] = (int)(mh-(((short)values[i]-minVal)/(float)((maxVal-minVal))*mh));
		}


		/// <summary>
		/// Same mapping over all values.Count entries; Margin is read from the native control once
		/// per call, not once per value.
		/// </summary>
		public void ValuesToPositions(ArrayList values, int[] positions)
		{
			int mh = Height-2*Margin;
			int length = values.Count;
			short minVal, maxVal;
			GetMinMax(out minVal, out maxVal);
			for(int i=0; i<length; i++)
				positions[i] = (int)(mh-(((short)values[i]-minVal)/(float)((maxVal-minVal))*mh));
		}
		/// <summary>
		/// Same mapping for a short array, converting the first length entries.
		/// </summary>
		public void ValuesToPositions(short[] values, int[] positions, int length)
		{
			int mh = Height-2*Margin;
			short minVal, maxVal;
			GetMinMax(out minVal, out maxVal);
			for(int i=0; i<length; i++)
				positions[i] = (int)(mh-(((short)values[i]-minVal)/(float)((maxVal-minVal))*mh));
		}
		public void ValuesToPositions(short[] values, int[] positions)
		{
			int mh = Height-2*Margin;
			int length = values.Length;
			short minVal, maxVal;
			GetMinMax(out minVal, out maxVal);
			for(int i=0; i<length; i++)
				positions[i] = (int)(mh-(((short)values[i]-minVal)/(float)((maxVal-minVal))*mh));
		}
		/// <summary>
		/// Single-value form of the same mapping; it reads Margin and the unit limits on every
		/// call.
		/// </summary>
		public int ValueToPosition(short valueIn)
		{
			int mh = Height-2*Margin;
			short minVal, maxVal;
			GetMinMax(out minVal, out maxVal);
			return (int)(mh-((valueIn-minVal)/(float)((maxVal-minVal))*mh));
		}
		#endregion // value/position translations
		#region private props

		/// <summary>
		/// Queried from the native control on each read, and throws when the native call reports
		/// failure.
		/// </summary>
		public int Margin
		{
			get
			{
				int margin;
				if(CppExternal.CppGetYAxisMargin(cppControl, out margin)==0)
					throw new InvalidOperationException("Could not get margin of C++ CppYAxis control");
				return margin;
			}
		}

		/// <summary>
		/// Native tick spacing, also read on each access, so ScaleUp queries it twice.
		/// </summary>
		private short TickSpacing
		{
			get
			{
				short tickSpacing;
				if(CppExternal.CppGetYAxisTickSpacing(cppControl, out tickSpacing)==0)
					throw new InvalidOperationException("Could not get tick spacing of C++ CppYAxis control");
				return tickSpacing;
			}

		}
		#endregion // private props

		#region Eventhandlers
		private void CppYAxis_GotActive(object sender,EventArgs e)
		{
			// Masking with 0xffffff keeps the red, green and blue bytes of the ARGB value and
			// drops alpha before the colour goes to the native call, where it is given for both
			// colour arguments.
			if(CppExternal.CppSetBorder(cppControl,(int)BorderStyle.BorderAll,ActiveElementWidth,ActiveElementColor.ToArgb()&0xffffff,ActiveElementColor.ToArgb()&0xffffff)==0)
				throw new InvalidOperationException("Could not set border of C++ CppYAxis control");
		}
		private void CppYAxis_LostActive(object sender,EventArgs e)
		{
			// Removes the border with width 0 when the control stops being active.
			if(CppExternal.CppSetBorder(cppControl,(int)BorderStyle.BorderNone,0,ActiveElementColor.ToArgb()&0xffffff,ActiveElementColor.ToArgb()&0xffffff)==0)
				throw new InvalidOperationException("Could not set border of C++ CppYAxis control");
		}
		#endregion
	}
}
