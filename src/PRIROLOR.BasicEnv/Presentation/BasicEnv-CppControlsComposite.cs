/*
 * Two composite controls built from Cpp child controls. CppRTDecayView keeps up to two curves of
 * timestamped short samples (curve 0 and curve 1) and thins each to at most 100 points, sharing
 * one step when both are present. It maps the thinned points to pixels through a time X axis and a
 * Y axis and hands them to a profile child. SetValues, the regression and axis setters and
 * resuming all end in CalculateAndDrawProfile, which does nothing while suspended. Focus moves
 * between the profile and the Y axis in response to keys and activation events. CppScrollBar
 * places a handle between two buttons in proportion to Value and turns button clicks into clicks
 * at its top or bottom edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Raw arrays, thinned arrays and thinning steps are shared state; SetValues, the redraw and
	/// the regression and period setters take lock(this) while touching them.
	/// </summary>
	public class CppRTDecayView : CppCompositeControl {

		public delegate string TimeFormatterDelegate(DateTime theTime);

		public event EventHandler ParameterClick;
		/// <summary>
		/// A public delegate field rather than an event; OnYaxisClick invokes it with the Y axis as
		/// sender and null arguments.
		/// </summary>
		public EventHandler YaxisClick;
		public TimeFormatterDelegate TimeFormatter;

		private const int markerHeight = 0;
		private CppCompositeControl backPanel;
		private CppRTProfile myRTProfile;
		private CppYAxis myYAxis;
		private CppXAxisTime myXAxis;
		/// <summary>
		/// Logging period in milliseconds; it sets periodTicks and the width of the
		/// StartTime/EndTime window.
		/// </summary>
		private int msBetweenValues = 5;
		/// <summary>
		/// Kept equal to msBetweenValues in ticks by the constructor and LoggingPeriod;
		/// roundToPeriod divides by it.
		/// </summary>
		private long periodTicks;
		private string decimalSeparator = ".";

		private ArrayList tickMarks;
		private ArrayList tickedLines;
		private ArrayList parameters;
		private string parameterGroup;

		private ArrayList myOverloads;
		private string unitString;

		/// <summary>
		/// Raw samples per curve, replaced as a whole by SetValues and emptied by ResetGraph.
		/// </summary>
		private DateTime[] myXValuesG0 = new DateTime[0];
		private short[] myYValuesG0 = new Int16[0];
		private DateTime[] myXValuesG1 = new DateTime[0];
		private short[] myYValuesG1 = new Int16[0];

		private bool mouseDown;
		private int mouseDownX;
		private int mouseDownY;
		private bool firstDraw = true;
		private int limit = 5;
		private DateTime xLastValue = new DateTime(0);

		/// <summary>
		/// reSampleVal is the step applied in the last redraw; reSampleVal0 and reSampleVal1 are
		/// the steps each curve's own length calls for.
		/// </summary>
		private int reSampleVal;
		private int reSampleVal0;
		private int reSampleVal1;

		/// <summary>
		/// Thinned copies that ScaleData draws and that yAxisOperations reads.
		/// </summary>
		private DateTime[] myXValuesG0Res = new DateTime[0];
		private short[] myYValuesG0Res = new Int16[0];
		private DateTime[] myXValuesG1Res = new DateTime[0];
		private short[] myYValuesG1Res = new Int16[0];
		private int[] mIndex;
		/// <summary>
		/// Count of thinned points passed to the last ScaleData call; Points exposes it and
		/// posToCursorIndex returns -1 while it is zero.
		/// </summary>
		private int length;
		private string rTCorrelation = "";
		/// <summary>
		/// Regression endpoints: X values are raw sample indices and are divided by the step before
		/// use; Y values are data values.
		/// </summary>
		private short rTXStart;
		private short rTXStop;
		private short rTYStart;
		private short rTYStop;
        private string rTCurvature = "";
        
        /// <summary>
        /// Upper bound on thinned points per curve.
        /// </summary>
        private int numOfDisplayPoints = 100;
        /// <summary>
        /// Curve last passed to SetValues; setters that redraw with no curve argument recompute
        /// this curve.
        /// </summary>
        private int graphNoVal;
		private int samplingInterval;
		/// <summary>
		/// These flags let one curve adopt the other's thinning step so both share a time scale.
		/// </summary>
		private bool dataSet0Available;
		private bool dataSet1Available;

		private bool suspended;

		private DateTime mouseDownTime = DateTime.MinValue;

		private int startIndex;
		private int stopIndex;
		private bool keyIsDown;

		private bool profileEnabled = true;
		/// <summary>
		/// Pixel-indexed tables read by posToCursorIndex, which clamps its index to 0..199.
		/// </summary>
		private int[] xPosLookup = new int[200];
		private int[] indexLookup = new int[200];

		private DateTime markTime = DateTime.MinValue;
		private bool disposed;
		private int noOfDecimals = 1;
        private int maxpoints = 24;

		/// <summary>
		/// Lays out a 240x160 control: the back panel starts at y 38, the Y axis is 33 wide, and
		/// the profile sits to its right. The X axis sits directly below the profile. The Y axis is
		/// created first because the profile's height and top come from its Margin; with a Margin
		/// of 2 the profile is 122 - 16 - 4 = 102 high.
		/// </summary>
		public CppRTDecayView(CppControl parent) : base(parent) {
			Size = new Size(240, 160);
			parameters = new ArrayList();
			tickMarks = new ArrayList();
			tickedLines = new ArrayList();
			myOverloads = new ArrayList();

			backPanel = new CppCompositeControl(this);
			backPanel.Bounds = new Rectangle(0, 38, 240, 122);
			this.CppControls.Add(backPanel);
			backPanel.ActivePossible = true;
			backPanel.GotActive += new EventHandler(gotActive);
			backPanel.LostActive += new EventHandler(lostActive);
			backPanel.KeyDown += new KeyEventHandler(keyDown);
			backPanel.KeyUp +=new KeyEventHandler(keyUp);

			myYAxis = new CppYAxis(backPanel);
			backPanel.CppControls.Add(myYAxis);
			myYAxis.Font = this.Font;
			int specYHeight = backPanel.Height - 16 - 2 * myYAxis.Margin;
			myYAxis.Bounds = new Rectangle(0, 0, 33, specYHeight + myYAxis.Margin * 2);
			myYAxis.Click += new EventHandler(myYAxis_Click);

			myRTProfile = new CppRTProfile(backPanel);
			backPanel.CppControls.Add(myRTProfile);
			myRTProfile.Location = new Point(33, myYAxis.Margin);
			myRTProfile.Location = new Point(33, myYAxis.Margin);
			myRTProfile.Size = new Size(207, specYHeight);

			myXAxis = new CppXAxisTime(backPanel);
			backPanel.CppControls.Add(myXAxis);
			myXAxis.Font = this.Font;

			myXAxis.Bounds = new Rectangle(26, myRTProfile.Location.Y + myRTProfile.Height, 214, 20);
			myXAxis.SetRangeNicefied(DateTime.MinValue, msBetweenValues);
			myXAxis.MinValue = DateTime.MinValue;
			myXAxis.TimeFormatString = "SecAndMs";
			this.FullScale = 14000;
			unitString = "s";

			// With the default 5 ms this is 50000 ticks.
			periodTicks = msBetweenValues * TimeSpan.TicksPerMillisecond;
		}

		/// <summary>
		/// Setting spreads the color to the back panel and all three children; getting reads only
		/// the base value.
		/// </summary>
		public override Color BackColor {
			set {
				base.BackColor = value;
				backPanel.BackColor = value;
				myYAxis.BackColor = value;
				myXAxis.BackColor = value;
				myRTProfile.BackColor = value;
			}
			get {
				return base.BackColor;
			}
		}

		public override System.Drawing.Color ForeColor {
			set {
				base.ForeColor = value;
				backPanel.ForeColor = value;
				myYAxis.ForeColor = value;
				myXAxis.ForeColor = value;
				myRTProfile.ForeColor = value; 
			}
			get {
				return base.ForeColor;
			}
		}

		/// <summary>
		/// Only the Y axis takes part in the active-element highlight, so only it receives this
		/// color.
		/// </summary>
		public override System.Drawing.Color ActiveElementColor {
			set {
				base.ActiveElementColor = value;
				myYAxis.ActiveElementColor = value;
			}
			get {
				return base.ActiveElementColor;
			}
		}

		public override int ActiveElementWidth {
			set {
				base.ActiveElementWidth = value;
				myYAxis.ActiveElementWidth = value;
			}
			get {
				return base.ActiveElementWidth;
			}
		}

		public override System.Drawing.Font Font {
			set {
				base.Font = value;
			}
			get {
				return base.Font;
			}
		}

		/// <summary>
		/// The getter reports the Y axis font, which matches the X axis font only when both were
		/// set through this property.
		/// </summary>
		public Font AxisFont {
			set {
				myYAxis.Font = value;
				myXAxis.Font = value;
			}
			get {
				return myYAxis.Font;
			}
		}

		/// <summary>
		/// A new Y range changes every pixel mapping, so the current curve is redrawn.
		/// </summary>
		public override short YMaxValue {
			set {
				myYAxis.YMaxValue = value;
				CalculateAndDrawProfile(graphNoVal);
			}
			get {
				return myYAxis.YMaxValue;
			}
		}

		public override short YMinValue {
			set {
				myYAxis.YMinValue = value;
				CalculateAndDrawProfile(graphNoVal);
			}
			get {
				return myYAxis.YMinValue;
			}
		}

        public bool RegressionLineOn {            
            get {
                return myYAxis.RegressionLineOn;
            }
        }

        public int Points {
            get {
                return length;
            }
        }

		public string TimeFormatString {
			set {
				myXAxis.TimeFormatString = value;
			}
			get {
				return myXAxis.TimeFormatString;
			}
		}

		/// <summary>
		/// The stored text starts with a space, and db100ToString inserts another space before it.
		/// </summary>
		public string UnitString {
			set {
				unitString = " " + value;
			}
		}

		/// <summary>
		/// Always reports true; assigned values are ignored.
		/// </summary>
		public bool GraphEnabled {
			get {
				return true;
			}
			set {
			}
		}

		public bool ProfileEnabled {
			get {
				return profileEnabled;
			}
			set {
				profileEnabled = value;
				myRTProfile.Visible = value;
			}
		}

		/// <summary>
		/// Children sit two rows below this control, and the X axis three.
		/// </summary>
		public override int Row {
			set {
				base.Row = value;
				backPanel.Row = value + 2;
				myRTProfile.Row = value + 2;
				myYAxis.Row = value + 2;
				myXAxis.Row = value + 3;
			}
			get {
				return base.Row;
			}
		}

		public Int16 FullScale {
			set {
				myYAxis.FullScale = value;
			}
			get {
				return myYAxis.FullScale;
			}
		}


		public string DecimalSeparator {
			set {
				decimalSeparator = value;
				myXAxis.DecimalSeparator = decimalSeparator;
			}
		}

		public ArrayList Parameters {
			get {
				return parameters;
			}
		}

		/// <summary>
		/// Thins the requested curve and, if needed, re-thins curve 0 to curve 1's step. It sets
		/// the X axis range from the step, then scales every curve that has thinned data, not only
		/// graphNo. It returns without drawing when suspended or when the requested curve has no
		/// raw samples; an empty curve 1 also clears the regression line.
		/// </summary>
		public void CalculateAndDrawProfile(int graphNo) {

			if (suspended) {
				return;
			}

			lock (this) {
				startIndex = -1;
				stopIndex = -1;
				// These buffers are replaced in the curve 1 branch before use.
				DateTime[] tempX = new DateTime[numOfDisplayPoints];
				short[] tempY = new Int16[numOfDisplayPoints];

				if (graphNo == 0) {

					if (myXValuesG0.Length > 0) {
						// Thinning step: the number of raw samples per displayed point, truncated
						// toward zero. For example, 1050 samples give 10 and 100 samples give 1.
						// Fewer than 100 samples also give 1, the smallest step.
						reSampleVal0 = Math.Max(1, (int)((float)myXValuesG0.Length / (float)numOfDisplayPoints));
						reSampleVal = reSampleVal0;

						// If curve 1 has a different step, curve 0 takes it. For example, 1050
						// samples in curve 0 give step 10 and 500 in curve 1 give 5. Curve 0 is
						// then taken every 5th sample, which yields 210 points, capped at 100.
						if ((dataSet1Available == true) && (reSampleVal0 != reSampleVal1)) {
	 						reSampleVal = reSampleVal1;
	 					}

						int tempLength = myXValuesG0.Length / reSampleVal;
						tempLength = (tempLength < numOfDisplayPoints) ? tempLength : numOfDisplayPoints;
						DateTime[] tempMyXValues = new DateTime[tempLength];
						short[] tempMyYValues = new short[tempLength];
						for (int i = 0 ; i < tempLength ; i++) {
							tempMyXValues[i] = myXValuesG0[i * reSampleVal];
							tempMyYValues[i] = myYValuesG0[i * reSampleVal];
						}

						myXValuesG0Res = tempMyXValues;
						myYValuesG0Res = tempMyYValues;
					}
					else {
						return;
					}
				}
				else {
					if (myXValuesG1.Length > 0) {
						reSampleVal1 = Math.Max(1, (int)((float)myXValuesG1.Length / (float)numOfDisplayPoints));
						reSampleVal = reSampleVal1;
						// Redrawing curve 1 re-thins curve 0 with curve 1's step so the two stay
						// aligned on the time axis.
						if ((dataSet0Available == true) && (reSampleVal0 != reSampleVal1)) {
	 						int tempLength = myXValuesG0.Length / reSampleVal;
	 						tempLength = (tempLength < numOfDisplayPoints) ? tempLength : numOfDisplayPoints;
							DateTime[] tempMyXValues = new DateTime[tempLength];
							short[] tempMyYValues = new short[tempLength];
	 						for (int i = 0 ; i < tempLength ; i++) {
	 							tempMyXValues[i] = myXValuesG0[i * reSampleVal];
	 							tempMyYValues[i] = myYValuesG0[i * reSampleVal];
	 						}

							myXValuesG0Res = tempMyXValues;
							myYValuesG0Res = tempMyYValues;
	 					}

						// Fills at most numOfDisplayPoints entries of curve 1. Index i *
						// reSampleVal must stay inside myXValuesG1 for every i below count1.
						int count1 = Math.Min(myXValuesG1.Length / reSampleVal, numOfDisplayPoints);
						tempX = new DateTime[count1];
						tempY = new Int16[count1];
						for (int i = 0 ; i < count1 ; i++) {
							tempX[i] = myXValuesG1[i * reSampleVal];
							tempY[i] = myYValuesG1[i * reSampleVal];
						}
						myXValuesG1Res = tempX;
						myYValuesG1Res = tempY;						
					}
					else {
						myRTProfile.ResetRegressionValues(1, "", "");
						return;
					}
				}

				// The axis span is the sampling interval times the step; an interval of 5 and a
				// step of 10 give 50.
				int intValue = samplingInterval * reSampleVal;
				myXAxis.SetRangeNicefied(DateTime.MinValue, intValue);

				if (myXValuesG0Res.Length > 0) {
					ScaleData(0, myXValuesG0Res, myYValuesG0Res);
				}
				if (myXValuesG1Res.Length > 0) {
					ScaleData(1, myXValuesG1Res, myYValuesG1Res);
				}
			}
		}

		/// <summary>
		/// Finds the first thinned point at or after the axis start and the last at or before its
		/// end. Only if both exist does it convert that window to pixels and pass it to the
		/// profile. Otherwise the profile keeps its previous drawing for this curve.
		/// </summary>
		private void ScaleData(int graphNo, DateTime[] myXValues, Int16[] myYValues) {
			DateTime start = myXAxis.StartValue;
			DateTime stop = myXAxis.EndValue;
			startIndex = -1;
			stopIndex = -1;
			
			length = myXValues.Length;
			for (int i = 0; i < length; i++) {
				if (myXValues[i] >= start) {
					startIndex = i;
					break;
				}
			}
			for (int i = length - 1; i >= 0; i--) {
				if (myXValues[i] <= stop) {
					stopIndex = i;
					break;
				}
			}

			if ((startIndex != -1) && (stopIndex != -1)) {
				int Length = stopIndex - startIndex + 1;
				int[] x = new int[Length];
				// Passed to the profile as all zeros.
				int[] xCursor = new int[Length];
				int[] y = new int[Length];

				for (int i = startIndex; i <= stopIndex; i++) {
					x[i - startIndex] = myXAxis.ValueToPosition(myXValues[i], start, stop);
					y[i - startIndex] = myYAxis.ValueToPosition(myYValues[i]);
				}

				int xStart = 0, xStop = 0;

				// Converts the raw regression indices to thinned indices, e.g. 250 with step 10
				// gives index 25. Both must fall inside the array; otherwise the endpoints stay at
				// pixel 0.
				if ((myXValues.Length > (rTXStart / reSampleVal)) && ((rTXStop / reSampleVal) < myXValues.Length)) {
					xStart = myXAxis.ValueToPosition(myXValues[rTXStart / reSampleVal], start, stop);
					xStop = myXAxis.ValueToPosition(myXValues[rTXStop / reSampleVal], start, stop);
				}

				int yStart = myYAxis.ValueToPosition(rTYStart);
				int yStop = myYAxis.ValueToPosition(rTYStop);

				// The regression line belongs only to curve 1 and is drawn only while the Y axis
				// reports it switched on.
				if (graphNo == 1) {
					if (RegressionLineOn)
						myRTProfile.SetRegressionValues(graphNo, rTCorrelation, (short)xStart, (short)xStop, (short)yStart, (short)yStop, rTCurvature);
					else
						myRTProfile.ResetRegressionValues(graphNo, "", "");
				}

				myRTProfile.SetValues(graphNo, x, y, 
					xCursor, Length);				
			}
		}

		/// <summary>
		/// Stores the caller's arrays without copying them; any graphNo other than 0 selects curve
		/// 1. The lock is released before the redraw, which takes the lock itself.
		/// </summary>
		public void SetValues(int graphNo, DateTime[] newXValues, short[] newYValues, int sampInterval) {
			lock (this) {
				this.graphNoVal = graphNo;
				this.samplingInterval = sampInterval;

				if (graphNoVal == 0) {
					myXValuesG0 = newXValues;
					myYValuesG0 = newYValues;
					dataSet0Available = true;
				}
				else {
					myXValuesG1 = newXValues;
					myYValuesG1 = newYValues;
					dataSet1Available = true;
				}
			}
			
			CalculateAndDrawProfile(graphNoVal);
		}

		/// <summary>
		/// A value of -32768 in any coordinate zeroes all four endpoints, while the two strings are
		/// stored either way.
		/// </summary>
		public void SetRegressionValues(string RTCorrelation, Int16 RTXStart, Int16 RTXStop, Int16 RTYStart, Int16 RTYStop, string RTCurvature) {
			lock (this) {
				rTCorrelation = RTCorrelation;
				rTCurvature = RTCurvature;
				if (RTXStart > -32768 && RTXStop > -32768 && RTYStart > -32768 && RTYStop > -32768) {
					rTXStart = RTXStart;
					rTXStop = RTXStop;
					rTYStart = RTYStart;
					rTYStop = RTYStop;
				} else {
					rTXStart = 0;
					rTXStop = 0;
					rTYStart = 0;
					rTYStop = 0;
				}
			}
			CalculateAndDrawProfile(graphNoVal);
		}

		public void ResetRegressionValues() {
			lock (this) {
				myRTProfile.ResetRegressionValues(1, "", "");
			}
			CalculateAndDrawProfile(graphNoVal);
		}

		/// <summary>
		/// Overload times are only stored in the list; the redraw does not read them.
		/// </summary>
		public void AddOverload(DateTime newOverload) {
			myOverloads.Add(newOverload);
			CalculateAndDrawProfile(graphNoVal);
		}

		public void RemoveOverload(DateTime removedOverload) {
			myOverloads.Remove(removedOverload);
			CalculateAndDrawProfile(graphNoVal);
		}

		public void ResetOverload() {
			myOverloads.Clear();
			CalculateAndDrawProfile(graphNoVal);
		}
		
		/// <summary>
		/// Redraws are skipped until ResumeUpdate, which then redraws once.
		/// </summary>
		public void SuspendUpdate() {
			suspended = true;
		}

		public void ResumeUpdate() {
			suspended = false;
			CalculateAndDrawProfile(graphNoVal);
		}

		public DateTime MinTime {
			get {
				return myXAxis.MinValue;
			}
			set {
				myXAxis.MinValue = value;
			}
		}

		public DateTime MaxTime {
			get {
				return myXAxis.MaxValue;
			}
			set {
				myXAxis.MaxValue = value;
			}
		}

		/// <summary>
		/// The visible window is MaxPoints × msBetweenValues milliseconds, 24 × 5 = 120 ms by
		/// default, starting at the given time.
		/// </summary>
		public DateTime StartTime {
			get {
				return myXAxis.StartValue;
			}
			set {
				myXAxis.SetXAxis(value, value.AddMilliseconds((long)MaxPoints * (long)msBetweenValues));
				CalculateAndDrawProfile(graphNoVal);
			}
		}

		public DateTime EndTime {
			get {
				return myXAxis.EndValue;
			}
			set {
				// Same window width, placed so it ends at the given time.
				myXAxis.SetXAxis(value.AddMilliseconds(-1L * MaxPoints * msBetweenValues), value);
				CalculateAndDrawProfile(graphNoVal);
			}
		}

		/// <summary>
		/// Converted to a pixel at call time, so a later Y range change does not move the bar.
		/// </summary>
		public void SetBarValue(short newValue) {
			myRTProfile.BarValue = (short)myYAxis.ValueToPosition(newValue);
		}

		public int NoOfDecimals{
			get { return noOfDecimals; }
			set { noOfDecimals = value; }
		}
        
        public int MaxPoints{
			get { return maxpoints; }
			set { maxpoints = value; }
		}

		/// <summary>
		/// Assigning the current period does nothing; otherwise the axis period and periodTicks are
		/// updated together before a redraw.
		/// </summary>
		public int LoggingPeriod {
			set {
				if (value != msBetweenValues) {
					lock(this) {
						msBetweenValues = value;
						myXAxis.Period = msBetweenValues;
						periodTicks = msBetweenValues * TimeSpan.TicksPerMillisecond;
					}
					
					CalculateAndDrawProfile(graphNoVal);
				}
			}
			get {
				return msBetweenValues;
			}
		}

		/// <summary>
		/// Empties one curve's raw and thinned data and the profile's copy. It also clears the
		/// overload list shared by both curves. The closing redraw returns early because that curve
		/// is now empty.
		/// </summary>
		public void ResetGraph(int graphNo) {
			
			if (graphNo == 0) {
				dataSet0Available = false;
				myXValuesG0 = new DateTime[0];
				myYValuesG0 = new short[0];
				myXValuesG0Res = new DateTime[0];
				myYValuesG0Res = new short[0];
			}
			else {
				dataSet1Available = false;
				myXValuesG1 = new DateTime[0];
				myYValuesG1 = new short[0];
				myXValuesG1Res = new DateTime[0];
				myYValuesG1Res = new short[0];
			}
			myRTProfile.ResetGraph(graphNo);

			length = 0;
			myOverloads.Clear();
			CalculateAndDrawProfile(graphNo);
		}

		/// <summary>
		/// Input is in hundredths: 1234 with one decimal gives "12.3" in a culture using a point,
		/// followed by the unit. -32768 shows dashes instead of a number.
		/// </summary>
		private string db100ToString(Int16 db100) {
			if (db100 != -32768) {
				string convtostr = "f" + NoOfDecimals.ToString();
				return ((float)db100/100).ToString(convtostr, Thread.CurrentThread.CurrentCulture) + " " + unitString;
			}
			else {
				return "- - - " + unitString;
			}
		}

		
		public string ParameterGroup {
			get {
				return parameterGroup;
			}
			set {
				parameterGroup = value;
			}
		}

		/// <summary>
		/// Without end, floors to the start of the period. With end, returns the last tick of the
		/// period, except that an instant exactly on a boundary belongs to the period before it.
		/// With 50000-tick periods, 120000 gives 100000 as a start and 149999 as an end. 150000 as
		/// an end also gives 149999.
		/// </summary>
		private DateTime roundToPeriod(DateTime dateTime, bool end) {
			long ticks = dateTime.Ticks;
			if (end) {
				if ((ticks % periodTicks) == 0) // If 15:00:00:000 don't round to 15:10, but to 15:00.
					ticks -= periodTicks;
				ticks = (periodTicks * (ticks/periodTicks)) + (periodTicks - 1);
			}
			else {
				ticks = (periodTicks * (ticks/periodTicks));
			}
			return new DateTime(ticks);
		}

		/// <summary>
		/// Snaps xPos to a stored pixel and returns the matching point index. With no points it
		/// returns -1 and leaves xPos unchanged.
		/// </summary>
		private int posToCursorIndex(ref int xPos) {

			if (length <= 0) {
				return -1;
			}
			int i = xPos - 1;
			i = (i < 0) ? 0 : i;
			i = (i > 199) ? 199 : i;
			xPos = xPosLookup[i];
			return indexLookup[i];
		}

		/// <summary>
		/// A marker starts only after the pointer moves more than limit (5) pixels from where it
		/// was pressed; later moves extend it.
		/// </summary>
		private void myRTProfile_MouseMove(object sender, EventArgs e) {
			if (mouseDown) {
				int x = ((MouseEventArgs)e).X;
				posToCursorIndex(ref x);
				if (firstDraw) {
					if (Math.Abs(mouseDownX - x) > limit) {
						myRTProfile.NewMarker(mouseDownX, x + (startIndex * 2), this.mouseDownY);
						firstDraw = false;
					}
				}
				else {
					myRTProfile.IncreaseMarker(x);
				}
			}
		}

		public void OnYaxisClick() {
			if (YaxisClick != null)
				YaxisClick(myYAxis, null);
		}

		private void myYAxis_Click(object sender, EventArgs e) {
			backPanel.IsActive = true;
			SetActive(myYAxis);
			OnYaxisClick();
		}

		/// <summary>
		/// Marks only sender active among the back panel's children. If that makes the profile
		/// active while it has no points or no button is held, focus falls back to the Y axis. The
		/// recursion stops because the Y axis is not the profile.
		/// </summary>
		private void SetActive(CppControl sender) {
			backPanel.IsActive = true;
			int count = backPanel.CppControls.Count;
			for (int i = 0 ; i < count ; i++) {
				((CppControl)(backPanel.CppControls[i])).IsActive = ((object)sender == backPanel.CppControls[i]);
			}
			if (myRTProfile.IsActive) {
				if ((myRTProfile.Points == 0) || (!mouseDown))
					SetActive(myYAxis);
			}
		}

		private void gotActive(object sender, EventArgs e) {
			SetActive(myRTProfile);
		}

		private void lostActive(object sender, EventArgs e) {
			int count = backPanel.CppControls.Count;
			for (int i = 0 ; i < count ; i++) {
				((CppControl)(backPanel.CppControls[i])).IsActive = false;
			}
		}

		private void keyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			keyIsDown = false;
		}

		/// <summary>
		/// On the profile, Left and Right are swallowed and Enter clicks the Y axis. On the Y axis,
		/// Enter clicks it and Right moves focus to the profile.
		/// </summary>
		private void keyDown(object sender, System.Windows.Forms.KeyEventArgs e) {

			if (!keyIsDown) {
				keyIsDown = true;
			}
			if (myRTProfile.IsActive) {
				switch (e.KeyData) {
					case Keys.Right:
						return;
					case Keys.Left:
						return;
					case Keys.Enter:
						myYAxis.PerformClick();
						break;
				}
			}
			else if(myYAxis.IsActive) {
				switch (e.KeyData) {
					case Keys.Enter:
						myYAxis.PerformClick();
						break;
					case Keys.Right:
						SetActive(myRTProfile);
						break;
				}
			}
		}

        /// <summary>
        /// Hands the last-set curve's thinned Y values to the axis, then redraws because the axis
        /// range may change.
        /// </summary>
        public void yAxisOperations(string action) {
            ArrayList yval = new ArrayList();
            if (graphNoVal == 0)
                yval = new ArrayList(myYValuesG0Res);
            else
                yval = new ArrayList(myYValuesG1Res);
            myYAxis.yAxisOperations(action, yval, 1, yval.Count);
            CalculateAndDrawProfile(graphNoVal);                  
        }

        public override void SetGraphColors(Color[] colors) {
            myRTProfile.SetGraphColors(colors);   
        }

		/// <summary>
		/// Removing new delegate instances works because delegates compare equal by target and
		/// method. The profile is detached and disposed here, and the flag stops a second call from
		/// doing it again.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposed)
				return;
			lock(this) {
				if (disposing) {
					myYAxis.Click -= new EventHandler(myYAxis_Click);
					backPanel.GotActive -= new EventHandler(gotActive);
					backPanel.LostActive -= new EventHandler(lostActive);
					backPanel.KeyDown -= new KeyEventHandler(keyDown);
					backPanel.KeyUp -= new KeyEventHandler(keyUp);
					
					backPanel.CppControls.Remove(myRTProfile);
					myRTProfile.Dispose();
					myRTProfile = null;
				}
				disposed = true;
				base.Dispose(disposing);
			}
		}
	}

    
    /// <summary>
    /// A 15-pixel-wide vertical bar with 13-pixel buttons at each end and a 20-pixel handle between
    /// them.
    /// </summary>
    public class CppScrollBar : CppCompositeControl {
		
		private CppButton upButton;
		private CppButton downButton;
		private CppButton handleButton;
		private int minValue;
		private int maxValue;
		private int myValue;
		private bool disposed;

		public CppScrollBar(CppControl parent) : base(parent) {
			Bounds = new Rectangle(225, 0, 15 , 240);

			upButton = new CppButton(this);
			CppControls.Add(upButton);
			upButton.Size = new Size(15, 13);
			upButton.ImageName = "SCROLLUP";
			upButton.Click += new EventHandler(upButton_Click);

			downButton = new CppButton(this);
			CppControls.Add(downButton);
			downButton.Size = new Size(15, 13);
			downButton.ImageName = "SCROLLDOWN";
			downButton.Click += new EventHandler(downButton_Click);

			handleButton = new CppButton(this);
			CppControls.Add(handleButton);
			handleButton.Size = new Size(15, 20);
			handleButton.ImageName = "SCROLLHANDLE";
		}

		protected override void Dispose(bool disposing) {
			if (disposed) {
				return;
			}
			if (disposing) {
				upButton.Click -= new EventHandler(upButton_Click);
				downButton.Click -= new EventHandler(downButton_Click);
			}
			disposed = true;
			base.Dispose (disposing);
		}

		public override string ImageScheme {
			set {
				base.ImageScheme = value;
				downButton.ImageScheme = value;
				upButton.ImageScheme = value;
				handleButton.ImageScheme = value;
			}
			get {
				return base.ImageScheme;
			}
		}

		public Color ButtonColor {
			set {
				downButton.BackColor = value;
				upButton.BackColor = value;
			}
		}

		public Color HandleColor {
			set {
				handleButton.BackColor = value;
			}
		}

		/// <summary>
		/// Does not move the handle; the new range applies on the next Value or Height assignment.
		/// </summary>
		public void SetRange(int minValue, int maxValue) {
			this.minValue = minValue;
			this.maxValue = maxValue;
		}
		/// <summary>
		/// The handle moves along a track of Height minus both buttons and the handle. With Height
		/// 240 the track is 194; in range 0..97, value 50 gives 50 × 194 / 97 = 100 pixels below
		/// the up button. An empty or inverted range parks the handle at the top.
		/// </summary>
		public short Value {
			get {
				return (short) myValue;
			}
			set {
				myValue = value;
				if (maxValue > minValue)
					handleButton.Location = new Point(handleButton.Location.X, upButton.Bottom + value * (Height - upButton.Height - downButton.Height - handleButton.Height) / (maxValue - minValue));
				else
					handleButton.Location = new Point(handleButton.Location.X, upButton.Bottom);
			}
		}

		/// <summary>
		/// Re-anchors the down button to the new bottom and repositions the handle for the current
		/// value.
		/// </summary>
		public override int Height {
			get {
				return base.Height;
			}
			set {
				base.Height = value;
				downButton.Location = new Point(0, Height - downButton.Height);
				
				if (maxValue > minValue)
					handleButton.Location = new Point(handleButton.Location.X, upButton.Bottom + myValue * (Height - upButton.Height - downButton.Height - handleButton.Height) / (maxValue - minValue));
				else
					handleButton.Location = new Point(handleButton.Location.X, upButton.Bottom);
			}
		}

		/// <summary>
		/// Height is set first, so the buttons and handle are placed before Width changes.
		/// </summary>
		public override void HeightWidth(int HeightPar, int WidthPar) {
				Height = HeightPar;
				Width = WidthPar;
		}

		/// <summary>
		/// Button clicks are reported as clicks at the bar's top (0) or bottom (Height) edge.
		/// </summary>
		private void upButton_Click(object sender, EventArgs e) {
			OnClick(0, 0);
		}

		private void downButton_Click(object sender, EventArgs e) {
			OnClick(0, Height);
		}
	}
}
