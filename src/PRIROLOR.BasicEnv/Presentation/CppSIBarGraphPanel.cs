using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// A SIBarGraphPanel contains a parameter label, a value label,
	/// a bar graph and an X-axis.
	/// </summary>
	public class CppSIBarGraphPanel : CppCompositeControl
	{
		/// <summary>
		/// This constant is not referenced in this class.
		/// </summary>
		private const Int32 textMargin = 15;
	
		CppSIBarGraph blocks;
		CppLabel valueLabel;
		CppLabel paramLabel;
		CppXAxis	xAxis;
		CppCompositeControl backPanel;
		CppCompositeControl cursorPanel;
		
		/// <summary>
		/// This is the initial axis text. DrawBarGraph rebuilds it from YMin, YMax and noOfTicks as
		/// values divided by 100, joined with '/'.
		/// </summary>
		String tickmarks = "20/40/60/80/100/120/140";
		Int16 minValue;
		Int16 maxValue;
		Int16 noOfTicks = 5;
		Int16 fullScale;
		Int32 lineHeight;
		String unitText = " dB";    //eg. " dB"
		Int32 margin = 13;
		bool disposed;

		/// <summary> 
		/// Constructor
		/// </summary>
		public CppSIBarGraphPanel(CppControl parent) : base(parent)
		{
			lineHeight = CppControlStyle.LineHeight;
			// The panel is three lines high: one line for the cursor row and two for the bar graph
			// with its axis.
			Size = new Size(240, 3 * lineHeight);

			// Create a panel to hold the setup parameter and the value
			int panelWidth = (Int32)(this.Width * 0.45);
			cursorPanel = new CppCompositeControl(this);
			cursorPanel.Size = new Size(this.Width, lineHeight);
			CppControls.Add(cursorPanel);
			
			paramLabel = new CppLabel(cursorPanel);
			paramLabel.Bounds = new Rectangle(CppControlStyle.Margin, 0, panelWidth, lineHeight);
			paramLabel.TextAlign = CppTextAlign.BottomLeft;
			paramLabel.Row = Row;
			paramLabel.Column = Column;
			cursorPanel.CppControls.Add(paramLabel);
			
			valueLabel = new CppLabel(cursorPanel);
			valueLabel.Bounds = new Rectangle(this.Width - panelWidth - CppControlStyle.Margin, 0, panelWidth, lineHeight);
			valueLabel.TextAlign = CppTextAlign.BottomRight;
			cursorPanel.CppControls.Add(valueLabel);
			
			//Create a panel for the bottom part
			backPanel = new CppCompositeControl(this);
			backPanel.Bounds = new Rectangle(0, lineHeight, this.Width, 2*lineHeight);
			CppControls.Add(backPanel);

			blocks = new CppSIBarGraph(backPanel);
			// The bar starts at the same margin that is passed to SetXAxis, so the bars line up
			// with the tick marks.
			blocks.Bounds = new Rectangle(margin, 1, 213 , 2*lineHeight-22);
			backPanel.CppControls.Add(blocks);

			xAxis = new CppXAxis(backPanel);
			xAxis.Bounds = new Rectangle(1, lineHeight, 239 , 20);
			xAxis.SetXAxis(tickmarks, 8, 1, margin);
			backPanel.CppControls.Add(xAxis);

			// Setting FullScale rebuilds the axis. At this point min and max are still 0.
			FullScale = 14000;
		}


		/*******************************************************
		 * public Font Font (property)
		 * Get and set the font of the object and its labels.
		 *******************************************************/
		public override Font Font
		{
			get { return base.Font; }
			set 
			{
				base.Font = value;
				valueLabel.Font = value;
				paramLabel.Font = value;
			}
		}

		/*******************************************************
		 * public Color BackColor (property)
		 * Get and set the background colour of the object and 
		 * all its children.
		 *******************************************************/
		public override Color BackColor
		{
			get { return base.BackColor; }
			set 
			{
				base.BackColor = value;
				xAxis.BackColor = value;
				cursorPanel.BackColor = value;
				valueLabel.BackColor = value;
				paramLabel.BackColor = value;
				blocks.BackColor = value;
				backPanel.BackColor = value;
			}
		}

		/*******************************************************
		 * public Color ForeColor (property)
		 * Get and set the foreground colour of the object and 
		 * all its children.
		 *******************************************************/
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set 
			{
				base.ForeColor = value;
				xAxis.ForeColor = value;
				cursorPanel.ForeColor = value;
				valueLabel.ForeColor = value;
				paramLabel.ForeColor = value;
				backPanel.ForeColor = value;
			}
		}

		/*******************************************************
		 * public Font AxisFont (property)
		 * The font of the X-axis texts.
		 *******************************************************/
		public Font AxisFont
		{
			get { return xAxis.Font; }
			set { xAxis.Font = value; }
		}

		/*******************************************************
		 * public Int16 FullScale (property)
		 * The maximum bar graph value.
		 *******************************************************/
		public Int16 FullScale
		{
			get { return fullScale; }
			set
			{
				fullScale = value;
				// The axis is rebuilt even though the tick text depends only on YMin, YMax and
				// noOfTicks.
				DrawBarGraph();
			}
		}

		/*******************************************************
		 * public String ParamText (property)
		 * Text shown in the parameter field.
		 *******************************************************/
		public String ParamText
		{
			get { return paramLabel.Text; }
			set { paramLabel.Text = value; }
		}

		/*******************************************************
		 * public void ValueSI
		 *******************************************************/
		public void ValueSI(Int16 value, Boolean direction)
		{
			Int16 valueInRange;

			// The value is clamped into [YMin, YMax] before it is passed on.
			if(value < minValue)
				valueInRange = minValue;
			else if(value > maxValue)
				valueInRange = maxValue;
			else
				valueInRange = value;

			// With 5 ticks the range is split into 4 steps, plus 1. For example, min 2000 and max
			// 14000 give a step of 3001.
			Int16 stepWidth = (Int16)((maxValue - minValue) / (noOfTicks - 1) + 1);
			// The graph receives the value offset by one step below YMin. In the example, 2000
			// maps to 3001, so the lowest value still shows one step.
			blocks.ValueSI((Int16)(valueInRange - (Int16)(minValue - stepWidth)), direction);
		}

		/*******************************************************
		 * public Int16 YMin
		 *******************************************************/
		public Int16 YMin
		{
			get { return minValue; }
			set 
			{ 
				minValue = value;
				DrawBarGraph();
				// The axis is redrawn before the graph gets its new limit. Setting YMin and YMax
				// separately redraws twice.
				blocks.YMin = minValue;
			}
		}

		/*******************************************************
		 * public Int16 YMax
		 *******************************************************/
		public Int16 YMax
		{
			get { return maxValue; }
			set 
			{
				maxValue = value;
				DrawBarGraph();
				blocks.YMax = maxValue;
			}
		}
		/*******************************************************
		 * public CppSIBarGraph Blocks
		 *******************************************************/
		public CppSIBarGraph Blocks
		{
			get { return blocks; }
		}

		/*******************************************************
		 * public String ValueText
		 *******************************************************/
		public String ValueText
		{
			get { return valueLabel.Text; }
			// The unit is appended when written, so ValueText and CursorValue read back text that
			// includes the unit.
			set { valueLabel.Text = value + unitText; }
		}

		public String CursorValue
		{
			get { return valueLabel.Text; }
		}

		public Boolean ParameterVisible
		{
			set { paramLabel.Visible = value; }
			get { return paramLabel.Visible;  }
		}

		public String ParameterString
		{
			set { paramLabel.Text = value; }
			get { return paramLabel.Text;  }
		}

		public String UnitString
		{
			// A leading space is added. For example, "dB" is stored as " dB".
			set { unitText = " " + value; }
			get { return unitText;  }
		}

		public CppLabel LabelParam
		{
			get { return paramLabel; }
		}

		/*******************************************************
		 * private DrawBarGraph ()
		 * Makes the Tickmarks string
		 *******************************************************/

		private void DrawBarGraph()
		{
			tickmarks = "";
			for(Int16 i = 0; i < noOfTicks; i++)
			{
				// Tick i is (min + i·step)/100 using integer division. For example, 2000 and 14000
				// give "20/50/80/110/140".
				Int16 stepWidth = (Int16)((maxValue - minValue) / (noOfTicks - 1) + 1);
				Int16 selectedValue = (Int16)((minValue + i*stepWidth) / 100);
				tickmarks += selectedValue.ToString();
				if(i != noOfTicks - 1)
					tickmarks += '/';
			}
			xAxis.SetXAxis(tickmarks, 8, 1, margin);			
		}
		
		protected override void Dispose(bool disposing)
		{

			if (disposed) return;

			disposed = true;
			base.Dispose(disposing);
		}
	}
}
