namespace PRIROLOR.BasicEnv.Presentation
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    public class CppDualBarGraphPanel : CppCompositeControl
    {
        private const int textMargin = 15;
        private const int blockSpacing = 5;
        private const int blockWidth = 3;
        private const int tickMarkSpacing = 15;
        private CppDualBarGraph blocks = null;
        private CppLabel valueLabelCh1 = null;
        private CppLabel valueLabelCh2 = null;
        private CppLabel paramLabelCh1 = null;
        private CppLabel paramLabelCh2 = null;
        private CppXAxis xAxis = null;
        private string tickmarks = "20/40/60/80/100/120/140";
        private CppCompositeControl backPanel = null;
        private CppCompositeControl cursorPanel = null;
        private string unitText = " dB";
        private int totalRange = 12000;
        private short[] maxValue;
        private short[] minValue;
        private short[] fullScale;
        private short ticksSpacing = 2000;
        private short noOfTicks = 7;
        private int lineHeight = 0;
        private bool isAbsoluteValue = false;
        private int margin = 13;
        private bool isSI = true;
        public EventHandler ConvertDbToEngg;

        public CppDualBarGraphPanel(CppControl parent)
            : base(parent)
        {
            this.lineHeight = CppControlStyle.LineHeight;
            // The panel height covers two label rows in cursorPanel plus the two-line back panel
            // that holds the bars and the axis.
            this.Size = new Size(240, 4 * this.lineHeight - 4);
            int labelWidth = (int)(this.Width * 0.45);
            cursorPanel = new CppCompositeControl(this);
            this.cursorPanel.Size = new Size(this.Width, 2 * this.lineHeight - 8);
            this.CppControls.Add(cursorPanel);
            // Parameter label
            this.paramLabelCh1 = new CppLabel(this.cursorPanel);
            this.paramLabelCh1.Bounds = new Rectangle(CppControlStyle.Margin,
                0, labelWidth, this.lineHeight - 4);
            this.paramLabelCh1.TextAlign = CppTextAlign.MiddleLeft;
            this.paramLabelCh1.Row = this.Row;
            this.paramLabelCh1.Column = this.Column;
            this.cursorPanel.CppControls.Add(this.paramLabelCh1);
            this.paramLabelCh2 = new CppLabel(this.cursorPanel);
            this.paramLabelCh2.Bounds = new Rectangle(CppControlStyle.Margin,
                this.lineHeight - 4, labelWidth, this.lineHeight - 4);
            this.paramLabelCh2.TextAlign = CppTextAlign.MiddleLeft;
            this.paramLabelCh2.Row = this.Row;
            this.paramLabelCh2.Column = this.Column;
            this.cursorPanel.CppControls.Add(this.paramLabelCh2);
            // Value control
            this.valueLabelCh1 = new CppLabel(this.cursorPanel);
            this.valueLabelCh1.Bounds = new Rectangle(this.Width - 
                labelWidth - CppControlStyle.Margin, 0, labelWidth, this.lineHeight - 4);
            this.valueLabelCh1.TextAlign = CppTextAlign.MiddleRight;
            this.cursorPanel.CppControls.Add(this.valueLabelCh1);
            this.valueLabelCh2 = new CppLabel(this.cursorPanel);
            this.valueLabelCh2.Bounds = new Rectangle(
                this.Width - labelWidth - CppControlStyle.Margin,
                this.lineHeight - 4, labelWidth, this.lineHeight - 4);
            this.valueLabelCh2.TextAlign = CppTextAlign.MiddleRight;
            this.cursorPanel.CppControls.Add(this.valueLabelCh2);
            // Back panel drawing
            backPanel = new CppCompositeControl(this);
            this.backPanel.Bounds = new Rectangle(0, 2 * this.lineHeight - 4,
                this.Width, 2 * this.lineHeight);
            this.CppControls.Add(backPanel);
            // BarGraph control
            blocks = new CppDualBarGraph(this.backPanel);
            // The bar width leaves room for the left margin plus a right inset, so blocks line up
            // with the axis ticks drawn using the same margin.
            this.blocks.Bounds = new Rectangle(margin, 1, this.Width - 27, (2 * this.lineHeight) - 22);
            this.backPanel.CppControls.Add(blocks);
            // XAxis control
            xAxis = new CppXAxis(this.backPanel);
            this.xAxis.Bounds = new Rectangle(1, this.lineHeight, this.Width - 1, 20);
            // This draws the initial default ticks. DrawBarGraph replaces them as soon as full
            // scale is set.
            this.xAxis.SetXAxis(this.tickmarks, 8, 1, this.margin);
            this.backPanel.CppControls.Add(xAxis);
            // Synchronizing variables
            this.minValue = new short[2];
            this.maxValue = new short[2];
            this.fullScale = new short[2];
            // Setting full scale also redraws, so the axis is rebuilt here from the default
            // maxValue of 14000.
            this.Ch1FullScale = 14000;
            this.Ch2FullScale = 14000;
            // The panel starts in relative dB mode, so construction never invokes ConvertDbToEngg.
            this.isAbsoluteValue = false;
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                this.valueLabelCh1.Font = value;
                this.valueLabelCh2.Font = value;
                this.paramLabelCh1.Font = value;
                this.paramLabelCh2.Font = value;
            }
        }
        /// <summary>
        /// Use this property to change color of bargraph blocks.
        /// </summary>
        public Color BarColor
        {
            set
            {
                this.blocks.ForeColor = value;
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
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                this.xAxis.BackColor = value;
                this.cursorPanel.BackColor = value;
                this.valueLabelCh1.BackColor = value;
                this.valueLabelCh2.BackColor = value;
                this.paramLabelCh1.BackColor = value;
                this.paramLabelCh2.BackColor = value;
                this.blocks.BackColor = value;
                this.backPanel.BackColor = value;
            }
        }
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                this.xAxis.ForeColor = value;
                this.cursorPanel.ForeColor = value;
                this.valueLabelCh1.ForeColor = value;
                this.valueLabelCh2.ForeColor = value;
                this.paramLabelCh1.ForeColor = value;
                this.paramLabelCh2.ForeColor = value;
                this.backPanel.ForeColor = value;
            }
        }
        public Font AxisFont
        {
            get
            {
                return this.xAxis.Font;
            }
            set
            {
                this.xAxis.Font = value;
            }
        }
        /// <summary>
        /// Use this property to set total range of bargraph.
        /// Valid values are: 6000,8000,10000,12000
        /// </summary>
        public int TotalRange
        {
            get
            {
                return totalRange;
            }
            set
            {
                // The bar control's range and the axis minimum change together. Values already set
                // on the bars are not re-clamped.
                totalRange = value;
                blocks.SetBarGraphRange(totalRange);
                DrawBarGraph();
            }
        }
        /// <summary>
        /// Use this property to set spacing between tick marks, default value is 2000
        /// </summary>
        public short TicksSpacing
        {
            get
            {
                return ticksSpacing;
            }
            set
            {
                ticksSpacing = value;
                blocks.SetTickSpacing(this.ticksSpacing);
                DrawBarGraph();
            }
        }
        /// <summary>
        /// Use this property to set no. of tick marks display on x-axis.
        /// </summary>
        public short NoOfTicks
        {
            get
            {
                return noOfTicks;
            }
            set
            {
                // Changing the tick count redraws the axis only. The bar control's tick spacing is
                // left unchanged.
                this.noOfTicks = value;
                DrawBarGraph();
            }
        }
        /// <summary>
        /// Full Scale value which initiates on startup and may be changed depending upon requirement of software
        /// </summary>
        public short Ch1FullScale
        {
            set
            {
                this.fullScale[0] = value;
                // If value entered makes maxvalue non multiple of thousands
                // adjust it to the next value 
                short quotient = (short)(this.fullScale[0] % 1000); // Remainder
                if (quotient == 0)
                {
                    this.maxValue[0] = this.fullScale[0]; // Equal to FullScale
                }
                else
                {
                    // Rounds the full scale up to the next multiple of 1000 to get maxValue. For
                    // example, 14250 gives remainder 250 and maxValue 15000, while 14000 stays
                    // 14000. A negative value gives a negative remainder, so it rounds toward zero
                    // instead.
                    this.maxValue[0] = (short)(this.fullScale[0] + (1000 - quotient));
                }
                DrawBarGraph();
            }
        }
        /// <summary>
        /// Full Scale value which initiates on startup and may be changed depending upon requirement of software
        /// </summary>
        public short Ch2FullScale
        {
            set
            {
                this.fullScale[1] = value;
                short quotient = (short)(this.fullScale[1] % 1000); // Remainder
                if (quotient == 0)
                {
                    this.maxValue[1] = this.fullScale[1]; // Equal to FullScale
                }
                else
                {
                    // Rounds up to a multiple of 1000 in the same way as Ch1FullScale. Channel 2's
                    // minimum is still copied from channel 1 in DrawBarGraph.
                    this.maxValue[1] = (short)(this.fullScale[1] + (1000 - quotient));
                }
                DrawBarGraph();
            }
        }
        /// <summary>
        /// Use this property to set max value of bargraph.
        /// This value must be in range of min and totalRange values.
        /// </summary>
        public short Ch1MaxValue
        {
            set
            {
                maxValue[0] = value;
                DrawBarGraph();
            }
        }
        /// <summary>
        /// Use this property to set max value of bargraph.
        /// This value must be in range of min and totalRange values.
        /// </summary>
        public short Ch2MaxValue
        {
            set
            {
                maxValue[1] = value;
                DrawBarGraph();
            }
        }
        /// <summary>
        /// Use this property to set parameter name.
        /// </summary>
        public string Ch1ParamText
        {
            get
            {
                return paramLabelCh1.Text;
            }
            set
            {
                paramLabelCh1.Text = value;
            }
        }
        /// <summary>
        /// Use this property to set parameter name.
        /// </summary>
        public string Ch2ParamText
        {
            get
            {
                return paramLabelCh2.Text;
            }
            set
            {
                paramLabelCh2.Text = value;
            }
        }
        /// <summary>
        /// Use this property to set bargraph value. Value must be in range of max value
        /// and max value - total range.
        /// </summary>
        public short Ch1Value
        {
            get
            {
                // Reverses the offset applied by the setter. The bar control stores values
                // measured from one tick spacing below the axis minimum.
                return (short)(this.blocks.Ch1Value + (short)(this.minValue[0] - this.ticksSpacing));
            }
            set
            {
                short val;
                if (value < minValue[0])
                {
                    val = minValue[0];
                }
                else if (value > maxValue[0])
                {
                    val = maxValue[0];
                }
                else
                {
                    val = value; ;
                }
                // The input is clamped to the range from minValue to maxValue, then shifted so the
                // axis minimum lands at ticksSpacing inside the bar control. For example, with min
                // 2000, spacing 2000 and value 5000, the bar gets 5000.
                this.blocks.Ch1Value = (short)(val - (short)(this.minValue[0] - this.ticksSpacing));
            }
        }
        /// <summary>
        /// Use this property to set bargraph value. Value must be in range of max value
        /// and max value - total range.
        /// </summary>
        public short Ch2Value
        {
            get
            {
                return (short)(this.blocks.Ch2Value + (short)(this.minValue[1] - this.ticksSpacing));
            }
            set
            {
                short val;
                if (value < minValue[1])
                {
                    val = minValue[1];
                }
                else if (value > maxValue[1])
                {
                    val = maxValue[1];
                }
                else
                {
                    val = value; ;
                }
                // Channel 2 is clamped and shifted the same way, using its own maxValue but the
                // minimum shared from channel 1.
                this.blocks.Ch2Value = (short)(val - (short)(this.minValue[1] - this.ticksSpacing));
            }
        }
        /// <summary>
        /// Use this property to set value and unit text on value label.
        /// </summary>
        public string Ch1ValueText
        {
            set
            {
                // The unit suffix is appended on every set, so callers pass only the number.
                this.valueLabelCh1.Text = value + this.unitText;
            }
        }
        /// <summary>
        /// Use this property to set value and unit text on value label.
        /// </summary>
        public string Ch2ValueText
        {
            set
            {
                this.valueLabelCh2.Text = value + this.unitText;
            }
        }
        /// <summary>
        /// Use this property to get text typed over cursor. Use this in KeyEnter 
        /// event for this control.
        /// </summary>
        public string Ch1CursorValue
        {
            get
            {
                return valueLabelCh1.Text;
            }
        }
        /// <summary>
        /// Use this property to get text typed over cursor. Use this in KeyEnter 
        /// event for this control.
        /// </summary>
        public string Ch2CursorValue
        {
            get
            {
                return valueLabelCh2.Text;
            }
        }
        /// <summary>
        /// Use this property to set visibility of parameter.
        /// </summary>
        public bool Ch1ParameterVisible
        {
            get
            {
                return paramLabelCh1.Visible;
            }
            set
            {
                paramLabelCh1.Visible = value;
            }
        }
        /// <summary>
        /// Use this property to set visibility of parameter.
        /// </summary>
        public bool Ch2ParameterVisible
        {
            get
            {
                return paramLabelCh2.Visible;
            }
            set
            {
                paramLabelCh2.Visible = value;
            }
        }
        /// <summary>
        /// Use this property to set parameter string.
        /// </summary>
        public string Ch1ParameterString
        {
            get
            {
                return this.paramLabelCh1.Text;
            }
            set
            {
                this.paramLabelCh1.Text = value;
            }
        }
        /// <summary>
        /// Use this property to set parameter string.
        /// </summary>
        public string Ch2ParameterString
        {
            get
            {
                return this.paramLabelCh2.Text;
            }
            set
            {
                this.paramLabelCh2.Text = value;
            }
        }
        /// <summary>
        /// Use this property to set unit string.
        /// This unit string is appended as suffix of value texts.
        /// </summary>
        public string UnitString
        {
            get
            {
                return unitText;
            }
            set
            {
                // A leading space is always added, so the value text reads as, for example, "12
                // dB".
                this.unitText = " " + value;
            }
        }
        /// <summary>
        /// Use this property to specify if graph value scale should be absolute or relative
        /// </summary>
        public bool IsAbsoluteValue
        {
            get
            {
                return isAbsoluteValue;
            }
            set
            {
                // Changing the scale mode does not redraw. It takes effect on the next
                // DrawBarGraph triggered by another setter.
                isAbsoluteValue = value;
            }
        }
        /// <summary>
        /// Use this property to specify if graph value scale should be set as SI or Metric
        /// </summary>
        public bool IsSI
        {
            set
            {
                // Like IsAbsoluteValue, this has no effect until the next redraw.
                this.isSI = value;
            }
        }
        public CppLabel Ch1LabelParam
        {
            get
            {
                return this.paramLabelCh1;
            }
        }
        public CppLabel Ch2LabelParam
        {
            get
            {
                return this.paramLabelCh2;
            }
        }
        /// <summary>
        /// Rebuilds the axis tick string from maxValue, totalRange, ticksSpacing and noOfTicks,
        /// then hands it to the axis. Every setter that changes one of those inputs calls this, so
        /// the axis never shows stale ticks. Channel 2 always shares channel 1's minimum, so both
        /// bars use one axis.
        /// </summary>
        private void DrawBarGraph()
        {
            this.tickmarks = "";
            // The minimum is derived, not set. With the defaults, full scale 14000 gives maxValue
            // 14000, and totalRange 12000 gives minValue 2000. The short cast wraps silently if
            // the difference leaves the short range.
            this.minValue[0] = (short)(this.maxValue[0] - this.totalRange);
            this.minValue[1] = this.minValue[0];

            if (!this.isAbsoluteValue)
            {
                for (int i = 0; i < (int)noOfTicks; i++)
                {
                    // Values are kept in hundredths of a dB, so dividing by 100 gives the label.
                    // With minValue 2000, spacing 2000 and 7 ticks, the labels are
                    // 20/40/60/80/100/120/140. Integer division truncates any remainder.
                    short val = (short)((this.minValue[0] + i * ticksSpacing) / 100);
                    this.tickmarks += val.ToString();
                    // Labels are joined with '/' and no trailing separator, which is the format
                    // passed to SetXAxis.
                    if (i != (int)noOfTicks - 1)
                    {
                        this.tickmarks += '/';
                    }
                }
            }
            else // calulate values in absolute values
            {
                System.Collections.Generic.List<short> tickVals = new System.Collections.Generic.List<short>();
                for (int i = 0; i < noOfTicks; i++)
                {
                    tickVals.Add((short)((this.minValue[0] + i * this.ticksSpacing) / 100));
                }

                // Only three values go to the conversion handler: the first, middle and last tick.
                // The others are left blank in the absolute scale.
                double[] dBValues = new double[3];
                dBValues[0] = tickVals[0];
                // For an odd count this is the true centre tick, for example index 3 of 7. For an
                // even count it is replaced just below.
                dBValues[1] = tickVals[(noOfTicks - 1) / 2];
                dBValues[2] = tickVals[noOfTicks - 1];

                if ((noOfTicks % 2) == 0) // Even
                {
                    // With an even count there is no centre tick, so the two middle ticks are
                    // averaged. For 6 ticks that is indices 2 and 3. Both operands are short, so
                    // the division is integer and any .5 is dropped.
                    dBValues[1] = (tickVals[noOfTicks / 2 - 1] + tickVals[noOfTicks / 2]) / 2;
                }
                //call convertdb function to convert rel value to absolute values
                ConvertDBValues(dBValues);
                // Metric scale is the SI value divided by 9.8, applied after the conversion
                // handler has run.
                if (!this.isSI)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // divide by 9.8 to convert dB to metric values
                        dBValues[i] = dBValues[i] / 9.8;
                    }
                }
                UnitsPrefix uPrefix = new UnitsPrefix();
                for (int i = 0; i < noOfTicks; i++)
                {
                    // Labels are drawn only at the first, middle and last ticks, which take
                    // entries 0, 1 and 2 of dBValues. For 7 ticks these are ticks 0, 3 and 6.
                    if (i == 0 || i == noOfTicks / 2 || i == noOfTicks - 1)
                    {
                        this.tickmarks += uPrefix.ValueToPrefixUnitsCursorValue(dBValues[(i == 0) ? 0 : (i == noOfTicks - 1) ? 2 : 1], uPrefix.precision, FormatType.Eng, 0);
                    }
                    else
                    {
                        // Unlabelled ticks still get a placeholder, so the number of '/'-separated
                        // slots matches noOfTicks.
                        this.tickmarks += " ";
                    }
                    if (i != noOfTicks - 1)
                    {
                        this.tickmarks += '/';
                    }
                }
            }
            this.xAxis.SetXAxis(this.tickmarks, 8, 1, this.margin);
        }
        /// <summary>
        /// Wraps the array in ConvertValuesArgs and raises ConvertDbToEngg synchronously. The
        /// delegate is invoked without a null check, so absolute mode needs a handler attached
        /// before any redraw.
        /// </summary>
        private void ConvertDBValues(double[] dBValues)
        {
            ConvertValuesArgs valArgs = new ConvertValuesArgs(dBValues);
            ConvertDbToEngg(this, valArgs);
        }
        private bool disposed;
        /// <summary>
        /// The flag makes repeated Dispose calls return immediately, so base.Dispose runs once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;

            base.Dispose(disposing);
        }
    }
}
