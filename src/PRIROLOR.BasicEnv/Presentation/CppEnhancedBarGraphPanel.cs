/*
 * Builds a three-row bar-graph panel: a top row with a parameter label and a value label, and
 * below it a bar graph over an x-axis whose tick labels are rebuilt as one slash-separated string.
 * Values are held in hundredths (FullScale 14000 puts 140 at the top of the axis); they are
 * clamped into the window from minValue to maxValueDouble and handed to the bar graph offset by
 * one tick spacing below minValue. DrawBarGraph has three axis modes: numeric ticks when
 * IsAbsoluteValue is false, a log axis whose three labelled ticks pass through the ConvertDbToEngg
 * handler, and plain 0/half/full labels. Linear zoom steps through products of a mantissa table
 * and decade multipliers. The dB zoom, scale-up and scale-down methods move
 * realMinValue/realMaxValue through yDbRanges and then recompute tick spacing, minValue and the
 * axis. FullScale has to be set before InitialRange, because the initial window is derived from
 * the rounded full scale.
 */
using System;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;
using System.Drawing.Design;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppEnhancedBarGraphPanel : CppCompositeControl
    {
        private CppEnhancedBarGraph blocks;
        private CppLabel valueLabel;
        private CppLabel paramLabel;
        private CppXAxis xAxis;
        CppCompositeControl backPanel;
        CppCompositeControl cursorPanel;

        /// <summary>
        /// In hundredths and declared as a short, so it holds -32768 to 32767; it is the lower end
        /// used both for clamping ValueDouble and for the offset handed to the bar graph.
        /// </summary>
        private short minValue;
        private short fullScale;

        /// <summary>
        /// Slash-separated tick labels with one slot per tick; DrawBarGraph rebuilds it, and a
        /// single space marks an unlabelled tick.
        /// </summary>
        private string tickmarks = "20/40/60/80/100/120/140";
        private string unitText = " dB";

        private int totalNumOfBlocks = 42;
        private short noOfTicks = 7;
        private int margin = 13;
        private short blockSpacing = 5;
        private int lineHeight;
        private bool isAbsoluteValue = false;
        private bool isSI = true;

        /// <summary>
        /// rangeIndex 6 (1e6) and valueIndex 6 (100) select yEnggValues[6] * yEnggRanges[6] = 1e8,
        /// which matches the initial totalRangeDouble.
        /// </summary>
        private int rangeIndex = 6;
        private int valueIndex = 6;
        private int zoomInCounterLinear = 0;
        private int zoomInCounterLog = 0;
        private bool isXAxisLog = false;

        private double maxValueDouble = 140;

        private double totalRangeDouble = 100000000.00;
        private double tickSpacingDouble = 1666666.00;

        private bool suspendBarGraphUpdate = false;

        /// <summary>
        /// double.MinValue marks the log bounds as not yet set; InitialRange stores its computed
        /// window only while they still hold this value.
        /// </summary>
        private double minValueLog = double.MinValue;
        private double maxValueLog = double.MinValue;


        private double correctedValue = 0.0;

        double realMinValue; //The right value that is displayed in the y axis
        double realMaxValue;//The right value that is dispalyed in the y axis corresponding to the y max value.
        private const int textMargin = 15;

        /// <summary>
        /// Net count of ScaleUpLog minus ScaleDownLog steps, bounded by scaleCounterUpLimitDB, and
        /// set back to 0 whenever ZoomInCounterLog is set to 0.
        /// </summary>
        int scaleUpCounter = 0;

        /// <summary>
        /// Largest number of zoom-in steps that OnAutoZoomLinear tries from the current linear
        /// range.
        /// </summary>
        private const int MAX_ZOOM_COUNTER = 38;
        double initialRange = 0.0;
        /// <summary>
        /// Number of one-tick upward shifts that fit between realMaxValue and FullScale/100, plus
        /// one; it is recomputed after each dB zoom and auto zoom but not by the scale methods.
        /// </summary>
        int scaleCounterUpLimitDB = 0;

        /// <summary>
        /// Decade multipliers from 1e24 down to 1e-24, so a larger rangeIndex gives a smaller
        /// range.
        /// </summary>
        double[] yEnggRanges = new double[] { 1e+24, 1e+21, 1e+18, 1e+15, 1e+12, 1e+9, 1e+6, 1000.0, 1.0, 1e-3, 1e-6, 1e-9, 1e-12, 1e-15, 1e-18, 1e-21, 1e-24 };

        /// <summary>
        /// Mantissas within one decade; the linear range is yEnggValues[valueIndex] *
        /// yEnggRanges[rangeIndex].
        /// </summary>
        double[] yEnggValues = new double[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 };

        /// <summary>
        /// dB window widths in hundredths in ascending order (500 is 5 units, 35000 is 350); dB
        /// zoom moves one entry at a time, so the 20 entries allow at most 19 zoom-in steps.
        /// </summary>
        int[] yDbRanges = new int[] { 500, 1000, 2000, 4000, 6000, 8000, 10000, 12000, 14000, 16000, 18000, 20000, 22000, 24000, 26000, 28000, 30000, 32000, 34000, 35000 };
        #region constructors
        /// <summary>
        /// Lays out a 240-pixel-wide panel: the top line holds the parameter label (45% of the
        /// width) and the value label, and the two lines below hold the bar graph, with the x-axis
        /// placed at y = lineHeight inside backPanel.
        /// </summary>
        public CppEnhancedBarGraphPanel(CppControl parent)
            : base(parent)
        {
            lineHeight = CppControlStyle.LineHeight;
            this.Size = new Size(240, 3 * lineHeight);

            //Label Parameter
            int widthText1 = (int)(this.Width * 0.45);

            cursorPanel = new CppCompositeControl(this);
            cursorPanel.Size = new Size(this.Width, lineHeight);
            this.CppControls.Add(cursorPanel);

            paramLabel = new CppLabel(cursorPanel);
            paramLabel.Bounds = new Rectangle(CppControlStyle.Margin, 0, widthText1, lineHeight);
            paramLabel.TextAlign = CppTextAlign.MiddleLeft;
            paramLabel.Row = this.Row;
            paramLabel.Column = this.Column;
            cursorPanel.CppControls.Add(paramLabel);

            //Label Value
            valueLabel = new CppLabel(cursorPanel);
            valueLabel.Bounds = new Rectangle(widthText1 + 2 * CppControlStyle.Margin, 0, this.Width - widthText1 - 3 * CppControlStyle.Margin, lineHeight);
            valueLabel.TextAlign = CppTextAlign.MiddleRight;
            cursorPanel.CppControls.Add(valueLabel);

            backPanel = new CppCompositeControl(this);
            backPanel.Bounds = new Rectangle(0, lineHeight, this.Width, 2 * lineHeight);
            this.CppControls.Add(backPanel);

            blocks = new CppEnhancedBarGraph(backPanel);
            blocks.Bounds = new Rectangle(margin, 1, 213, 2 * lineHeight - 22);
            backPanel.CppControls.Add(blocks);

            xAxis = new CppXAxis(backPanel);
            xAxis.Bounds = new Rectangle(1, lineHeight, 239, 20);
            xAxis.SetXAxis(tickmarks, 8, 1, margin);
            backPanel.CppControls.Add(xAxis);

            // The FullScale setter rounds this to maxValueDouble = 14000, the top of the default
            // 20..140 tick labels.
            FullScale = 14000;
            isAbsoluteValue = false;
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Passed on to both labels only; the axis font is set separately through AxisFont.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // Assign it to the sub controls as well.
                valueLabel.Font = value;
                paramLabel.Font = value;
            }
        }

        /// <summary>
        /// The bar fill is the bar graph's ForeColor, set only here.
        /// </summary>
        public Color BarColor
        {
            set
            {
                blocks.ForeColor = value;
            }
        }

        public override Color ActiveElementColor
        {
            get
            {
                return base.ActiveElementColor;
            }
            set
            {
                base.ActiveElementColor = value;
            }
        }

        public override int ActiveElementWidth
        {
            get
            {
                return base.ActiveElementWidth;
            }
            set
            {
                base.ActiveElementWidth = value;
            }
        }

        /// <summary>
        /// Sets the active element colour of the axis and the parameter label together; the getter
        /// reads only the axis.
        /// </summary>
        public Color BarGraphAxisActiveElementColor
        {
            get
            {
                return xAxis.ActiveElementColor;
            }
            set
            {
                xAxis.ActiveElementColor = value;
                // Assign it to the sub controls as well.
                this.paramLabel.ActiveElementColor = value;
            }
        }

        public int BarGraphAxisActiveElementWidth
        {
            get
            {
                return xAxis.ActiveElementWidth;
            }

            set
            {
                xAxis.ActiveElementWidth = value;
                // Assign it to the sub controls as well.
                this.paramLabel.ActiveElementWidth = value;
            }
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                // Assign it to the sub controls as well.
                xAxis.BackColor = value;
                cursorPanel.BackColor = value;
                valueLabel.BackColor = value;
                paramLabel.BackColor = value;

                blocks.BackColor = value;
                backPanel.BackColor = value;
            }
        }

        /// <summary>
        /// Not passed on to blocks, so the bar colour stays whatever BarColor set.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                // Assign it to the sub controls as well.
                xAxis.ForeColor = value;
                cursorPanel.ForeColor = value;
                valueLabel.ForeColor = value;
                paramLabel.ForeColor = value;
                backPanel.ForeColor = value;
            }
        }

        public Font AxisFont
        {
            get
            {
                return xAxis.Font;
            }
            set
            {
                xAxis.Font = value;
            }
        }

        /// <summary>
        /// While true, Redraw returns without rebuilding the axis or pushing the value again.
        /// </summary>
        public bool SuspendBarGraphUpdate
        {
            get { return suspendBarGraphUpdate; }
            set { suspendBarGraphUpdate = value; }
        }

        /// <summary>
        /// Forwarded to the bar graph immediately; no redraw of the panel happens here.
        /// </summary>
        public int TotalNumberOfBlocks
        {
            get { return totalNumOfBlocks; }
            set
            {
                totalNumOfBlocks = value;
                blocks.SetTotalNumOfBlocks(totalNumOfBlocks);
            }
        }

        public short BlockSpacing
        {
            get { return blockSpacing; }
            set
            {
                blockSpacing = value;
                blocks.SetBlockSpacing(blockSpacing);
            }
        }

        public CppXAxis XAxis
        {
            get { return xAxis; }
        }

        public bool ISXAxisLog
        {
            get { return isXAxisLog; }
            set
            {
                isXAxisLog = value;
            }
        }

        /// <summary>
        /// In log mode minValue is taken from realMinValue, so realMinValue must already be up to
        /// date; otherwise the window is placed below maxValueDouble, e.g. 14000 - 10000 = 4000. In
        /// both cases the range then goes to the bar graph.
        /// </summary>
        public double TotalRangeDouble
        {
            get
            {
                return totalRangeDouble;
            }

            set
            {
                totalRangeDouble = value;
                if (ISXAxisLog)
                {
                    minValue = (short)(realMinValue * 100);
                }
                else
                {
                    minValue = (short)(maxValueDouble - totalRangeDouble);
                }
                blocks.SetBarGraphRangeDouble(totalRangeDouble);
            }
        }

        /// <summary>
        /// Builds the first dB window from the rounded full scale: with FullScale 13500 and
        /// InitialRange 10000 the rounded top is 14000, which gives realMinValue = 40 and
        /// realMaxValue = 140.
        /// </summary>
        public double InitialRange
        {
            get { return initialRange; }
            set
            {
                initialRange = value;
                short remainderOfFullScale = (short)(fullScale % 1000);
                if (remainderOfFullScale == 0)
                {
                    realMinValue = (fullScale - initialRange) / 100;
                }
                else
                {
                    realMinValue = (fullScale + (1000 - remainderOfFullScale) - initialRange) / 100;
                }
                realMaxValue = realMinValue + (InitialRange / 100);

                // Only the first call records this window; later calls replace it with the stored
                // log bounds, so a zoomed or shifted window survives a new InitialRange.
                if (MinValueLog == double.MinValue)
                {
                    MinValueLog = realMinValue;
                }
                else
                {
                    realMinValue = MinValueLog;
                }
                if (MaxValueLog == double.MinValue)
                {
                    MaxValueLog = realMaxValue;
                }
                else
                {
                    realMaxValue = MaxValueLog;
                }
                minValue = (short)(realMinValue * 100);
                // Spreads the window over NoOfTicks - 1 intervals and adds one, e.g. 10000 / 6 + 1
                // ≈ 1667.67 for seven ticks.
                TicksSpacingDouble = ((MaxValueLog - MinValueLog) * 100) / (NoOfTicks - 1) + 1;

                float range = (float)(realMaxValue - realMinValue);
                // Assigned after realMinValue is final, because the TotalRangeDouble setter reads
                // it in log mode.
                TotalRangeDouble = range * 100;
            }
        }

        public int ValueIndex
        {
            get { return valueIndex; }
            set { valueIndex = value; }
        }

        public int RangeIndex
        {
            get { return rangeIndex; }
            set { rangeIndex = value; }
        }

        public double TicksSpacingDouble
        {
            get { return tickSpacingDouble; }
            set { tickSpacingDouble = value; blocks.SetTickSpacingDouble(tickSpacingDouble); }
        }

        /// <summary>
        /// Resets the window to start at 0 with zero tick spacing, so ValueDouble is clamped to
        /// 0..value and passed to the bar graph with no offset.
        /// </summary>
        public double InitializeMaxValue
        {
            get
            {
                return maxValueDouble;
            }
            set
            {
                maxValueDouble = value;
                minValue = 0;
                TicksSpacingDouble = 0.0;
            }
        }

        /// <summary>
        /// Clamps to minValue..maxValueDouble and gives the bar graph the distance above minValue -
        /// tickSpacingDouble: with minValue 4000, spacing 1667 and a value of 9000, the bar gets
        /// 6667.
        /// </summary>
        public double ValueDouble
        {
            // Value to be used to depict the size of the bargraph.
            get
            {
                return correctedValue;
            }
            set
            {
                if (value < minValue)
                {
                    correctedValue = minValue;
                }
                else if (value > maxValueDouble)
                {
                    correctedValue = maxValueDouble;
                }
                else
                {
                    correctedValue = value;
                }

                blocks.ValueDouble = (double)(correctedValue - (minValue - tickSpacingDouble));
            }
        }

        /// <summary>
        /// Setting it does not redraw; DrawBarGraph reads it for the label count, while the dB
        /// zoom, scale and auto zoom methods divide by a fixed 6 for their tick spacing.
        /// </summary>
        public short NoOfTicks
        {
            get
            {
                return this.noOfTicks;
            }
            set
            {
                this.noOfTicks = value;
            }
        }

        /// <summary>
        /// Rounds maxValueDouble up to the next multiple of 1000 (13500 gives 14000, 14000 stays
        /// 14000), while fullScale itself keeps the raw value.
        /// </summary>
        public short FullScale
        {
            get { return fullScale; }
            set
            {
                fullScale = value;
                short remainderOfFullScale = (short)(fullScale % 1000);
                if (remainderOfFullScale == 0)
                {
                    maxValueDouble = fullScale;
                }
                else
                {
                    maxValueDouble = (short)(fullScale + (1000 - remainderOfFullScale));
                }
            }
        }

        /// <summary>
        /// Sets the top directly, without the rounding that FullScale applies.
        /// </summary>
        public short MaxValue
        {
            get { return (short)maxValueDouble; }
            set { maxValueDouble = value; }
        }

        public string ParamText
        {
            get { return paramLabel.Text; }
            set { paramLabel.Text = value; }
        }

        public int ZoomInCounterLinear
        {
            get { return zoomInCounterLinear; }
            set { zoomInCounterLinear = value; }
        }

        /// <summary>
        /// Counts dB zoom-in steps taken, up to 19; setting it to 0 also resets ScaleUpCounter.
        /// </summary>
        public int ZoomInCounterLog
        {
            get { return zoomInCounterLog; }
            set
            {
                zoomInCounterLog = value;
                if (value == 0)
                {
                    ScaleUpCounter = 0;
                }
            }
        }

        public int ScaleUpCounter
        {
            get { return scaleUpCounter; }
            set { scaleUpCounter = value; }
        }

        /// <summary>
        /// Converts between panel values and bar-graph values with the same minValue -
        /// TicksSpacingDouble offset as ValueDouble; the getter truncates the result to short.
        /// </summary>
        public double MaxDeltaSumValue
        {
            get { return (short)(blocks.MaxDeltaSumValue + (short)(minValue - TicksSpacingDouble)); }
            set { blocks.MaxDeltaSumValue = (double)(value - (double)(minValue - TicksSpacingDouble)); }
        }

        /// <summary>
        /// Same offset conversion as ValueDouble in both directions, but without clamping.
        /// </summary>
        public double UpperLimitValue
        {
            get { return (double)(blocks.UpperLimitValue + (double)(minValue - TicksSpacingDouble)); }
            set
            {
                blocks.UpperLimitValue = (double)(value - (double)(minValue - TicksSpacingDouble));
            }
        }

        public double LowerLimitValue
        {
            get { return (double)(blocks.LowerLimitValue + (double)(minValue - TicksSpacingDouble)); }
            set
            {
                blocks.LowerLimitValue = (double)(value - (double)(minValue - TicksSpacingDouble));
            }
        }

        /// <summary>
        /// Appends the unit suffix, so the getter returns the text with the unit included.
        /// </summary>
        public string ValueText
        {
            get { return valueLabel.Text; }
            set { valueLabel.Text = value + unitText; }
        }

        public string CursorValue
        {
            get { return valueLabel.Text; }
        }

        public bool ParameterVisible
        {
            get { return paramLabel.Visible; }
            set { paramLabel.Visible = value; }
        }

        public string ParameterString
        {
            get { return paramLabel.Text; }
            set { paramLabel.Text = value; }
        }

        /// <summary>
        /// Stored with a leading space, so ValueText shows e.g. "12 dB".
        /// </summary>
        public string UnitString
        {
            get { return unitText; }
            set { unitText = " " + value; }
        }

        public bool IsAbsoluteValue
        {
            get { return isAbsoluteValue; }
            set { isAbsoluteValue = value; }
        }

        /// <summary>
        /// When false, DrawBarGraph divides the three converted log tick values by 9.8.
        /// </summary>
        public bool IsSI
        {
            set { isSI = value; }
        }

        public CppLabel LabelParam
        {
            get { return paramLabel; }
        }

        public double MinValueLog
        {
            get { return minValueLog; }
            set { minValueLog = value; }
        }

        public double MaxValueLog
        {
            get { return maxValueLog; }
            set { maxValueLog = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the axis first and then reassigns ValueDouble, so the stored value is clamped
        /// again and re-offset against the minValue that DrawBarGraph may have changed.
        /// </summary>
        public void Redraw()
        {
            if (SuspendBarGraphUpdate)
            {
                return;
            }

            DrawBarGraph();

            this.ValueDouble = correctedValue;
        }

        //Draws the bar graph by finding the axis ranges
        private void DrawBarGraph()
        {
            // Cleared first because the branches below append to it.
            tickmarks = "";

            //Draw the bar graph with the Sound Quantities(PN, BS, PM, PL)
            if (!isAbsoluteValue)
            {
                minValue = (short)(maxValueDouble - totalRangeDouble);

                for (int i = 0; i < noOfTicks; i++)
                {
                    // Truncation to short shows whole units: with max 14000, range 10000 and
                    // spacing 1667.67 the labels are 40/56/73/90/106/123/140, and the +1 in the
                    // spacing puts the last tick at 14006 instead of just under 14000.
                    short val = (short)((minValue + (i * TicksSpacingDouble)) / 100);
                    tickmarks += val.ToString();
                    if (i != noOfTicks - 1)
                    {
                        tickmarks += '/';
                    }
                }
            }

            //Draw the logorithmic bar graph with the linear values. Integrators, Filters etc
            else if (isXAxisLog)
            {
                //Values to be seeded for the x axis 
                double[] xPositions = new double[noOfTicks];
                // Tick positions in whole units starting from MinValueLog; only the first, middle
                // and last of them are labelled.
                for (int i = 0; i < noOfTicks; i++)
                {
                    xPositions[i] = (MinValueLog * 100 + i * TicksSpacingDouble) / 100;
                }

                double[] tickValues = new double[3];
                tickValues[0] = xPositions[0];
                tickValues[1] = xPositions[(noOfTicks - 1) / 2];
                tickValues[2] = xPositions[noOfTicks - 1];

                // An even count has no single middle tick, so the two central positions are
                // averaged.
                if (noOfTicks % 2 == 0)// checking even or odd
                {
                    tickValues[1] = (xPositions[(noOfTicks / 2) - 1] + xPositions[noOfTicks / 2]) / 2;
                }

                ConvertDBValues(tickValues);

                if (!isSI)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        tickValues[i] = tickValues[i] / 9.8;//Converting it back to SE
                    }
                }

                UnitsPrefix unit = new UnitsPrefix();

                // Labels every third tick from tickValues[i / 3]; with seven ticks these are ticks
                // 0, 3 and 6 (first, middle and last), and every other tick gets a blank.
                for (int i = 0; i < noOfTicks; i++)
                {

                    if (i % 3 == 0)
                        tickmarks += unit.ValueToPrefixUnitsCursorValue(tickValues[i / 3], unit.precision, FormatType.Eng, 0);
                    else
                        tickmarks += ' ';
                    if (i != noOfTicks - 1)
                    {
                        tickmarks += '/';
                    }
                }
            }
            //Draw the logorithmic Bar Graph with the Dbvalue
            else
            {
                // This mode starts the axis at 0 and labels the range from 0 to totalRangeDouble
                // without conversion.
                minValue = 0;
                double[] val = new double[noOfTicks];
                tickmarks = "0/";
                val[0] = 0;
                // Only the first, middle and last slots are filled; the others stay 0 and, with
                // seven ticks, are never labelled.
                val[(noOfTicks - 1) / 2] = totalRangeDouble / 2;
                val[noOfTicks - 1] = totalRangeDouble;

                UnitsPrefix unit = new UnitsPrefix();
                for (int i = 1; i < noOfTicks; i++)
                {

                    if (i % 3 == 0)
                        tickmarks += unit.ValueToPrefixUnitsCursorValue(val[i], unit.precision, FormatType.Eng, 0);
                    else
                        tickmarks += ' ';
                    if (i != noOfTicks - 1)
                    {
                        tickmarks += '/';
                    }
                }
            }
            // Hands the rebuilt labels to the axis with the same fixed arguments the constructor
            // uses.
            xAxis.SetXAxis(tickmarks, 8, 1, margin);
        }

        //Convert the Db values to engg values for ticks
        private void ConvertDBValues(double[] dBValues)
        {
            ConvertValuesArgs convertValuesArgs = new ConvertValuesArgs(dBValues);
            // The handler gets this panel and the three values wrapped in ConvertValuesArgs, and
            // DrawBarGraph reads the array afterwards; if no handler is assigned, invoking the
            // delegate throws NullReferenceException.
            ConvertDbToEngg(this, convertValuesArgs);
        }

        //Rounding the full scale value up to the next multiple of 1000
        private short RoundFullScale()
        {
            // Same rounding as the FullScale setter (13500 gives 14000), returned as a short for
            // the dB bounds.
            short ret = fullScale;
            short remainderToCheckFS = (short)(fullScale % 1000);
            if (remainderToCheckFS != 0)
            {
                ret = (short)(fullScale + (1000 - remainderToCheckFS));
            }
            return ret;
        }

        //Zoom in the linear range with the possible ranges 
        public void ZoomInLinear()
        {
            // Steps one entry down the mantissa table, sets the range from it and redraws; e.g.
            // 100 x 1e6 becomes 50 x 1e6.
            FindZoomInRangeLinear();
            TotalRangeDouble = yEnggValues[valueIndex] * yEnggRanges[rangeIndex];
            DrawBarGraph();

        }

        //Zoom out the linear range with the possible ranges 
        public void ZoomOutLinear()
        {
            FindZoomOutRangeLinear();

            TotalRangeDouble = yEnggValues[valueIndex] * yEnggRanges[rangeIndex];
            DrawBarGraph();
        }

        //Finding the zoom in range for the linear axis
        private void FindZoomInRangeLinear()
        {
            // Below the first mantissa it moves to the next smaller decade at the largest mantissa
            // (1 x 1e6 becomes 500 x 1e3); at the smallest decade the index is put back, so the
            // range stays.
            valueIndex--;

            if (valueIndex < 0)
            {
                if (rangeIndex < yEnggRanges.Length - 1)
                {
                    rangeIndex++;
                    valueIndex = yEnggValues.Length - 1;
                }
                else
                {
                    valueIndex++;
                }
            }
        }

        //Finding the zoom out range for the linear axis
        private void FindZoomOutRangeLinear()
        {
            // Past the last mantissa it moves to the next larger decade at mantissa 1, so 500 x
            // 1e3 becomes 1 x 1e6.
            valueIndex++;

            // At the largest decade, valueIndex stays at the last entry of yEnggValues.
            if (valueIndex > yEnggValues.Length - 1 && rangeIndex > 0)
            {
                rangeIndex--;
                valueIndex = 0;
            }
            else if (valueIndex > yEnggValues.Length - 1)
            {
                valueIndex--;
            }
        }

        //Autozoom for the linear axis
        public void AutoZoomLinear()
        {
            // With a zero value there is nothing to fit, so the step count that the last search
            // left in zoomInCounterLinear is replayed from the current indices.
            if (ValueDouble == 0)
            {
                for (int i = 0; i < zoomInCounterLinear; i++)
                {
                    FindZoomInRangeLinear();
                }
            }
            else
            {
                OnAutoZoomLinear();
            }

            TotalRangeDouble = yEnggValues[valueIndex] * yEnggRanges[rangeIndex];
            DrawBarGraph();
        }

        //Finding the autozoom range
        private void OnAutoZoomLinear()
        {

            // Tries 38, 37, ... zoom-in steps, each starting from the saved indices, and keeps the
            // first result (the tightest) whose range still exceeds ValueDouble;
            // zoomInCounterLinear stays at that step count, or ends at 0 with the indices restored
            // if no attempt fits.
            ZoomInCounterLinear = MAX_ZOOM_COUNTER;
            int counter = 0; ;

            int yEnggValIndexTemp = valueIndex;
            int yEnggRangeIndexTemp = rangeIndex;

            while (zoomInCounterLinear > 0)
            {
                counter = zoomInCounterLinear;

                for (int i = 0; i < counter; i++)
                {
                    // call ZoomIn method
                    FindZoomInRangeLinear();
                }

                //Check the value is within the range for Linear axes then break.
                if ((yEnggValues[valueIndex] * yEnggRanges[rangeIndex]) > ValueDouble)
                {
                    break;
                }
                //Reintialize the indices since while auto zooming the first one results the less range
                valueIndex = yEnggValIndexTemp;
                rangeIndex = yEnggRangeIndexTemp;

                zoomInCounterLinear--;
            }
        }


        /// <summary>
        /// Narrows the dB window by one table step, derives the tick spacing, minValue and axis,
        /// and then the remaining upward shifts: with top 130, FullScale 140 and spacing 13.34, 10
        /// / 13.34 truncates to 0, plus 1 gives 1.
        /// </summary>
        public void ZoomInLog()
        {
            OnZoomInLog();
            TicksSpacingDouble = (((realMaxValue - realMinValue) * 100) / 6) + 1;
            minValue = (short)(realMinValue * 100);
            DrawBarGraph();
            scaleCounterUpLimitDB = (int)((FullScale / 100 - realMaxValue) / (TicksSpacingDouble / 100)) + 1;
        }

        //Finding the Y axis range for the Dblogarithmic bargraph
        private void OnZoomInLog()
        {
            float range;

            CalculateZoomInRangedB();

            // Stored as the log bounds so that InitialRange and DrawBarGraph use the zoomed
            // window.
            MaxValueLog = realMaxValue;
            MinValueLog = realMinValue;
            range = (float)(realMaxValue - realMinValue);
            TotalRangeDouble = range * 100;
        }
        //Zoom out the Db log scale (which referrs to z) range
        public void ZoomOutLog()
        {
            OnZoomOutLog();
            TicksSpacingDouble = (((realMaxValue - realMinValue) * 100) / 6) + 1;
            minValue = (short)(realMinValue * 100);
            DrawBarGraph();
            scaleCounterUpLimitDB = (int)((FullScale / 100 - realMaxValue) / (TicksSpacingDouble / 100)) + 1;
        }

        /// <summary>
        /// Widens the window to the next larger table entry around the same centre, keeping it
        /// between RoundFullScale - initialRange and RoundFullScale in whole units.
        /// </summary>
        private void OnZoomOutLog()
        {
            int length = yDbRanges.Length - 1;
            float range;

            range = (float)(realMaxValue - realMinValue);
            short roundFullScale = (short)(RoundFullScale() - initialRange);
            int index = CalculateIndex(length, range);

            double temp = (double)(range / 2 + realMinValue);
            double remainder = InitialRange % 1000;

            if (remainder == 0.0)
            {
                // Both branches shrink length to one past the largest entry not above InitialRange
                // + (1000 - remainder); with InitialRange 10000 that limit is 11000 and length
                // becomes 7, so the window can grow no wider than yDbRanges[7], 120 units.
                while (length > 0 && (InitialRange + (1000 - remainder)) < yDbRanges[length - 1])
                {
                    length--;
                }
            }
            else
            {
                while (length > 0 && (InitialRange + (1000 - remainder)) < yDbRanges[length - 1])// the remainder added to initialRange to search for the suitable range in the tabl 
                {
                    length--;
                }
            }

            // CalculateIndex finds the first entry not below range; stepping back when that entry
            // is strictly above keeps index at or below the current range, so the entry after it
            // is a real widening: range 70 gives index 5 (80), then 4, and the new range is 80.
            if (index > 0 && ((yDbRanges[index] / 100) > range))
            {
                index--;
            }

            if (index < length)
            {
                range = yDbRanges[index + 1] / 100;
            }

            // Recentres the window, caps the top at the rounded full scale and pushes the window
            // up if it starts below the lowest allowed value; from 50..130 the range 80 becomes
            // 100 and the window 40..140.
            double top = temp + (range / 2);
            top = top > (RoundFullScale() / 100) ? (int)(RoundFullScale() / 100) : top;
            double bottom = top - range;
            if (bottom < roundFullScale / 100)
            {
                bottom = roundFullScale / 100;
                top = bottom + range;
            }
            realMaxValue = top;
            realMinValue = top - range;
            MaxValueLog = realMaxValue;
            MinValueLog = realMinValue;

            range = (float)(realMaxValue - realMinValue);
            TotalRangeDouble = range * 100;
        }

        /// <summary>
        /// Shrinks the window to the table entry below the one matching the current range, around
        /// the same centre, with the top capped at the rounded full scale; 40..140 (index 6)
        /// becomes 80 wide, giving 50..130. It sets only realMinValue/realMaxValue, and at the
        /// smallest entry the window is only recentred.
        /// </summary>
        private void CalculateZoomInRangedB()
        {
            double top = 0;
            double bottom = 0;
            float range;
            int index = 0;
            int length = 0;
            range = (float)(realMaxValue - realMinValue);
            length = yDbRanges.Length - 1;
            index = CalculateIndex(length, range);

            double temp = range / 2 + realMinValue;

            if (index > 0)
            {
                range = yDbRanges[index - 1] / 100;

                // Counts the step, capped at 19, the number of entries below the last one in
                // yDbRanges.
                if (ZoomInCounterLog < 19)
                {
                    ZoomInCounterLog += 1;
                }
            }

            top = temp + range / 2;
            // RoundFullScale() / 100 is an integer division, so the cap is a whole number, e.g.
            // 140.
            top = top > (RoundFullScale() / 100) ? RoundFullScale() / 100 : top;
            bottom = top - range;
            realMinValue = bottom;
            realMaxValue = top;

        }

        /// <summary>
        /// Returns the first index whose entry in whole units is not below range, or length if
        /// there is none; range 100 gives 6 (10000).
        /// </summary>
        private int CalculateIndex(int length, float range)
        {
            int index = 0;
            while ((index < length) && ((yDbRanges[index] / 100) < range))
            {
                index++;
            }
            return index;
        }

        //Zoom out the linear scale (which referrs to the light green colour)
        public void ScaleUpLog()
        {

            // Shifts the dB window up by one tick without changing its width, then recomputes
            // spacing, minValue and the axis; scaleCounterUpLimitDB is left as the last zoom set
            // it.
            OnScaleUpLog();
            TicksSpacingDouble = (((realMaxValue - realMinValue) * 100) / 6) + 1;
            minValue = (short)(realMinValue * 100);
            DrawBarGraph();
        }

        private void OnScaleUpLog()
        {
            double bottom = 0;
            double top = 0;
            float range;
            float TickSpacing;

            // One step is range / (NoOfTicks - 1), so a 100-wide window with seven ticks moves by
            // 16.67 but never past FullScale/100; from 50..130 the top would be 143.33, so it
            // becomes 140 and the window 60..140.
            range = (float)(realMaxValue - realMinValue);
            TickSpacing = range / (NoOfTicks - 1);
            short roundFullScale = (short)(RoundFullScale() - initialRange);
            // Calculating the top/real max value of the axis

            if ((realMaxValue + TickSpacing) <= (FullScale / 100))
            {
                top = realMaxValue + TickSpacing;
            }
            else
            {
                top = (FullScale / 100);
            }
            top = top > (RoundFullScale() / 100) ? (int)(RoundFullScale() / 100) : top;
            bottom = top - range;
            if (bottom < (roundFullScale / 100))
            {
                bottom = roundFullScale / 100;
                top = bottom + range;
            }
            // Increments while still at or below the limit, so the counter can reach
            // scaleCounterUpLimitDB + 1; the window moves even after the counter stops.
            if (scaleUpCounter <= scaleCounterUpLimitDB)
            {
                scaleUpCounter++;
            }
            realMaxValue = top;
            realMinValue = bottom;
            MaxValueLog = realMaxValue;
            MinValueLog = realMinValue;

            range = (float)(realMaxValue - realMinValue);
            TotalRangeDouble = range * 100;
        }

        //Zoom in the linear scale (which referrs to the light green colour)
        public void ScaleDownLog()
        {
            OnScaleDownLog();
            TicksSpacingDouble = (((realMaxValue - realMinValue) * 100) / 6) + 1;
            minValue = (short)(realMinValue * 100);
            DrawBarGraph();
        }

        /// <summary>
        /// Moves the window down by one tick of range / (NoOfTicks - 1) and keeps its width,
        /// bounded below by RoundFullScale - initialRange in whole units.
        /// </summary>
        private void OnScaleDownLog()
        {
            double bottom = 0;
            double top = 0;
            float range;
            float tickSpacing;

            range = (float)(realMaxValue - realMinValue);
            tickSpacing = range / (NoOfTicks - 1);
            short roundFullScale = (short)(RoundFullScale() - initialRange);

            // Calculating the top/real max value of the axis
            if ((realMaxValue - tickSpacing) >= (roundFullScale / 100))
            {
                // The shifted top, not the bottom, is tested against the lower bound: from 50..130
                // with bound 40 the top 116.67 passes, the bottom of 36.67 is clamped, and the
                // result is 40..120.
                top = realMaxValue - ((float)(realMaxValue - realMinValue) / (noOfTicks - 1));
            }
            else
            {
                top = (roundFullScale / 100) + range;
            }
            top = top > (RoundFullScale() / 100) ? (int)(RoundFullScale() / 100) : top;
            bottom = top - range;
            if (bottom < (roundFullScale / 100))
            {
                bottom = (roundFullScale / 100);
                top = bottom + range;
            }
            // Mirrors the scale-up count, going as low as one below -scaleCounterUpLimitDB.
            if (scaleUpCounter >= -scaleCounterUpLimitDB)
            {
                scaleUpCounter--;
            }
            realMaxValue = top;
            realMinValue = bottom;
            MaxValueLog = realMaxValue;
            MinValueLog = realMinValue;


            range = (float)(realMaxValue - realMinValue);
            TotalRangeDouble = range * 100;
        }

        //Autozoom function for Dblogarithmic scale (which referrs to z)
        public void AutoZoomLog()
        {
            // Finds the narrowest dB window around ValueDouble, then refreshes spacing, minValue,
            // the axis and the scale-up limit the same way the zoom methods do.
            OnAutoZoomLog();
            TicksSpacingDouble = (((realMaxValue - realMinValue) * 100) / 6) + 1;
            minValue = (short)(realMinValue * 100);
            DrawBarGraph();
            scaleCounterUpLimitDB = (int)((FullScale / 100 - realMaxValue) / (TicksSpacingDouble / 100)) + 1;
        }
        //Finding the auto zoom range for the Db log scale (which referrs to z)
        private void OnAutoZoomLog()
        {
            double maxVal, minVal;
            int counter = 0;

            // Each attempt restarts from the full initial window RoundFullScale() - initialRange
            // .. RoundFullScale(), divided by 100 below.
            maxVal = RoundFullScale();

            minVal = maxVal - initialRange;
            // Assigned through the field, so ScaleUpCounter is not reset here.
            zoomInCounterLog = 19;

            while (zoomInCounterLog > 0)
            {
                realMaxValue = (float)maxVal / 100;
                realMinValue = (float)minVal / 100;
                counter = zoomInCounterLog;
                // Cleared before the steps so that CalculateZoomInRangedB counts afresh only the
                // steps that actually narrowed the window.
                zoomInCounterLog = 0;

                for (int i = 0; i < counter; i++)
                {
                    // call ZoomIn method
                    CalculateZoomInRangedB();
                }
                // from the found axis range compare the value the with the axis range
                if ((realMaxValue > ((ValueDouble) / 100.0)) && (realMinValue < ((ValueDouble) / 100.0)))
                {
                    // Reached only when ValueDouble / 100 lies strictly inside the window; that
                    // window then becomes the log bounds and the range.
                    MaxValueLog = realMaxValue;
                    MinValueLog = realMinValue;
                    //find the range
                    float range = (float)(realMaxValue - realMinValue);
                    TotalRangeDouble = range * 100;

                    break;
                }
                // The next attempt uses one fewer than the steps just counted; if none succeeds,
                // the loop ends with zoomInCounterLog 0, realMinValue/realMaxValue at the last
                // attempt's window and the log bounds unchanged.
                zoomInCounterLog--;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The flag makes base disposal run only once per instance.
            if (disposed) return;
            disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Invoked by DrawBarGraph in the log branch, with this panel as the sender and a
        /// ConvertValuesArgs around the three tick values.
        /// </summary>
        public System.EventHandler ConvertDbToEngg;

        private bool disposed;
    }
}
